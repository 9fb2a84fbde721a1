/*
 * Draws typeset page content onto a System.Drawing Graphics surface, with one Render overload for
 * each content model type. Each overload converts WPF points and colors to GDI+ values through
 * PointFrom and ColorFrom, and scales font sizes and pen widths through PixelToDisplay. Each
 * overload also creates and disposes its own fonts, brushes and string formats. Vertical text is
 * drawn one character at a time at positions from TextRenderer.CreateCharacterRanges. Stretched
 * text and rotated glyphs change the shared Graphics transform and end with ResetTransform, which
 * also clears any transform the caller had set.
 */
using GdiPlusDrawing = System.Drawing.Drawing2D;
using System;
using System.Collections.Generic;
using System.Drawing;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Renderers
{
    /// <summary>
    /// Wraps one Graphics instance, which it neither creates nor disposes. Every Render overload
    /// draws into that surface and shares its transform state.
    /// </summary>
    class GdiplusContentRenderer : IContentRenderer
    {
        // 绘图图面的引用。
        readonly Graphics graphics;

        /// <summary>
        /// The surface is kept for the renderer's whole lifetime, and every Render call draws onto
        /// it.
        /// </summary>
        public GdiplusContentRenderer(System.Drawing.Graphics graphics)
        {
            this.graphics=graphics;
        }

        /// <summary>
        /// 创建适用于指定字体定义的 <see cref="System.Drawing.Font"/> 对象。
        /// </summary>
        /// <param name="element">字体定义。</param>
        /// <returns>指定字体的 <see cref="System.Drawing.Font"/> 对象。</returns>
        public virtual System.Drawing.Font GetFont(FontElement element)
        {
            // Bold and italic are OR'ed onto Regular, so an element with both flags gets
            // Bold|Italic.
            FontStyle style = FontStyle.Regular;
            if(element.IsBold)
            {
                style|=FontStyle.Bold;
            }
            if(element.IsItalic)
            {
                style|=FontStyle.Italic;
            }
            // The size goes through PixelToDisplay, so FontSize 20 becomes an em size of 14.4. The
            // caller owns the returned Font and must dispose it.
            return new Font(element.FontFamily, (float)PixelToDisplay(element.FontSize), style);
        }

        /// <summary>
        /// Narrows WPF double coordinates to the float precision that GDI+ uses.
        /// </summary>
        private PointF PointFrom(System.Windows.Point point) => new PointF((float)point.X, (float)point.Y);

        /// <summary>
        /// Copies alpha along with each channel, so transparency in the model color is kept.
        /// </summary>
        private System.Drawing.Color ColorFrom(System.Windows.Media.Color color) => Color.FromArgb(color.A, color.R, color.G, color.B);

        /// <summary>
        /// 绘制直线。
        /// </summary>
        /// <param name="content"></param>
        public void Render(LineContent content)
        {
            // Thickness is scaled the same way as font sizes, so a thickness of 5 gives a 3.6-wide
            // pen.
            using(Pen pen = new Pen(ColorFrom(content.Color), (float)PixelToDisplay(content.Thickness)))
            {
                // Any other dash value leaves the pen at its default solid style.
                switch(content.DashStyle)
                {
                    case LineDashStyle.Dash:
                        pen.DashStyle=GdiPlusDrawing.DashStyle.Dash;
                        break;
                    case LineDashStyle.DashDot:
                        pen.DashStyle=GdiPlusDrawing.DashStyle.DashDot;
                        break;
                    case LineDashStyle.DashDotDot:
                        pen.DashStyle=GdiPlusDrawing.DashStyle.DashDotDot;
                        break;
                    case LineDashStyle.Dot:
                        pen.DashStyle=GdiPlusDrawing.DashStyle.Dot;
                        break;
                }
                // 计算坐标 绘制直线
                graphics.DrawLine(pen, PointFrom(content.X1), PointFrom(content.X2));
            }
        }

        /// <summary>
        /// Fills first and strokes second, so the border is painted over the background.
        /// </summary>
        public void Render(RectContent content)
        {
            if(content.Background.HasValue)
            {
                using(SolidBrush brush = new SolidBrush(ColorFrom(content.Background.Value)))
                {
                    var bounds = content.Bounds;
                    // Bounds are used as given; only the pen thickness goes through
                    // PixelToDisplay.
                    graphics.FillRectangle(brush, (float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                }
            }
            // A thickness of zero or less skips the border even when a stroke color is set.
            if(content.Stroke.HasValue && (content.Thickness>0))
            {
                using(Pen pen = new Pen(ColorFrom(content.Stroke.Value), (float)PixelToDisplay(content.Thickness)))
                {
                    switch(content.DashStyle)
                    {
                        case LineDashStyle.Dash:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.Dash;
                            break;
                        case LineDashStyle.DashDot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.DashDot;
                            break;
                        case LineDashStyle.DashDotDot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.DashDotDot;
                            break;
                        case LineDashStyle.Dot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.Dot;
                            break;
                    }
                    var bounds = content.Bounds;
                    graphics.DrawRectangle(pen, (float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                }
            }
        }

        /// <summary>
        /// 绘制文本。
        /// </summary>
        /// <param name="content">要绘制的文本。</param>
        public void Render(TextContent content)
        {
            FontElement fontElement = content.Font;
            Font font = GetFont(fontElement);
            SolidBrush brush = new SolidBrush(ColorFrom(fontElement.Foreground));
            PointF location = PointFrom(content.Location);
            // Copies GenericTypographic so the text has no GDI+ default padding and starts exactly
            // at the location. Copying also lets flags be added without touching the shared
            // generic instance.
            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            if(content.IsVertical)
            {
                format.FormatFlags|=StringFormatFlags.DirectionVertical;
            }
            if(content.IsVertical)
            {
                // For vertical text, each character is drawn separately at a position computed
                // from the font element and the start location.
                foreach(var item in TextRenderer.CreateCharacterRanges(content.Text, content.Font, content.Location, content.IsVertical))
                {
                    graphics.DrawString(item.Char.ToString(), font, brush, PointFrom(item.Location), format);
                }
            }
            else
            {
                // Horizontal text is drawn in one call, with location as the top-left corner of
                // the layout.
                graphics.DrawString(content.Text, font, brush, location, format);
            }
            format.Dispose();
            font.Dispose();
            brush.Dispose();

        }

        public void Render(StretchedTextContent content)
        {
            // Without metrics, the content is drawn as plain text and ScaleX and ScaleY are
            // ignored.
            if (content.TextMetrics == null)
            {
                Render((TextContent)content);
                return;
            }

            FontElement fontElement = content.Font;
            Font font = GetFont(fontElement);
            SolidBrush brush = new SolidBrush(ColorFrom(fontElement.Foreground));
            PointF location = PointFrom(content.Location);
            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            if(content.TextMetrics.IsVertical)
            {
                format.FormatFlags|=StringFormatFlags.DirectionVertical;
            }
            // GDI+ prepends each new transform, so the scale applies first around the origin and
            // the translation then moves the result. Text drawn at (0,0) therefore starts at
            // location, and a ScaleX of 0.5 halves its width without moving its start.
            graphics.TranslateTransform(location.X, location.Y);
            graphics.ScaleTransform((float)content.ScaleX, (float)content.ScaleY);
            if(content.IsVertical)
            {
                // Character positions are computed from the origin because the translation already
                // places the text.
                foreach(var item in TextRenderer.CreateCharacterRanges(content.TextMetrics.Text, content.Font, new System.Windows.Point(0, 0), content.IsVertical))
                {
                    graphics.DrawString(item.Char.ToString(), font, brush, PointFrom(item.Location), format);
                }
            }
            else
            {
                graphics.DrawString(content.TextMetrics.Text, font, brush, new PointF(0, 0), format);
            }
            // Clears the scale and translation so later drawing on the shared surface is
            // unaffected.
            graphics.ResetTransform();

            graphics.ResetTransform();
            format.Dispose();
            font.Dispose();
            brush.Dispose();
        }


        // 表示解析次序标识绑定的文本内容。
        public void Render(AnchorableIndexContent content)
        {

            // Content without a number draws nothing.
            if(!content.Number.HasValue)
                return;
            var bounds = content.GetBounds();
            // Uses the fixed symbol font family named here instead of the element's family; only
            // the size comes from the element, scaled by PixelToDisplay.
            Font font = new Font("宗谱特符", (float)PixelToDisplay(content.Element.FontSize));
            SolidBrush brush = new SolidBrush(ColorFrom(content.Element.Foreground));
            PointF location = PointFrom(bounds.Location);

            string text = content.Number.ToString();
            // With a glyph set, number 12 is drawn as the glyph character followed by "12".
            if(content.Glyph.HasValue)
            {
                text=(content.Glyph).ToString()+text;
            }

            SizeF size = new SizeF((float)bounds.Width, (float)bounds.Height);
            if(content.IsVertical)
            {
                // After a 90-degree clockwise rotation, text runs downward and its height extends
                // to the left of the origin. Starting at the right edge of the bounds keeps the
                // rotated text inside them.
                graphics.TranslateTransform(location.X+size.Width, location.Y);
                graphics.RotateTransform(90);
                using(var format = new StringFormat(StringFormat.GenericTypographic))
                {
                    graphics.DrawString(text, font, brush, new PointF(0, 0), format);
                }
                graphics.ResetTransform();
                graphics.ResetTransform();
            }
            else
            {
                using(var format = new StringFormat(StringFormat.GenericTypographic))
                {
                    graphics.DrawString(text, font, brush, location, format);
                }
            }
        }

        /// <summary>
        /// 绘制解析次序。
        /// </summary>
        /// <param name="content"></param>
        public void Render(IndexContent content)
        {
            // Unlike the anchorable variant, this uses the element's own font through GetFont and
            // is always drawn upright at GetLocation.
            if(!content.Number.HasValue)
                return;

            Font font = GetFont(content.Element);
            SolidBrush brush = new SolidBrush(ColorFrom(content.Element.Foreground));
            PointF location = PointFrom(content.GetLocation());
            string text = content.Number.ToString();
            if(content.Glyph.HasValue)
            {
                text=(content.Glyph).ToString()+text;
            }
            using(var format = new StringFormat(StringFormat.GenericTypographic))
            {
                graphics.DrawString(text, font, brush, location, format);
            }
            font.Dispose();
            brush.Dispose();

        }

        public void Render(GlyphContent content)
        {
            Font font = null;
            SolidBrush brush = new SolidBrush(ColorFrom(content.Color));
            PointF location = PointFrom(content.Bounds.Location);

            var bounds = content.Bounds;
            var width = (float)content.Width;
            var height = (float)content.Height;
            // The anchor chooses the orientation. Top and Bottom draw upright with the font sized
            // from width. Left and Right rotate 90 degrees counterclockwise with the font sized
            // from height.
            switch(content.Anchor)
            {
                case GlyphAnchor.Top:
                case GlyphAnchor.Bottom:
                    // The size goes through PixelToDisplay, so a width of 25 gives an 18-point
                    // glyph drawn at the bounds' top-left.
                    font=new Font("宗谱特符", (float)PixelToDisplay(width));
                    using(var format = new StringFormat(StringFormat.GenericTypographic))
                    {
                        graphics.DrawString(content.Glyph.ToString(), font, brush, location, format);
                    }
                    break;
                case GlyphAnchor.Left:
                    // 逆时针旋转 90 角度绘制。
                    var dx = location.X;
                    var dOffset = (float)content.GetOffset();
                    // After a -90 rotation, text runs upward from the origin and its height
                    // extends to the right. The origin is therefore placed `width` below the top,
                    // pulled left by the content's offset.
                    graphics.TranslateTransform(dx - dOffset, (float)(bounds.Y+width));
                    graphics.RotateTransform(-90);
                    font=new Font("宗谱特符", (float)PixelToDisplay(height));
                    // No StringFormat is passed, so GDI+ default layout padding applies in the
                    // rotated cases.
                    graphics.DrawString(content.Glyph.ToString(), font, brush, new PointF(0, 0));
                    graphics.ResetTransform();
                    graphics.ResetTransform();
                    break;
                case GlyphAnchor.Right:
                    var offset = (float)content.GetOffset();
                    // For example, location (100, 50), height 20 and offset 4 put the rotated
                    // origin at (84, 50 + width).
                    var dLeft = location.X-height+offset;
                    var dTop = location.Y;
                    graphics.TranslateTransform(dLeft, dTop+width);
                    graphics.RotateTransform(-90);
                    font=new Font("宗谱特符", (float)PixelToDisplay(height));
                    graphics.DrawString(content.Glyph.ToString(), font, brush, new PointF(0, 0));
                    graphics.ResetTransform();
                    graphics.ResetTransform();
                    break;
            }
            font.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// 绘制归档名文件的引用标记列表。
        /// </summary>
        /// <param name="content"></param>
        public void Render(ReferenceNameContent content)
        {
            // 计算大小
            // 绘制 conten.text
            // 绘制 detailsRef
            // 绘制 outlineRef
            var fontElement = content.Element.Font;
            var bounds = content.Bounds;
            Font font = GetFont(fontElement);
            SolidBrush brush = new SolidBrush(ColorFrom(fontElement.Foreground));
            PointF location = PointFrom(bounds.Location);

            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            // Both measurements use the same typographic format so padding is handled
            // consistently.
            var chSize = graphics.MeasureString(content.Text, font, 0, format);
            // 测量单个字符的绘制高度
            List<CharacterRange> ranges = new List<CharacterRange>();
            ranges.Add(new CharacterRange(0, 1));
            format.SetMeasurableCharacterRanges(ranges.ToArray());
            // Measures the real glyph bounds of a single sample character. The 1000 by 1000 layout
            // box is large enough that the character is not clipped.
            RectangleF rectangle = graphics.MeasureCharacterRanges("中", font, new RectangleF(location, new SizeF(1000, 1000)), format)[0].GetBounds(graphics);
            var height = rectangle.Height;
            // Centers the text vertically. For example, bounds height 30 and glyph height 18 give
            // a 6 gap, so the text moves down by 6.
            var blankHeight = (bounds.Height-height)/2;
            location.Y+=(float)blankHeight;
            graphics.DrawString(content.Text, font, brush, location, format);
            // These resources are released before the references are drawn, because DrawGlyph
            // creates its own.
            format.Dispose();
            font.Dispose();
            brush.Dispose();

            double detailsRefWidth = 0, outlineRefWidth = 0;


            // References are right-aligned inside the bounds. When Both is set, the details
            // reference sits flush right and the outline reference sits to its left.
            switch(content.Options)
            {
                case ReferenceIndexOptions.Both:
                    detailsRefWidth=content.GetDetailsRefSize();
                    outlineRefWidth=content.GetOutlineRefSize();
                    // The slot width comes from GetDetailsRefSize, and the slot's right edge
                    // matches bounds.Right.
                    rectangle=new RectangleF((float)(bounds.Right-detailsRefWidth), (float)bounds.Top, (float)detailsRefWidth, (float)bounds.Height);
                    if(!string.IsNullOrEmpty(content.DetailsRef))
                    {
                        // DrawGlyph replaces rectangle with the area it actually drew. Its X stays
                        // the slot's left edge, and the outline slot is measured leftward from
                        // that edge.
                        DrawGlyph(content.DetailsRef, content.Element.DetailsIndex, ref rectangle);
                    }
                    // The gap is the outline width plus half the outline font size times
                    // IndexSpacing. For example, width 40, font size 12 and spacing 1 give 46. If
                    // DetailsRef is empty, the reserved details slot still shifts the outline
                    // left.
                    double space = outlineRefWidth+content.Element.OutlineIndex.FontSize*content.IndexSpacing/2;
                    rectangle.Offset((float)-space, 0);
                    rectangle.Width=(float)space;
                    if(!string.IsNullOrEmpty(content.OutlineRef))
                    {
                        DrawGlyph(content.OutlineRef, content.Element.OutlineIndex, ref rectangle);
                    }
                    break;

                case ReferenceIndexOptions.Details:
                    detailsRefWidth=content.GetDetailsRefSize();
                    rectangle=new RectangleF((float)(bounds.Right-detailsRefWidth), (float)bounds.Top, (float)detailsRefWidth, (float)bounds.Height);
                    if(!string.IsNullOrEmpty(content.DetailsRef))
                    {
                        DrawGlyph(content.DetailsRef, content.Element.DetailsIndex, ref rectangle);
                    }
                    break;

                case ReferenceIndexOptions.Outline:
                    outlineRefWidth=content.GetOutlineRefSize();
                    rectangle=new RectangleF((float)(bounds.Right-outlineRefWidth), (float)bounds.Top, (float)outlineRefWidth, (float)bounds.Height);
                    if(!string.IsNullOrEmpty(content.OutlineRef))
                    {
                        DrawGlyph(content.OutlineRef, content.Element.OutlineIndex, ref rectangle);
                    }
                    break;
            }

        }
        /// <summary>
        /// 在给定区域绘制字形，给定的区域将会根据实际的绘制内容被修改；该方法用于绘制归档文件名的含导航的标记列表。
        /// </summary>
        /// <param name="text">要绘制的字形文本。</param>
        /// <param name="indexElement">字形定义。</param>
        /// <param name="rect">字形绘制区域。</param>
        protected virtual void DrawGlyph(string text, IndexElement indexElement, ref RectangleF rect)
        {
            // The element's glyph, if set, becomes a prefix of the text.
            if(indexElement.Glyph.HasValue)
            {
                text=indexElement.Glyph.ToString()+text;
            }

            // Measures with TextRenderer using the index element, so the result matches the font
            // size used for drawing.
            var textSize = TextRenderer.Measure(text, indexElement, false);
            // Centers vertically inside rect. For example, a rect height of 30 and a text height
            // of 20 place the text 5 below rect.Y.
            PointF location = new PointF(rect.X, rect.Y+(rect.Height-(float)textSize.Height)/2);

            Font font = GetFont(indexElement);
            SolidBrush brush = new SolidBrush(ColorFrom(indexElement.Foreground));
            // No StringFormat is passed here, unlike the other text paths, so default GDI+ layout
            // applies.
            graphics.DrawString(text, font, brush, location);
            // Writes back the drawn area; callers read rect.X from it to position the next
            // reference.
            rect=new RectangleF(location.X, location.Y, (float)textSize.Width, (float)textSize.Height);
        }

        public void Render(MultilineTextContent content)
        {
            var textLines = content.TextLines;

            var fontElement = content.Font;
            Font font = GetFont(fontElement);
            SolidBrush brush = new SolidBrush(ColorFrom(fontElement.Foreground));

            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            if(content.IsDirectionVertical)
            {
                format.FormatFlags |= StringFormatFlags.DirectionVertical;
            }
            // Each line carries its own X and Y, so lines are placed independently rather than
            // stacked by this method.
            foreach(var textLine in textLines)
            {
                if(content.IsDirectionVertical)
                {
                    foreach(var item in TextRenderer.CreateCharacterRanges(textLine.Text, content.Font, new System.Windows.Point(textLine.X, textLine.Y), content.IsDirectionVertical))
                    {
                        graphics.DrawString(item.Char.ToString(), font, brush, PointFrom(item.Location), format);
                    }
                }
                else
                {
                    graphics.DrawString(textLine.Text, font, brush, PointFrom(new System.Windows.Point(textLine.X, textLine.Y)), format);
                }
            }
            format.Dispose();
            font.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// Builds a closed outline from four 90-degree arcs, clockwise from the top-left.
        /// GraphicsPath joins consecutive arcs with straight edges, and CloseFigure adds the left
        /// edge. The radius should not exceed half the shorter side, or the arcs cross. For rect
        /// (0,0,100,50) with radius 10, the top-right arc box starts at x 80.
        /// </summary>
        private GdiPlusDrawing.GraphicsPath CreateRoundedBorder(RectangleF rect, float cornerRadius, int space)
        {
            GdiPlusDrawing.GraphicsPath path = new GdiPlusDrawing.GraphicsPath();
            path.StartFigure();

            // 左上角。
            path.AddArc(rect.X, rect.Y, cornerRadius*2, cornerRadius*2, 180, 90);
            // 右上角。
            path.AddArc(rect.X+rect.Width-cornerRadius*2, rect.Y, cornerRadius*2, cornerRadius*2, 270, 90);
            // 右下角。
            path.AddArc(rect.X+rect.Width-cornerRadius*2, rect.Y+rect.Height-cornerRadius*2, cornerRadius*2, cornerRadius*2, 0, 90);
            // 左下角。
            path.AddArc(rect.X, rect.Bottom-cornerRadius*2, cornerRadius*2, cornerRadius*2, 90, 90);
            path.FillMode=GdiPlusDrawing.FillMode.Alternate;
            path.CloseFigure();
            return path;

        }

        /// <summary>
        /// Multiplies by 72 and divides by 100. For example, 100 becomes 72 and 25 becomes 18.
        /// </summary>
        private double PixelToDisplay(double value)
        {
            return value*72/100;
        }

        public void Render(PendantContent content)
        {
            // Uses the same fixed symbol font family as the glyph renderers, sized from
            // content.Size and drawn upright.
            Font font = new Font("宗谱特符", (float)PixelToDisplay(content.Size));
            SolidBrush brush = new SolidBrush(ColorFrom(content.Color));
            PointF location = PointFrom(content.Bounds.Location);

            using(var format = new StringFormat(StringFormat.GenericTypographic))
            {
                graphics.DrawString(content.Glyph.ToString(), font, brush, location, format);
            }
            font.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// 绘制圆角矩形。
        /// </summary>
        /// <param name="content"></param>
        public void Render(RoundedRectContent content)
        {
            if(content.Background.HasValue)
            {
                using(SolidBrush brush = new SolidBrush(ColorFrom(content.Background.Value)))
                {
                    var bounds = content.Bounds;
                    // The background is filled as a plain rectangle, so only the border follows
                    // the rounded corners.
                    graphics.FillRectangle(brush, (float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                }
            }
            if(content.Stroke.HasValue && content.Thickness>0)
            {
                using(Pen pen = new Pen(ColorFrom(content.Stroke.Value), (float)PixelToDisplay(content.Thickness)))
                {
                    switch(content.DashStyle)
                    {
                        case LineDashStyle.Dash:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.Dash;
                            break;
                        case LineDashStyle.DashDot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.DashDot;
                            break;
                        case LineDashStyle.DashDotDot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.DashDotDot;
                            break;
                        case LineDashStyle.Dot:
                            pen.DashStyle=GdiPlusDrawing.DashStyle.Dot;
                            break;
                    }
                    var bounds = content.Bounds;

                    // A radius of zero or less falls back to a square-cornered border.
                    if(content.Radius > 0)
                    {
                        RectangleF rectF = new RectangleF((float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                        using(var path = CreateRoundedBorder(rectF, (float)content.Radius, 0))
                        {
                            graphics.DrawPath(pen, path);
                        }
                    }
                    else
                    {
                        graphics.DrawRectangle(pen, (float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
                    }
                }
            }
        }

    }
}
