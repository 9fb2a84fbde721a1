/*
 * Adjusts the body builder for tabular cells. When spouses are brought to the name cell, a
 * spouse's name is not written inline; instead the spouse is remembered and attached to the next
 * row opened, so callers can split the rows per spouse. The builder also creates the member's
 * index label, sizes it from the context's sample text, and registers it with the context under
 * the member's id.
 */
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class TabularBodyBuilder : BodyBuilder
    {
        public TabularBodyBuilder(
            DocumentBuilderContext context,
            BodyElement bodyElement,
            double cellSize,
            bool isDirectionVertical = true)
            : base(context, bodyElement, cellSize, isDirectionVertical)
        {
        }

        /// <summary>
        /// The spouse waiting to tag the next new row; it is cleared as soon as one row takes it.
        /// </summary>
        private Spouse pendingSpouse;

        protected override void AppendSpouseName(Spouse spouse)
        {
            if (spouseElement.BringToNameCell)
            {
                // Ends the open block and drops the row, so the spouse's text cannot join the
                // member's row and the next write opens a fresh one.
                if (textRow != null)
                {
                    textRow.EndBlock();
                    textRow = null;
                }

                pendingSpouse = spouse;
                return;
            }

            base.AppendSpouseName(spouse);
        }

        protected override bool AppendSpouseBody(Spouse spouse)
        {
            var ret = base.AppendSpouseBody(spouse);
            // When the base returns false in this mode, a row is opened and closed at once, so a
            // still-pending spouse gets a tagged row anyway, and textRow is cleared for the next
            // writer.
            if (spouseElement.BringToNameCell && !ret)
            {
                NewRow().EndBlock();
                textRow = null;
            }

            return ret;
        }

        protected override TextRow NewRow()
        {
            var row = base.NewRow();
            // Only the first row opened after a spouse name is tagged. Rows after it stay untagged
            // and are grouped with it by the hanging strategy.
            if (pendingSpouse != null)
            {
                textRow.Spouse = pendingSpouse;
                pendingSpouse = null;
            }

            return row;
        }

        protected override IndexContent CreateIndexContent(OrderedMember member, IndexElement indexElement)
        {
            var ignored = member.HideFromDetails;
            // Returns null, with nothing registered, for disabled indexes or members hidden from
            // details.
            if (!indexElement.IsEnabled || ignored)
            {
                return null;
            }

            var sampleText = Context.GetIndexSampleText(indexElement);
            // The size comes from the context's sample text rather than this member's own label,
            // measured horizontally and placed at the origin, so every label gets the same box.
            var size = TextRenderer.Measure(
                sampleText,
                indexElement,
                false);
            var indexContent = new IndexContent()
                .SetElement(indexElement)
                .SetBounds(new Rect(
                    new System.Windows.Point(0, 0),
                    size))
                .SetAlignmentNear(!isDirectionVertical);

            // The label is registered with the context under the member's id before it is
            // returned.
            Context.PushChildIndex(member.Id, indexContent);
            return indexContent;
        }
    }
}
