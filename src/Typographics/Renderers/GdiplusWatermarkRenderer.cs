/*
 * Draws a semi-transparent image or text watermark onto pages rendered with System.Drawing. Render
 * splits a DualPage into its two halves and watermarks each through RenderInternal; other pages
 * are handled once. RenderInternal picks a target rectangle from the configured position. On even
 * page numbers it can switch to alternative content. It draws the watermark rotated 45 degrees
 * counterclockwise about the target's center, then resets the Graphics transform, which also
 * clears any transform the caller had set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Renderers
{
    /// <summary>
    /// One WatermarkElement is shared by every page this renderer draws.
    /// </summary>
    class GdiplusWatermarkRenderer
    {
        // 水印透明度
        const float watermarkOpacity = 0.4f;

        // 水印对象。
        readonly WatermarkElement element;

        public GdiplusWatermarkRenderer(WatermarkElement element)
        {
            this.element = element;
        }
        /// <summary>
        /// 渲染到指定对象。
        /// </summary>
        /// <param name="graphics"></param>
        public virtual void Render(System.Drawing.Graphics graphics, IPage page)
        {
            if(page is DualPage)
            {
                // Each half keeps its own page number, so the alternate content is chosen per
                // half.
                var dual = page as DualPage;
                RenderInternal(graphics, dual.First);
                RenderInternal(graphics, dual.Last);
            }
            else
            {
                RenderInternal(graphics, page);
            }
        }

        /// <summary>
        /// 创建适用于指定字体定义的 <see cref="System.Drawing.Font"/> 对象。
        /// </summary>
        /// <param name="element">字体定义。</param>
        /// <returns>指定字体的 <see cref="System.Drawing.Font"/> 对象。</returns>
        public virtual System.Drawing.Font GetFont(FontElement element)
        {
            // Builds fonts the same way as the content renderer. For example, FontSize 50 becomes
            // 36.
            FontStyle style = FontStyle.Regular;
            if(element.IsBold)
            {
                style|=FontStyle.Bold;
            }
            if(element.IsItalic)
            {
                style|=FontStyle.Italic;
            }
            return new Font(element.FontFamily, (float)PixelToDisplay(element.FontSize), style);
        }

        private double PixelToDisplay(double value) => value * 72 / 100;

        /// <summary>
        /// Render  内部实现。
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="page"></param>
        protected virtual void RenderInternal(System.Drawing.Graphics graphics, IPage page)
        {
            var pageNumber = page.Number;
            RectangleF pageBounds = new RectangleF((float)page.Left, (float)page.Top, (float)page.Width, (float)page.Height);
            var watermark = element;
            // A missing element or type None draws nothing.
            if(watermark==null||watermark.Type == WatermarkType.None)
                return;
            RectangleF destRect = RectangleF.Empty;

            // The default area is a quarter of the page. C uses the whole page, while A, B, D and
            // E take the top-left, top-right, bottom-left and bottom-right quarters. For example,
            // an 800x1000 page at (0,0) with E gives (400,500,400,500).
            SizeF availableArea = new SizeF(pageBounds.Width/2, pageBounds.Height/2);
            switch(watermark.Position)
            {
                case WatermarkPosition.C:
                    destRect=pageBounds;
                    availableArea=pageBounds.Size;
                    break;
                case WatermarkPosition.A:
                    destRect=new RectangleF(pageBounds.Location, availableArea);
                    break;
                case WatermarkPosition.B:
                    destRect=new RectangleF(new PointF(pageBounds.Location.X+availableArea.Width, pageBounds.Location.Y)
                        , availableArea);
                    break;
                case WatermarkPosition.D:
                    destRect=new RectangleF(new PointF(pageBounds.Location.X, pageBounds.Location.Y+availableArea.Height),
               availableArea);
                    break;
                case WatermarkPosition.E:
                    destRect=new RectangleF(new PointF(pageBounds.Location.X+availableArea.Width, pageBounds.Location.Y+availableArea.Height),
                        availableArea);
                    break;
            }

            if(watermark.Type == WatermarkType.Image)
            {
                // 使用透明度绘制图片

                byte[] blob = null;
                // With alternates enabled, even page numbers use AlternativeImage and odd ones use
                // Image. A null alternate means even pages get no image.
                if(watermark.IsAlternativeEnabled)
                {
                    if(pageNumber % 2 == 0)
                    {
                        blob=watermark.AlternativeImage;
                    }
                    else
                    {
                        blob=watermark.Image;
                    }
                }
                else
                {
                    blob=watermark.Image;
                }

                if(blob!=null)
                {
                    using(MemoryStream stream = new MemoryStream(blob))
                    {
                        Image image = null;
                        // The stream stays open for as long as the image is used, because
                        // Image.FromStream needs it.
                        using(image=Image.FromStream(stream))
                        {
                            // 创建一个设置透明度的 Color Matrix
                            ColorMatrix matrix = new ColorMatrix(new float[][]
                                    {
                                        new float[]{1, 0, 0, 0, 0},
                                        new float[]{0, 1, 0, 0, 0},
                                        new float[]{0, 0, 1, 0, 0},
                                        new float[]{0, 0, 0, watermarkOpacity, 0},
                                        new float[]{0, 0, 0, 0, 1}
                                    });
                            // 创建一个Imageattributes
                            ImageAttributes imgAttribute = new ImageAttributes();
                            // 给Image Attribute设置一个ColorMatrix
                            imgAttribute.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                            // 重设destRect
                            PointF location = PointF.Empty;
                            SizeF size = SizeF.Empty;
                            // An image that fits is centered at natural size; otherwise it is
                            // scaled uniformly to fit. For example, an 800x600 image in a 400x500
                            // area gets zoom min(0.5, 0.833) = 0.5, giving 400x300 placed 100
                            // below the area's top.
                            if(image.Width <= availableArea.Width && image.Height <= availableArea.Height)
                            {
                                location=new PointF(destRect.Left+(availableArea.Width-image.Width)/2
                                    , destRect.Top+(availableArea.Height-image.Height)/2);
                                size=image.Size;
                            }
                            else
                            {
                                float zoom = Math.Min(availableArea.Width/image.Width, availableArea.Height/image.Height);
                                size=new SizeF(image.Width*zoom, image.Height*zoom);
                                location=new PointF(destRect.Left+(availableArea.Width-size.Width)/2
                                    , destRect.Top+(availableArea.Height-size.Height)/2);
                            }
                            // Rounds the target to whole pixels before computing the rotation
                            // center.
                            destRect=Rectangle.Round(new RectangleF(location, size));

                            float centerX = (destRect.Right+destRect.X)/2;
                            float centerY = (destRect.Bottom+destRect.Top)/2;

                            graphics.TranslateTransform(centerX, centerY);
                            graphics.RotateTransform(-45);

                            // Centering the rectangle on the origin makes the -45 rotation pivot
                            // around the image's middle.
                            RectangleF newRect = new RectangleF(-destRect.Width/2, -destRect.Height/2, destRect.Width, destRect.Height);
                            // Draws the whole source image in pixel units, with the color matrix
                            // scaling alpha to 0.4.
                            graphics.DrawImage(image, Rectangle.Round(newRect), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imgAttribute);

                            graphics.ResetTransform();
                        }
                    }
                }
            }
            else
            {
                // 使用透明度的前景色绘制文本。
                var content = watermark.Content;
                // Alternate text is used only on even pages, only when enabled and set; otherwise
                // the main content is used.
                if(pageNumber % 2 == 0 && watermark.IsAlternativeEnabled
                    && watermark.AlternativeContent!=null)
                {
                    content=watermark.AlternativeContent;
                }
                if(content!=null&&!string.IsNullOrEmpty(content.Text))
                {
                    StringFormat format = new StringFormat();
                    // Center alignment on both axes centers the text on the rotation origin.
                    format.Alignment=StringAlignment.Center;
                    format.LineAlignment=StringAlignment.Center;

                    float centerX = (destRect.Right+destRect.X)/2;
                    float centerY = (destRect.Bottom+destRect.Top)/2;
                    graphics.TranslateTransform(centerX, centerY);
                    graphics.RotateTransform(-45);

                    var color = content.Font.Foreground;
                    var font = GetFont(content.Font);
                    // Alpha 102 is 0.4 of 255, matching the image opacity. The foreground's own
                    // alpha is replaced.
                    using(SolidBrush brush = new SolidBrush(Color.FromArgb(102, color.R, color.G, color.B)))
                    {
                        // Passing a rectangle lets long text wrap within the target area.
                        graphics.DrawString(content.Text, font,
                            brush, new RectangleF(-destRect.Width/2, -destRect.Height/2, destRect.Width, destRect.Height),
                            format);
                    }
                    graphics.ResetTransform();

                    format.Dispose();
                }
            }
        }

    }
}
