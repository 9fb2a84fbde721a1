/*
 * A canvas that paints one page in OnRender. It draws an optional dashed ruler grid first, then a
 * watermark if a renderer is assigned, then the page's contents, so each layer draws over the
 * previous one. Nothing is drawn when the page is null. DrawRules is static and draws numbered
 * labels along the top and left edges, with guide lines at each step.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Renderers;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics
{
    /// <summary>
    /// Represents the visual for a single page.
    /// </summary>
    public class PageElement : Canvas
    {
        private readonly IPage page;
        internal IWatermarkRenderer WatermarkRenderer { get; set; }

        private readonly bool showRules;

        public PageElement(IPage page, bool showRules = false)
        {
            Margin = new Thickness(0);

            this.page = page;
            this.showRules = showRules;
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            if (page != null)
            {
                if (showRules)
                {
                    // The ruler area is the page size times 100/72; for example, a page 720 wide
                    // gives a grid 1000 wide.
                    DrawRules(drawingContext, new Rect(0, 0, page.Width * 100.0 / 72, page.Height * 100.0 / 72));
                }

                if (WatermarkRenderer != null)
                {
                    WatermarkRenderer.Render(drawingContext, page);
                }


                page.Render(drawingContext);
            }
        }


        static double CmToInch(double value)
        {
            // Multiplies by 100/2.54, so 1 gives about 39.37; DrawRules uses that result as its
            // grid step.
            return value * 100 / 2.54;
        }

        public static void DrawRules(DrawingContext drawingContext, Rect bounds)
        {
            double inch = CmToInch(1d);

            var pen = new Pen(Brushes.Silver, 0.2);
            pen.DashStyle = DashStyles.Dash;


            double x = bounds.Left;

            //标尺左、上
            var typeface = new Typeface("SimHei");
            int count = 1;

            // Each pass labels the step just crossed, centered within it at y 0, then draws a line
            // at the next boundary, until x passes bounds.Right. For width 100 and step 39.37,
            // that gives labels 1 to 3 and lines at 39.37 and 78.74.
            while (true)
            {
                var text = new FormattedText(
                    count.ToString(),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    8,
                    Brushes.Silver);

                drawingContext.DrawText(
                    text,
                    new Point(x + (inch - text.Width) / 2, 0));

                x += inch;

                if (x > bounds.Right)
                    break;
                else
                {
                    drawingContext.DrawLine(pen,
                        new Point(x, bounds.Top),
                        new Point(x, bounds.Bottom));
                }

                count++;
            }

            double y = bounds.Top;

            count = 1;
            while (true)
            {
                var text = new FormattedText(
                    count.ToString(),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    8,
                    Brushes.Silver);

                // Row labels sit at x 0 and are centered vertically within each step; this loop
                // mirrors the column pass.
                drawingContext.DrawText(
                    text,
                    new Point(0, y + (inch - text.Height) / 2));

                y += inch;

                if (y > bounds.Bottom)
                    break;
                else
                {
                    drawingContext.DrawLine(pen,
                        new Point(bounds.Left, y),
                        new Point(bounds.Right, y));
                }

                count++;
            }
        }
    }
}
