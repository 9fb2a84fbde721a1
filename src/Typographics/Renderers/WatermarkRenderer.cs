/*
 * Draws a page watermark into one of five page regions, optionally tilted 45 degrees. The
 * watermark is either an image at reduced opacity or a faded line of text. Render splits a dual
 * page into its two sub pages, and RenderInternal handles each page in turn. RenderInternal picks
 * the region from the element's position and chooses the main or alternative image or text by page
 * parity. It then fits or centers the result in the region and draws it on the DrawingContext.
 * CreateGdiplusRenderer gives the same element to a GDI+ counterpart.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Renderers
{
    /// <summary>
    /// Represents the watermark renderer.
    /// </summary>
    internal class WatermarkRenderer : IWatermarkRenderer
    {
        /// <summary>
        /// Image watermarks use this opacity; text gets the same fade through alpha 102, which is
        /// 0.4 of 255.
        /// </summary>
        private const float watermarkOpacity = 0.4f;
        private readonly WatermarkElement element;

        /// <summary>
        /// Initializes an instance of WatermarkRenderer.
        /// </summary>
        /// <param name="element"></param>
        public WatermarkRenderer(WatermarkElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// The watermark element.
        /// </summary>
        public virtual WatermarkElement Element
        {
            get { return element; }
        }

        /// <summary>
        /// Creates GDI+ version WatermarkRenderer.
        /// </summary>
        /// <returns></returns>
        public virtual GdiplusWatermarkRenderer CreateGdiplusRenderer()
        {
            return new GdiplusWatermarkRenderer(element);
        }

        public virtual void Render(DrawingContext dc, IPage page)
        {
            // A dual page is watermarked once per sub page, so each half gets its own placement
            // and its own even or odd choice.
            if (page is DualPage)
            {
                var dualPage = page as DualPage;
                this.RenderInternal(dc, dualPage.First);
                this.RenderInternal(dc, dualPage.Last);
            }
            else
            {
                this.RenderInternal(dc, page);
            }
        }

        protected virtual void RenderInternal(DrawingContext dc, IPage page)
        {
            var pageNumber = page.Number;
            var pageRect = new Rect(page.Left, page.Top, page.Width, page.Height);
            var r = this.element;
            if (r == null || r.Type == WatermarkType.None) return;

            var rect = Rect.Empty;
            // Positions A, B, D and E use a quarter of the page: top-left, top-right, bottom-left
            // and bottom-right. C uses the whole page, and any other value leaves rect empty.
            var sectionSize = new Size(pageRect.Width / 2, pageRect.Height / 2);

            switch (r.Position)
            {
                case WatermarkPosition.C:
                    rect = pageRect;
                    sectionSize = pageRect.Size;
                    break;
                case WatermarkPosition.A:
                    rect = new Rect(pageRect.Location, sectionSize);
                    break;
                case WatermarkPosition.B:
                    rect = new Rect(new Point(pageRect.Location.X + sectionSize.Width, pageRect.Location.Y), sectionSize);
                    break;
                case WatermarkPosition.D:
                    rect = new Rect(new Point(pageRect.Location.X, pageRect.Location.Y + sectionSize.Height), sectionSize);
                    break;
                case WatermarkPosition.E:
                    rect = new Rect(new Point(pageRect.Location.X + sectionSize.Width, pageRect.Location.Y + sectionSize.Height), sectionSize);
                    break;
            }

            if (r.Type == WatermarkType.Image)
            {
                byte[] buffer = null;
                if (r.IsAlternativeEnabled)
                {
                    // When alternation is on, even page numbers take the alternative image even if
                    // it is null, and then nothing is drawn.
                    if (pageNumber % 2 == 0)
                    {
                        buffer = r.AlternativeImage;
                    }
                    else
                    {
                        buffer = r.Image;
                    }
                }
                else
                {
                    buffer = r.Image;
                }

                if (buffer != null)
                {
                    var ms = new MemoryStream(buffer);
                    ms.Position = 0;
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();

                    var location = new Point();
                    var size = Size.Empty;

                    // An image that fits is centered at its natural size in device-independent
                    // units, and a larger one is scaled down by the tighter ratio. For example, a
                    // 600x400 image in a 300x400 section uses ratio 0.5, becomes 300x200 and sits
                    // 100 below the section top.
                    if (image.Width <= sectionSize.Width && image.Height <= sectionSize.Height)
                    {
                        location = new Point(rect.Left + (sectionSize.Width - image.Width) / 2,
                            rect.Top + (sectionSize.Height - image.Height) / 2);
                        size = new Size(image.Width, image.Height);
                    }
                    else
                    {
                        var ratio = Math.Min(sectionSize.Width / image.Width, sectionSize.Height / image.Height);
                        size = new Size(image.Width * ratio, image.Height * ratio);
                        location = new Point(rect.Left + (sectionSize.Width - size.Width) / 2,
                            rect.Top + (sectionSize.Height - size.Height) / 2);
                    }

                    rect = new Rect(location, size);

                    if (r.HasAngle)
                    {
                        // The image turns about its own center: move to the center, turn -45
                        // degrees, then draw a rect centered on the origin.
                        var centerPointX = (rect.Right + rect.X) / 2;
                        var centerPointY = (rect.Bottom + rect.Top) / 2;
                        dc.PushTransform(new TranslateTransform(centerPointX, centerPointY));
                        dc.PushTransform(new RotateTransform(-45));
                        dc.PushOpacity(watermarkOpacity);
                        dc.DrawImage(image, new Rect(-rect.Width / 2, -rect.Height / 2, rect.Width, rect.Height));
                        // The three pops undo the opacity, rotation and translation pushes in
                        // reverse order.
                        dc.Pop();
                        dc.Pop();
                        dc.Pop();
                    }
                    else
                    {
                        dc.PushOpacity(watermarkOpacity);
                        dc.DrawImage(image, rect);
                        dc.Pop();
                    }

                }
            }
            else
            {
                var content = r.Content;

                // Text alternates only when an alternative content exists; otherwise even pages
                // reuse the main content.
                if (pageNumber % 2 == 0 && r.IsAlternativeEnabled && r.AlternativeContent != null)
                {
                    content = r.AlternativeContent;
                }

                if (content != null && !string.IsNullOrEmpty(content.Text))
                {
                    var color = content.Font.Foreground;
                    // Text keeps its foreground RGB and is faded through the brush's alpha instead
                    // of PushOpacity.
                    var brush = new SolidColorBrush(Color.FromArgb((byte)102, color.R, color.G, color.B));
                    var typeface = content.Font.GetTypeface();

                    var formattedText = new FormattedText(content.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, content.Font.FontSize, brush);

                    if (r.HasAngle == false)
                    {
                        // Centered using the advance width including trailing spaces and the line
                        // height.
                        var dx = (rect.Width - formattedText.WidthIncludingTrailingWhitespace) / 2;
                        var dy = (rect.Height - formattedText.Height) / 2;
                        var loc = new Point(rect.X + dx, rect.Y + dy);
                        dc.DrawText(formattedText, loc);
                    }
                    else
                    {
                        var size = new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
                        var x = rect.X + (rect.Width - size.Width) / 2 ;
                        var y = rect.Y + (rect.Height - size.Height) / 2 ;
                        // The pivot is worked out from the centered box. With width 100 and height
                        // 20 it lies 10 to the right and 40 down from the box's top-left, and the
                        // text is drawn from that pivot after the -45-degree turn.
                        dc.PushTransform(new TranslateTransform(x + size.Height / 2, y + (size.Width - size.Height) / 2));
                        dc.PushTransform(new RotateTransform(-45));
                        dc.DrawText(formattedText, new Point(0, 0));
                        dc.Pop();
                        dc.Pop();
                    }
                }
            }
        }
    }
}
