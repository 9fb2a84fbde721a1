/*
 * Lays out a header band as a stack of columns placed top to bottom and turns each column into
 * drawable content items. The Set methods store the settings, Build starts a new content list, and
 * BuildColumns fills it. Each column rectangle goes by reference to BuildGlyphs, and what remains
 * goes to BuildContent. On double pages, BuildContent can join the values for this page and the
 * next into one text. SplitRows then draws that text in two halves, with the order of the halves
 * following the model's IsLeftOpen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class VerticalHeaderBuilder
    {
        protected HeaderElement header;
        protected Rect bounds;
        protected DocumentBuilderContext context;
        /// <summary>
        /// Only the parity of pageNumber is used: it decides whether a column draws its alternative
        /// content.
        /// </summary>
        protected int pageNumber;
        /// <summary>
        /// Replaced on each Build call; every step of the build appends its items to this list.
        /// </summary>
        protected List<IContent> contents;
        protected bool isTextVertical;

        public virtual int PageNumber
        {
            get
            {
                return this.pageNumber;
            }
        }

        public virtual VerticalHeaderBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual VerticalHeaderBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        public virtual VerticalHeaderBuilder SetHeader(HeaderElement header)
        {
            this.header = header;
            return this;
        }

        public virtual VerticalHeaderBuilder SetPageNumber(int pageNumber)
        {
            this.pageNumber = pageNumber;
            return this;
        }

        public virtual VerticalHeaderBuilder SetTextVertical(bool isTextVertical)
        {
            this.isTextVertical = isTextVertical;
            return this;
        }

        public virtual IList<IContent> Build()
        {
            this.contents = new List<IContent>();
            this.BuildColumns();
            return this.contents;
        }

        /// <summary>
        /// Draws the glyph pair and shrinks rect so the text avoids the glyphs. The upper glyph is
        /// anchored to the top and moves rect.Y down by its height. The lower glyph is anchored to
        /// the bottom and only reduces the height. Example: with Y=0, Height=200 and glyph heights
        /// of 16, afterwards Y=16 and Height=168.
        /// </summary>
        protected virtual void BuildGlyphs(GlyphElement glyphElement, ref Rect rect)
        {
            if (!glyphElement.IsEnabled)
            {
                return;
            }

            if (!glyphElement.IsTrimStart)
            {
                char upper = glyphElement.Glyphs.ElementAt(glyphElement.Index).Upper;
                GlyphContent content = new GlyphContent(rect, upper, glyphElement.Color, GlyphAnchor.Top);
                this.contents.Add(content);
                rect.Y += content.Bounds.Height;
                // The height is reduced only while it exceeds the glyph height, so a short column
                // keeps its height.
                if (rect.Height > content.Bounds.Height)
                {
                    rect.Height -= content.Bounds.Height;
                }
            }

            if (!glyphElement.IsTrimEnd)
            {
                char lower = glyphElement.Glyphs.ElementAt(glyphElement.Index).Lower;
                GlyphContent content = new GlyphContent(rect, lower, glyphElement.Color, GlyphAnchor.Bottom);
                this.contents.Add(content);
                if (rect.Height > content.Bounds.Height)
                {
                    rect.Height -= content.Bounds.Height;
                }
            }
        }

        static readonly Regex returnRegex = new Regex(@"※");
        /// <summary>
        /// Splits the text at "※" and at line breaks into a first line and the remaining lines
        /// joined by spaces, and draws them in two halves of rect. Both parts are centred across
        /// the line. Vertical text divides the width into two side-by-side halves; horizontal text
        /// divides the height into top and bottom halves.
        /// </summary>
        private void SplitRows(string text, Rect rect, HeaderContentElement contentElement, bool isVertical = false)
        {
            var half = isVertical ? rect.Width / 2d : rect.Height / 2d;
            var firstText = text;
            var lines = new List<string>();

            text = returnRegex.Replace(text, m =>
            {
                return "\r\n";
            });

            string line = null;
            using (System.IO.StringReader reader = new System.IO.StringReader(text))
            {

                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }

            string secondText = null;
            // With a single line, the text as passed in, before the marker replacement, is the
            // only part drawn.
            if (lines.Count > 1)
            {
                firstText = lines[0];
                lines.RemoveAt(0);
                secondText = string.Join(" ", lines.ToArray());
            }

            // With IsLeftOpen the vertical halves run right to left. For rect X=0, Width=40 the
            // first part goes in 20 to 40 and the second in 0 to 20. Otherwise the first part
            // takes 0 to 20 and the second starts at its right edge.
            var rightToLeft = context.Model.IsLeftOpen;

            Rect all;
            if (isVertical)
            {
                all = rightToLeft ?
                    new Rect(rect.Right - (half), rect.Y, half, rect.Height) :
                    new Rect(rect.X, rect.Y, half, rect.Height);
            }
            else
            {
                all = new Rect(rect.X, rect.Y, rect.Width, half);
            }

            TextContent content = null;
            if (!string.IsNullOrEmpty(firstText))
            {
                content = (contentElement.IsStretched ? new StretchedTextContentBuilder() as TextContentBuilder : new TextContentBuilder())
                .SetFont(contentElement.Font)
                .SetText(firstText)
                .SetBounds(all)
                .SetVertical(isVertical)
                .SetRightToLeft(rightToLeft)
                .SetAlignment(contentElement.Alignment)
                .SetLineAlignment(ContentAlignment.Center)
                .Build();
                this.contents.Add(content);
            }
            

            if (!string.IsNullOrEmpty(secondText))
            {
                if (isVertical)
                {
                    all = rightToLeft ?
                    new Rect(rect.X, rect.Y, half, rect.Height) :
                    new Rect(all.Right, rect.Y, half, rect.Height);
                }
                else
                {
                    all = new Rect(rect.X, rect.Y + half, rect.Width, half);
                }

                content = (contentElement.IsStretched ? new StretchedTextContentBuilder() as TextContentBuilder : new TextContentBuilder())
                .SetFont(contentElement.Font)
                .SetText(secondText)
                .SetBounds(all)
                .SetVertical(isVertical)
                .SetRightToLeft(rightToLeft)
                .SetAlignment(contentElement.Alignment)
                .SetLineAlignment(ContentAlignment.Center)
                .Build();
                this.contents.Add(content);
            }
        }

        /// <summary>
        /// Evaluates the text through context.GetProperty. While the context is a double page, it
        /// also records whether any resolved key starts with "页码:". An empty result adds nothing.
        /// </summary>
        protected virtual void BuildContent(HeaderContentElement contentElement, Rect columnRect)
        {
            var isDoublePage = context.IsDoublePage;
            string text = contentElement.Text;
            var hasPageNumber = false;
            text = StringEvaluator.Evaluate(text, key =>
            {
                if (isDoublePage && !hasPageNumber && key.StartsWith("页码:"))
                {
                    hasPageNumber = true;
                }
                return this.context.GetProperty(key);
            });

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var isVertical = isTextVertical;
            if (contentElement.TextOrientation == TextOrientation.Horizontal)
            {
                isVertical = false;
            }
            else if (contentElement.TextOrientation == TextOrientation.Vertical)
            {
                isVertical = true;
            }

            // When such a key was seen, the original text is evaluated a second time through
            // GetPropertyNext and appended after a "※" marker. With SplitRows on, the two values
            // then fill the two halves. An empty second result leaves the text unchanged.
            if (isDoublePage)
            {
                if (hasPageNumber)
                {
                    var nextText = StringEvaluator.Evaluate(contentElement.Text, key =>
                    {
                        if (isDoublePage && !hasPageNumber && key.StartsWith("页码:"))
                        {
                            hasPageNumber = true;
                        }
                        return this.context.GetPropertyNext(key);
                    });

                    if (!string.IsNullOrEmpty(nextText))
                    {
                        text = text + "※" + nextText;
                    }
                }
            }

            

            if (contentElement.SplitRows)
            {
                this.SplitRows(text, columnRect, contentElement, isVertical);
                return;
            }

            // Without SplitRows, a single text item fills the remaining column, laid out right to
            // left when IsLeftOpen is set.
            TextContent content = (contentElement.IsStretched ? new StretchedTextContentBuilder() as TextContentBuilder : new TextContentBuilder())
                .SetFont(contentElement.Font)
                .SetText(text)
                .SetBounds(columnRect)
                .SetVertical(isVertical)
                .SetRightToLeft(this.context.Model.IsLeftOpen)
                .SetAlignment(contentElement.Alignment)
                .SetLineAlignment(contentElement.LineAlignment)
                .Build();

            this.contents.Add(content);
        }

        /// <summary>
        /// Places columns downward starting at bounds.Top. Each column advances by its margin and
        /// takes Size height, and the next start moves past the full Size. Example with bounds 0 to
        /// 100, Size 30 and Margin 5: the first two columns span 5–35 and 40–70. The third starts
        /// at 75 and is clipped to 20 high. A fourth start at 110 ends the loop.
        /// </summary>
        protected virtual void BuildColumns()
        {
            HeaderElement headerElement = this.header;
            Rect rect = this.bounds;
            ObservableCollection<HeaderColumnElement> columns = headerElement.Columns;
            double columnStart = rect.Top;
            Content content;
            content = null;
            // Even page numbers use a column's AlternativeContent when IsAlternativeEnabled is
            // set.
            bool isEvenPage = this.pageNumber % 2 == 0;
            foreach (HeaderColumnElement current in columns)
            {
                // Columns with a size of zero or less are skipped and take no space.
                if (current.Size > 0.0)
                {
                    double size = current.Size;
                    double margin = current.Margin;
                    columnStart += margin;
                    // Stops once the start reaches the bottom edge less the margin.
                    if (columnStart >= rect.Bottom - margin)
                    {
                        break;
                    }

                    Rect columnRect = new Rect(rect.X, columnStart, rect.Width, size);

                    // A column that would overrun the bottom less its margin is cut to end there.
                    // With no height left, the whole build returns and later columns are not
                    // visited.
                    if (columnRect.Bottom > rect.Bottom - margin)
                    {
                        double clippedHeight = rect.Bottom - columnRect.Top - margin;
                        if (clippedHeight <= 0.0)
                        {
                            return;
                        }
                        columnRect.Height = clippedHeight;
                    }
                    
                    HeaderContentElement headerContentElement = current.Content;
                    if (isEvenPage && current.IsAlternativeEnabled)
                    {
                        headerContentElement = current.AlternativeContent;
                    }
                    
                    LineElement border = headerContentElement.Border;
                    if (border.IsEnabled && border.Thickness > 0.0)
                    {
                        // With a border, the margin also comes off the left and right sides. Then
                        // half the stroke thickness comes off every side so the stroke stays
                        // inside the column.
                        if (margin > 0.0)
                        {
                            columnRect.Inflate(-margin, 0.0);
                        }

                        double thickness = border.Thickness;
                        double d = thickness / 2.0;
                        columnRect.Inflate(-d, -d);

                        RectContent rectContent = new RectContent()
                            .SetBounds(columnRect)
                            .SetStroke(border.Color)
                            .SetThickness(thickness)
                            .SetDashStyle(border.DashStyle);
                        if (headerContentElement.HasBackground)
                        {
                            Color background = headerContentElement.Background;
                            rectContent.SetBackground(new Color?(background));
                        }
                        this.contents.Add(rectContent);
                    }
                    else if (headerContentElement.HasBackground)
                    {
                        // Without a border, the background fills the unshrunk column rectangle.
                        content = new RectContent()
                            .SetBounds(columnRect)
                            .SetBackground(new Color?(headerContentElement.Background));
                        this.contents.Add(content);
                    }

                    // Glyphs are drawn before the text because BuildGlyphs shrinks columnRect by
                    // reference, and the text uses what remains.
                    GlyphElement glyph = headerContentElement.Glyph;
                    if (glyph.IsEnabled)
                    {
                        this.BuildGlyphs(glyph, ref columnRect);
                    }
                    
                    if (!string.IsNullOrEmpty(headerContentElement.Text))
                    {
                        this.BuildContent(headerContentElement, columnRect);
                    }

                    columnStart += size;
                }
            }
        }
    }
}
