/*
 * Extends the tabular body builder so that, after the base body start has run, the member's
 * village text is written into the current text row. The village is measured in the writing
 * direction. A new row is opened when there is no row yet or when the measured length would
 * overflow the current one. The text is then placed in the space left in that row and pushed to
 * its far end, near the column's start line in vertical rows and centered across horizontal rows.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class HangBodyBuilder : TabularBodyBuilder
    {
        public HangBodyBuilder(
            DocumentBuilderContext context,
            BodyElement bodyElement,
            double cellSize,
            bool isDirectionVertical = true)
            : base(context, bodyElement, cellSize, isDirectionVertical)
        {
        }

        protected override void BeginBody()
        {
            // The base start runs first, so the village follows whatever it has already written
            // into textRow.
            base.BeginBody();
            var villageElement = bodyElement.Village;
            // Nothing is added when the village element is turned off or the member has no village
            // text, null included.
            if (villageElement.IsEnabled && !string.IsNullOrEmpty(member.Village))
            {
                //追加乡里
                var villageSize = TextRenderer.Measure(
                    member.Village,
                    villageElement.Font,
                    isDirectionVertical);
                TextContent village;
                if (isDirectionVertical)
                {
                    // A vertical row fills top to bottom, so overflow is tested against the
                    // measured height; the horizontal branch tests the measured width instead.
                    if (textRow == null
                        || textRow.IsOverflow(villageSize.Height))
                    {
                        NewRow();
                    }

                    // The bounds run from the row's current position to its end. For example, a
                    // row 400 high at position 150 gives a box 250 tall starting at 150, and Far
                    // alignment pushes the village to the bottom of that space.
                    var r = new System.Windows.Rect(
                        textRow.X,
                        textRow.Position,
                        textRow.Width,
                        textRow.Height - textRow.Position);
                    village = new TextContentBuilder()
                        .SetText(member.Village)
                        .SetVertical(true)
                        .SetFont(villageElement.Font)
                        .SetBounds(r)
                        .SetLineAlignment(ContentAlignment.Near)
                        .SetAlignment(ContentAlignment.Far)
                        .Build();
                }
                else
                {
                    if (textRow == null
                        || textRow.IsOverflow(villageSize.Width))
                    {
                        NewRow();
                    }

                    // Horizontal counterpart: the bounds start at the row's current position along
                    // X and take the rest of its width.
                    var r = new System.Windows.Rect(
                        textRow.Position,
                        textRow.Y,
                        textRow.Width - textRow.Position,
                        textRow.Height);
                    village = new TextContentBuilder()
                        .SetText(member.Village)
                        .SetFont(villageElement.Font)
                        .SetBounds(r)
                        .SetLineAlignment(ContentAlignment.Center)
                        .SetAlignment(ContentAlignment.Far)
                        .Build();
                }

                // Appending happens only after the row has been opened or replaced, so textRow is
                // never null here.
                textRow.Append(village);
            }
        }
    }
}
