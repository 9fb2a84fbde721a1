/*
 * GDI+ printing and drawing helpers built on System.Drawing and Windows Forms. Print shows a print
 * dialog and, on confirmation, prints a document's pages one per PrintPage callback, with the
 * paper orientation taken from the document layout. DrawRules overlays a dashed grid with numbered
 * labels at a one-centimetre step. Render draws two columns of vertical sample text.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace LorneTro.Typographics.Utils
{
    static class GdiHelper
    {
        /// <summary>
        /// Returns value * 100 / 2.54, the number of hundredths of an inch in value centimetres; 1
        /// gives about 39.37.
        /// </summary>
        public static float CmToInch(float value)
        {
            return value * 100f / 2.54f;
        }

        public static void Print(Models.Document document)
        {
            var pdoc = new PrintDocument();
            var dialog = new PrintDialog();
            dialog.Document = pdoc;
            var settings = pdoc.DefaultPageSettings;
            // Middle layout prints landscape, on A3 when the printer lists an A3 size and on the
            // printer's default paper otherwise; every other layout prints portrait.
            if (document.Layout == Elements.TypographicLayout.Middle)
            {
                settings.Landscape = true;
                PaperSize size = null;
                foreach (PaperSize s in settings.PrinterSettings.PaperSizes)
                {
                    if (s.Kind == PaperKind.A3)
                    {
                        size = s;
                        break;
                    }
                }
                if (size != null)
                {
                    settings.PaperSize = size;
                }
            }
            else
            {
                settings.Landscape = false;
            }
            // The PrintPage handler captures index and advances it by one for each printed sheet.
            var index = 0;
            var pages = document.Pages;
            var watermarkRenderer = document.WatermarkRenderer != null ? document.WatermarkRenderer.CreateGdiplusRenderer() : null;
            pdoc.PrintPage += (sender, e) =>
            {
                var renderer = new Typographics.Renderers.GdiplusContentRenderer(e.Graphics);
                if (index < pages.Count)
                {
                    var page = pages[index];
                    // The watermark is drawn before the page content, so the content paints over
                    // it.
                    if (watermarkRenderer != null)
                    {
                        watermarkRenderer.Render(e.Graphics, page);
                    }
                    page.Render(renderer);
                    // A DualPage renders its own content first, then its First and Last halves.
                    if (page is Typographics.Models.DualPage)
                    {
                        var dual = page as Typographics.Models.DualPage;
                        dual.First.Render(renderer);
                        dual.Last.Render(renderer);
                    }
                }
                // Printing continues while pages remain. After the last page, index returns to 0,
                // so a later print of the same PrintDocument starts again at page one. With no
                // pages, the single callback draws nothing.
                e.HasMorePages = (++index) < pages.Count;
                if (!e.HasMorePages)
                    index = 0;
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                pdoc.Print();
            }
        }

        public static void DrawRules(Drawing.Graphics graphics, Rectangle bounds)
        {
            var step = CmToInch(1);
            var pen = new Pen(Brushes.Silver, 1);
            pen.DashStyle = Drawing.Drawing2D.DashStyle.Dash;
            float x = bounds.Left;
            var font = new Font("SimHei", 8);
            int index = 1;
            // Each pass labels the current column at the top edge, then steps right and draws a
            // line there. Labels therefore start with 1 at bounds.Left, and the loop stops once x
            // passes bounds.Right.
            for (; ; )
            {
                graphics.DrawString(index.ToString(), font, Brushes.Silver, new PointF(x, 0));
                x += step;
                if (x > bounds.Right)
                {
                    break;
                }
                graphics.DrawLine(pen, x, bounds.Top, x, bounds.Bottom);
                index++;
            }
            float y = bounds.Top;
            index = 1;
            // Rows follow the same pattern down the left edge, with labels drawn at x = 0.
            for (; ; )
            {
                graphics.DrawString(index.ToString(), font, Brushes.Silver, new PointF(0, y));
                y += step;
                if (y > bounds.Bottom)
                {
                    break;
                }
                graphics.DrawLine(pen, bounds.Left, y, bounds.Right, y);
                index++;
            }
        }

        public static void Render(Drawing.Graphics graphics, Rectangle bounds)
        {
            var graph = graphics;
            // The second column is offset right by the width measured for message in the same font
            // and vertical format, so the two columns sit side by side.
            var format = new StringFormat(StringFormatFlags.DirectionVertical, 936);
            var message = "这是一个文字测试";
            var font = new Font("长城黑宋体", 24);
            var sizeF = graph.MeasureString(message, font, 0, format);
            var r = bounds;
            graph.DrawString("这是一个文字12312323测试(长城黑宋体)abc2", font, Brushes.Red, new PointF(r.Left, r.Top), format);
            font.Dispose();
            font = new Font("微软简标宋", 24);
            graph.DrawString(message + "123213(微软简标宋)sdafdsafdsaf", font, Brushes.Red, new PointF(r.Left + sizeF.Width, r.Top), format);
            font.Dispose();
        }
    }
}
