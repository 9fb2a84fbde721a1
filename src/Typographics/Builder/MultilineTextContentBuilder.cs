/*
 * Lays out a string as positioned TextLine objects inside a rectangle, either as horizontal rows
 * or as vertical columns, and wraps them in a MultilineTextContent. The Set methods only store
 * values in fields and return the builder for chaining; font and text must be set before building.
 * Build splits the text at line breaks and at the '※' character, and lets TextRenderer.Measure
 * decide how much of each part fits on one line. It places the lines one pitch apart, calls
 * ApplyAlignment for each line and then ApplyLineAlignment once for the whole block.
 * BuildHorizontal and BuildVertical wrap the text character by character instead, measuring each
 * character with WPF FormattedText and aligning inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    class MultilineTextContentBuilder
    {
        /// <summary>
        /// A null font is rejected here with ArgumentNullException, while Build reads font without
        /// a null check of its own.
        /// </summary>
        public virtual MultilineTextContentBuilder SetFont(FontElement font)
        {
            this.font = font ?? throw new ArgumentNullException(nameof(font));
            return this;
        }

        public virtual MultilineTextContentBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        /// <summary>
        /// The factor scales the font size into the pitch between lines or columns. The field
        /// defaults to 1, so without this call lines sit one font size apart, multiplied by the
        /// family line spacing in horizontal mode.
        /// </summary>
        public virtual MultilineTextContentBuilder SetLineSpacing(double lineSpacing)
        {
            this.lineSpacing = lineSpacing;
            return this;
        }

        /// <summary>
        /// Null and empty text both throw, so this setter never stores an empty string.
        /// </summary>
        public virtual MultilineTextContentBuilder SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("message", nameof(text));
            }
            this.text = text;
            return this;
        }

        /// <summary>
        /// Only read in vertical mode: columns then start at the right edge and advance leftward,
        /// and the line-alignment shift is negated.
        /// </summary>
        public virtual MultilineTextContentBuilder SetRightToLeft(bool isRightToLeft)
        {
            this.isRightToLeft = isRightToLeft;
            return this;
        }

        public virtual MultilineTextContentBuilder SetDirectionVertical(bool isDirectionVertical)
        {
            this.isDirectionVertical = isDirectionVertical;
            return this;
        }

        /// <summary>
        /// alignment places each line along its own direction (x for rows, y for columns), and
        /// lineAlignment below places the whole block across the lines.
        /// </summary>
        public virtual MultilineTextContentBuilder SetAlignment(ContentAlignment alignment)
        {
            this.alignment = alignment;
            return this;
        }

        public virtual MultilineTextContentBuilder SetLineAlignment(ContentAlignment lineAlignment)
        {
            this.lineAlignment = lineAlignment;
            return this;
        }

        /// <summary>
        /// Wraps greedily by character. Characters join the buffer while the running width stays
        /// within bounds.Width, and the character that would overflow starts the next line.
        /// Example: with bounds.Width 100 and characters 30 wide the widths run 30, 60, 90, then
        /// 120 &gt; 100. A line of three characters with width 90 is emitted, and the fourth
        /// character starts a new line at width 30. Line break characters are measured like any
        /// other character.
        /// </summary>
        protected virtual List<TextLine> BuildHorizontal()
        {
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }
            var typeface = font.GetTypeface();
            List<TextLine> lines = new List<TextLine>();
            var y = bounds.Y;
            var x = bounds.X;
            var lineSize = font.FontSize * lineSpacing;
            // lineSize is the font size scaled by lineSpacing, and lineHeight applies the family
            // line spacing on top; half the difference becomes leading above the first line.
            // Example: FontSize 20, lineSpacing 1.5 and family LineSpacing 1.2 give lineSize 30,
            // lineHeight 36 and an offset of 3.
            var lineHeight = typeface.FontFamily.LineSpacing * lineSize;
            // 添加行偏移
            var offset = (lineHeight - lineSize) / 2;
            y += offset;

            StringBuilder buff = new StringBuilder();
            FormattedText formatted = null;
            double width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                formatted = CreateFormattedText(ch);
                if (width + formatted.Width > bounds.Width)
                {
                    // 添加目前缓冲内容
                    var line = new TextLine(buff.ToString(), x, y, width, lineHeight);
                    lines.Add(line);
                    // 重置
                    buff.Clear();
                    buff.Append(ch);
                    width = formatted.Width;
                    y += lineHeight;
                }
                else
                {
                    width += formatted.Width;
                    buff.Append(ch);
                }
            }
            // Flushes the last partial line, which the loop only emits when an overflow occurs;
            // without this the trailing characters would be dropped.
            if (buff.Length > 0)
            {
                // 添加目前缓冲内容
                var line = new TextLine(buff.ToString(), x, y, width, lineHeight);
                lines.Add(line);
            }
            if (alignment == ContentAlignment.Center)
            {
                // 让当前行居中
                lines.ForEach(line =>
                {
                    var w = (bounds.Width - line.Width) / 2;
                    line.X += w;
                });
            }
            else if (alignment == ContentAlignment.Far)
            {
                // 让当前行靠右
                lines.ForEach(line =>
                {
                    var w = bounds.Width - line.Width;
                    line.X += w;
                });
            }
            // The block height is lineHeight times the line count. With bounds.Height 200 and 4
            // lines of 36, the Center shift is (200 - 144) / 2 = 28.
            if (lineAlignment == ContentAlignment.Center)
            {
                // 整体靠中
                var width0 = lineHeight * lines.Count;
                var w = (bounds.Height - width0) / 2;
                lines.ForEach(line =>
                {
                    line.Y += w;
                });
            }
            else if (lineAlignment == ContentAlignment.Far)
            {
                // 整体靠下
                var width0 = lineHeight * lines.Count;
                var w = bounds.Height - width0;
                lines.ForEach(line =>
                {
                    line.Y += w;
                });
            }
            return lines;
        }

        /// <summary>
        /// Stacks characters top to bottom in columns of width FontSize * lineSpacing. A new column
        /// starts on a line break or when the next character would pass bounds.Height. Columns
        /// advance by lineWidth, rightward, or leftward from bounds.Right - lineWidth when
        /// isRightToLeft is set. The local width holds the length filled along the current column
        /// and becomes the TextLine height.
        /// </summary>
        protected virtual List<TextLine> BuildVertical()
        {
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }
            var typeface = font.GetTypeface();
            List<TextLine> lines = new List<TextLine>();

            StringBuilder buff = new StringBuilder();
            FormattedText formatted = null;
            double width = 0;
            double height = 0;

            var lineWidth = font.FontSize * lineSpacing;
            // Centers the glyphs inside each column. FontSize 20 with lineSpacing 1.5 gives
            // lineWidth 30 and lineOffset 5, so with bounds.X 0 and Width 200 a right-to-left
            // layout starts at x = 200 - 30 + 5 = 175.
            var lineOffset = (lineWidth - font.FontSize) / 2;
            double y = bounds.Y;
            // 添加行偏移
            double x = isRightToLeft ? bounds.Right - lineWidth : bounds.X;
            x += lineOffset;

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // Every line break ('\r', '\n' or the pair "\r\n") moves to the next column, even
                // when the buffer is empty, so repeated breaks leave empty columns.
                if (ch == '\n' && i > 0 && text[i - 1] == '\r')
                {
                    continue;
                }
                if (ch == '\r' || ch == '\n')
                {
                    // 进行换行
                    if (buff.Length > 0)
                    {
                        var line = new TextLine(buff.ToString(), x, y, lineWidth, width);
                        lines.Add(line);
                        // 重置
                        buff.Clear();
                        width = 0;
                    }
                    x = isRightToLeft ? x - lineWidth : x + lineWidth;
                    continue;
                }
                formatted = CreateFormattedText(ch);
                // For characters where TextRenderer.IsRotateRequired is true, the measured width
                // counts as their length along the column; for all others the height does.
                height = !TextRenderer.IsRotateRequired(ch) ? formatted.Height : formatted.Width;
                if (width + height > bounds.Height)
                {
                    // 添加目前缓冲内容
                    var line = new TextLine(buff.ToString(), x, y, lineWidth, width);
                    lines.Add(line);
                    // 重置
                    buff.Clear();
                    buff.Append(ch);
                    width = height;
                    x = isRightToLeft ? x - lineWidth : x + lineWidth;
                }
                else
                {
                    width += height;
                    buff.Append(ch);
                }
            }
            if (buff.Length > 0)
            {
                // 添加目前缓冲内容
                var line = new TextLine(buff.ToString(), x, y, lineWidth, width);
                lines.Add(line);
            }
            // Line alignment runs first and moves whole columns on x. For right-to-left the shift
            // is subtracted, because the block grows leftward from the right edge. Example:
            // bounds.Width 200 and three columns of 30 give a Center shift of 55.
            if (lineAlignment == ContentAlignment.Center)
            {
                var height0 = lineWidth * lines.Count;
                var w = (bounds.Width - height0) / 2;
                // 让整体居中
                lines.ForEach(line =>
                {
                    line.X = isRightToLeft ? line.X - w : line.X + w;
                });
            }
            else if (lineAlignment == ContentAlignment.Far)
            {
                // 让整体靠右
                var height0 = lineWidth * lines.Count;
                var w = bounds.Width - height0;
                lines.ForEach(line =>
                {
                    line.X = isRightToLeft ? line.X - w : line.X + w;
                });
            }
            // Alignment then moves each column on y within bounds.Height, based on that column's
            // own filled length.
            if (alignment == ContentAlignment.Center)
            {
                // 让当前行居中
                lines.ForEach(line =>
                {
                    double h = (bounds.Height - line.Height) / 2;
                    line.Y += h;
                });
            }
            else if (alignment == ContentAlignment.Far)
            {
                // 让当前行靠下
                lines.ForEach(line =>
                {
                    double h = bounds.Height - line.Height;
                    line.Y += h;
                });
            }

            return lines;
        }

        /// <summary>
        /// Measures a single character in the current font with left-to-right flow and no brush,
        /// and only its Width and Height are used. The typeface is fetched again on every call.
        /// </summary>
        private FormattedText CreateFormattedText(char ch)
        {
            Typeface typeface = font.GetTypeface();
            FormattedText formatted = new FormattedText(
                ch.ToString(),
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                font.FontSize,
                null
                );
            return formatted;
        }

        /// <summary>
        /// Shifts one line along its own direction within bounds: vertical columns move on y by the
        /// unused height, horizontal rows move on x by the unused width. Center takes half the
        /// unused space, Far takes all of it, and Near leaves the line in place. Build calls this
        /// only for non-Near alignment, right after each line is created.
        /// </summary>
        protected virtual void ApplyAlignment(TextLine line)
        {
            if (isDirectionVertical)
            {
                if (alignment == ContentAlignment.Center)
                {
                    // 让当前行居中
                    var height = (bounds.Height - line.Height) / 2;
                    line.Offset(0, height);
                }
                else if (alignment == ContentAlignment.Far)
                {
                    // 让当前行靠下
                    var height = bounds.Height - line.Height;
                    line.Offset(0, height);
                }
            }
            else
            {
                if (alignment == ContentAlignment.Center)
                {
                    // 让当前行居中
                    var width = (bounds.Width - line.Width) / 2;
                    line.Offset(width, 0);
                }
                else if (alignment == ContentAlignment.Far)
                {
                    // 让当前行靠右
                    var width = bounds.Width - line.Width;
                    line.Offset(width, 0);
                }
            }
        }

        /// <summary>
        /// Shifts every line across the line direction. widthTotal is the extent of the whole
        /// block, and Build passes line count times pitch. Center moves by half the unused space
        /// and Far by all of it. In vertical right-to-left mode the shift is negated so the block
        /// moves away from the right edge where columns begin; width 200 with total 90 gives -55
        /// for Center.
        /// </summary>
        protected virtual void ApplyLineAlignment(IEnumerable<TextLine> lines, double widthTotal)
        {
            if (isDirectionVertical)
            {
                if (lineAlignment == ContentAlignment.Center)
                {
                    double x = (bounds.Width - widthTotal) / 2;
                    if (isRightToLeft)
                    {
                        x = -x;
                    }
                    // 整体靠中
                    foreach (var line in lines)
                    {
                        line.Offset(x, 0);
                    }
                }
                else if (lineAlignment == ContentAlignment.Far)
                {
                    double x = bounds.Width - widthTotal;
                    if (isRightToLeft)
                    {
                        x = -x;
                    }
                    // 整体靠右
                    foreach (var line in lines)
                    {
                        line.Offset(x, 0);
                    }
                }
            }
            else
            {
                if (lineAlignment == ContentAlignment.Center)
                {
                    // 整体靠中
                    var y = (bounds.Height - widthTotal) / 2;
                    foreach (var line in lines)
                    {
                        line.Offset(0, y);
                    }
                }
                else if (lineAlignment == ContentAlignment.Far)
                {
                    // 整体靠下
                    var y = bounds.Height - widthTotal;
                    foreach (var line in lines)
                    {
                        line.Offset(0, y);
                    }
                }
            }
        }

        /// <summary>
        /// 生成文本块.
        /// </summary>
        public virtual MultilineTextContent Build()
        {
            // StringReader.ReadLine splits at "\r", "\n" and "\r\n" and yields no extra empty line
            // for a trailing break. Each line is then split at '※', so "A※B" becomes two parts
            // that each start on a new line.
            var parts = new List<string>();
            var reader = new System.IO.StringReader(text);
            string textLine = null;
            // 先处理换行符
            while ((textLine = reader.ReadLine()) != null)
            {
                var texts = textLine.Split(new char[] { '※' });
                if (texts.Length == 0)
                {
                    continue;
                }
                parts.AddRange(texts);
            }

            int written = 0;
            var lineOffsetValue = 0D;
            var lineSize = 0D;
            var lineHeight = 0D;
            var lineOffset = 0D;
            var lineOffsetTotal = 0D;
            Size textSize;

            // The local names stay the same in both modes: lineHeight is the length available
            // along a line, lineSize the pitch between lines, lineOffsetTotal the x and
            // lineOffsetValue the y of the next line.
            if (isDirectionVertical)
            {
                lineHeight = bounds.Height;
                lineOffsetValue = bounds.Top;
                lineSize = font.FontSize * lineSpacing;
                lineOffset = (lineSize - font.FontSize) / 2;
                if (isRightToLeft)
                {
                    lineOffsetTotal = bounds.Right - lineSize;
                }
                else
                {
                    lineOffsetTotal = bounds.X;
                }
                lineOffsetTotal += lineOffset;
            }
            else
            {
                // The horizontal pitch includes the family line spacing. FontSize 20, lineSpacing
                // 1.5 and family LineSpacing 1.2 give lineSize 36 and lineOffset (36 - 24) / 2 =
                // 6, so the first row starts 6 below bounds.Top.
                lineSize = font.FontSize * lineSpacing * font.GetTypeface().FontFamily.LineSpacing;
                lineOffset = (lineSize - font.FontSize * font.GetTypeface().FontFamily.LineSpacing) / 2;
                lineHeight = bounds.Width;
                lineOffsetTotal = bounds.X;
                lineOffsetValue = bounds.Top + lineOffset;
            }

            var charsWritten = 0;
            List<TextLine> lines = new List<TextLine>();
            string textNext = null;
            foreach (var part in parts)
            {
                charsWritten = 0;
                written = 0;
                textNext = part;

                // 分行处理文本块，直到处理完毕为止。
                do
                {
                    // Measure reports through written how many leading characters of textNext fit
                    // within lineHeight. Those characters become this line, and the rest carry
                    // over into the next pass. The do-while runs at least once, so an empty part
                    // still takes up one line slot.
                    textSize = TextRenderer.Measure(textNext, font, lineHeight, out written, isDirectionVertical);
                    var line = new TextLine(textNext.Substring(0, written), lineOffsetTotal, lineOffsetValue, textSize.Width, textSize.Height);
                    if (alignment != ContentAlignment.Near)
                    {
                        ApplyAlignment(line);
                    }
                    lines.Add(line);
                    charsWritten += written;
                    textNext = textNext.Substring(written);
                    // Every line, including the last one of a part, advances the position by one
                    // pitch, so two parts never share a line.
                    if (isDirectionVertical)
                    {
                        // 垂直方向继续在X轴上添加行偏移
                        if (isRightToLeft)
                        {
                            lineOffsetTotal -= lineSize;
                        }
                        else
                        {
                            lineOffsetTotal += lineSize;
                        }
                    }
                    else
                    {
                        // 水平方向继续在Y轴上添加行偏移
                        lineOffsetValue += lineSize;
                    }
                } while (charsWritten < part.Length);
            }

            // The block size lines.Count * lineSize is only known once every part is placed. Three
            // horizontal lines at pitch 36 in bounds.Height 200 give a Center shift of (200 - 108)
            // / 2 = 46.
            if (lineAlignment != ContentAlignment.Near)
            {
                // 应用行对齐，请求方式在执行完所有行后执行
                ApplyLineAlignment(lines, lines.Count * lineSize);
            }
            return new MultilineTextContent()
                .SetFont(font)
                .SetDirectionVertical(isDirectionVertical)
                .AddLines(lines);
        }

        /// <summary>
        /// Builder state is written only by the Set methods; the build methods read it without
        /// changing it, so repeated builds start from the same values.
        /// </summary>
        private string text;
        private Rect bounds;
        private bool isDirectionVertical;
        private bool isRightToLeft;
        private ContentAlignment alignment;
        private ContentAlignment lineAlignment;
        private FontElement font;
        private double lineSpacing = 1;
    }
}
