/*
 * Lays out a header band as a row of columns placed left to right and turns each column into
 * drawable content items. The Set methods store the bounds, header model, context, page number and
 * a default text direction. Build then starts a fresh content list, and BuildColumns fills it. For
 * each column it adds a border or background rectangle, then passes the column rectangle by
 * reference to BuildGlyphs, which draws start and end glyphs and narrows the rectangle. What
 * remains goes to BuildContent, which evaluates the text and either builds one text item or splits
 * it into two halves through SplitRows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Text.RegularExpressions;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class HorizontalHeaderBuilder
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
        /// <summary>
        /// Default direction for column text; a content element with an explicit Horizontal or
        /// Vertical orientation overrides it.
        /// </summary>
        protected bool isTextVertical;

        public virtual int PageNumber
        {
            get
            {
                return this.pageNumber;
            }
        }

        public virtual HorizontalHeaderBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual HorizontalHeaderBuilder SetHeader(HeaderElement header)
        {
            this.header = header;
            return this;
        }

        public virtual HorizontalHeaderBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        public virtual HorizontalHeaderBuilder SetPageNumber(int pageNumber)
        {
            this.pageNumber = pageNumber;
            return this;
        }

        public virtual HorizontalHeaderBuilder SetTextVertical(bool isTextVertical)
        {
            this.isTextVertical = isTextVertical;
            return this;
        }

        /// <summary>
        /// Each call starts a new list, so items from an earlier Build are not carried over. The
        /// Set methods must be called first, because BuildColumns reads header, bounds and context
        /// without checks.
        /// </summary>
        public virtual IList<IContent> Build()
        {
            this.contents = new List<IContent>();
            this.BuildColumns();
            return this.contents;
        }

        /// <summary>
        /// Draws the glyph pair for a column and shrinks rect so that text placed afterwards avoids
        /// the glyphs. The pair is picked by Index from Glyphs. The upper glyph is anchored left
        /// and moves rect.X past its width; the lower glyph is anchored right and only reduces the
        /// width. Example: with rect X=10, Width=100 and glyph widths of 12, after both glyphs X=22
        /// and Width=76.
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
                GlyphContent content = new GlyphContent(rect, upper, glyphElement.Color, GlyphAnchor.Left);
                this.contents.Add(content);
                rect.X += content.Bounds.Width;
                // The width is reduced only while the rect is wider than the glyph, so a narrow
                // column keeps its width instead of going to zero or below.
                if (rect.Width > content.Bounds.Width)
                {
                    rect.Width -= content.Bounds.Width;
                }
            }

            // IsTrimStart and IsTrimEnd suppress the two glyphs independently of each other.
            if (!glyphElement.IsTrimEnd)
            {
                char lower = glyphElement.Glyphs.ElementAt(glyphElement.Index).Lower;
                GlyphContent content = new GlyphContent(rect, lower, glyphElement.Color, GlyphAnchor.Right);
                this.contents.Add(content);
                if (rect.Width > content.Bounds.Width)
                {
                    rect.Width -= content.Bounds.Width;
                }
            }
        }

        /// <summary>
        /// Places columns one after another starting at bounds.Left. Each column first advances by
        /// its margin, takes Size width, and then the start moves past it. Example with bounds 0 to
        /// 100, Size 30 and Margin 5: the first two columns span 5–35 and 40–70. The third starts
        /// at 75 and is clipped to 20 wide, so it ends at 95. The fourth would start at 110, which
        /// stops the loop.
        /// </summary>
        protected virtual void BuildColumns()
        {
            HeaderElement headerElement = this.header;
            Rect rect = this.bounds;
            ObservableCollection<HeaderColumnElement> columns = headerElement.Columns;
            double columnStart = rect.Left;
            Content content;
            content = null;
            // On even pages, a column with IsAlternativeEnabled draws its AlternativeContent
            // instead of Content.
            bool isEvenPage = this.pageNumber % 2 == 0;
            foreach (HeaderColumnElement current in columns)
            {
                // Columns with a size of zero or less are skipped and take no space, margin
                // included.
                if (current.Size > 0.0)
                {
                    double size = current.Size;
                    double margin = current.Margin;
                    columnStart += margin;
                    // Stops once the start reaches the right edge less the margin, so no column
                    // begins inside the trailing margin.
                    if (columnStart >= rect.Right - margin)
                    {
                        break;
                    }

                    Rect columnRect = new Rect(columnStart, rect.Top, size, rect.Height);

                    // A column that would run past the right edge less its margin is cut back to
                    // end there. If no width remains, the whole build ends here and later columns
                    // are not visited.
                    if (columnRect.Right > rect.Right - margin)
                    {
                        double clippedWidth = rect.Right - columnRect.Left - margin;
                        if (clippedWidth <= 0.0)
                        {
                            return;
                        }
                        columnRect.Width = clippedWidth;
                    }


                    
                    HeaderContentElement headerContentElement = current.Content;
                    if (isEvenPage && current.IsAlternativeEnabled)
                    {
                        headerContentElement = current.AlternativeContent;
                    }
                    LineElement border = headerContentElement.Border;

                    if (border.IsEnabled && border.Thickness > 0.0)
                    {
                        // With a border, the column margin is also taken off the top and bottom.
                        // Then half the stroke thickness comes off every side so the stroke is
                        // drawn fully inside the column; a thickness of 2 shrinks each side by 1.
                        if (margin > 0.0)
                        {
                            columnRect.Inflate(0.0, -margin);
                        }

                        double thickness = border.Thickness;
                        double d = thickness / 2.0;
                        columnRect.Inflate(-d, -d);

                        RectContent rectContent = new RectContent()
                            .SetBounds(columnRect)
                            .SetStroke(border.Color)
                            .SetThickness(thickness)
                            .SetDashStyle(border.DashStyle);
                        // The background is set on the same rectangle as the border, so both share
                        // the shrunk bounds.
                        if (headerContentElement.HasBackground)
                        {
                            Color background = headerContentElement.Background;
                            rectContent.SetBackground(new Color?(background));
                        }
                        this.contents.Add(rectContent);
                    }
                    else if (headerContentElement.HasBackground)
                    {
                        // Without a border, the background fills the whole unshrunk column
                        // rectangle.
                        content = new RectContent()
                            .SetBounds(columnRect)
                            .SetBackground(new Color?(headerContentElement.Background));
                        this.contents.Add(content);
                    }
                    // Glyphs come before text because BuildGlyphs narrows columnRect by reference,
                    // and the text is laid into what remains.
                    GlyphElement glyph = headerContentElement.Glyph;
                    if (glyph.IsEnabled)
                    {
                        this.BuildGlyphs(glyph, ref columnRect);
                    }
                    if (!string.IsNullOrEmpty(headerContentElement.Text))
                    {
                        this.BuildContent(headerContentElement, columnRect);
                    }
                    // The next column starts after this column's full Size, even when the column
                    // was clipped.
                    columnStart += size;
                }
            }
        }
        /// <summary>
        /// Resolves placeholders in the text through StringEvaluator, with context.GetProperty as
        /// the lookup. A result that is null or empty adds nothing.
        /// </summary>
        protected virtual void BuildContent(HeaderContentElement contentElement, Rect columnRect)
        {
            string text = contentElement.Text;
            text = StringEvaluator.Evaluate(text, new Func<string, string>(this.context.GetProperty));

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Orientation values other than Horizontal and Vertical keep the builder-wide default.
            var isVertical = isTextVertical;
            if (contentElement.TextOrientation == TextOrientation.Horizontal)
            {
                isVertical = false;
            }
            else if (contentElement.TextOrientation == TextOrientation.Vertical)
            {
                isVertical = true;
            }

            if (contentElement.SplitRows)
            {
                this.SplitRows(text, columnRect, contentElement, isVertical);
                return;
            }

            // IsStretched picks StretchedTextContentBuilder. Either way the text fills the whole
            // remaining column, laid out right to left when the model's IsLeftOpen is set.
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
        /// Each "※" in the text marks a row break for SplitRows.
        /// </summary>
        static readonly Regex returnRegex = new Regex(@"※");
        /// <summary>
        /// Splits the text into two parts laid out in two halves of rect: side by side when the
        /// text is vertical, stacked otherwise. The first line goes in the first half. All further
        /// lines, joined by spaces, go in the second half. Both parts are centred across the line.
        /// Example: "A※B※C" gives "A" and "B C".
        /// </summary>
        private void SplitRows(string text, Rect rect, HeaderContentElement contentElement, bool isVertical = false)
        {
            var half = isVertical ? rect.Width / 2d : rect.Height / 2d;
            var firstText = text;
            var lines = new List<string>();

            // Real line breaks in the text split it too, because StringReader.ReadLine breaks on
            // them as well as on the inserted CRLF.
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
            // With a single line, firstText keeps the text as it was passed in, before the marker
            // replacement, and the second half stays empty.
            if (lines.Count > 1)
            {
                firstText = lines[0];
                lines.RemoveAt(0);
                secondText = string.Join(" ", lines.ToArray());
            }

            // rightToLeft is fixed to false here. In vertical mode the first part therefore takes
            // the left half, and the second part starts at the first half's right edge.
            var rightToLeft = false;

            Rect all;
            if (isVertical)
            {
                all = rightToLeft ?
                    new Rect(rect.Right - (half), rect.Y, half, rect.Height) :
                    new Rect(rect.X, rect.Y, half, rect.Height);
            }
            else
            {
                // In horizontal mode the first part takes the top half of the height and the
                // second part the bottom half.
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


    }
}
