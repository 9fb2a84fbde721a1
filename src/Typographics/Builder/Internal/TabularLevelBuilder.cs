/*
 * Builds the level number of a tabular layout: the factory creates the builder, and Build takes
 * the base level contents and, when a standalone secondary number applies, appends a second number
 * laid out by a SecondaryLevelBuilder. The secondary number is placed past the primary content
 * region, shifted by a fixed gap, and then the pair is moved together to honour the element's
 * alignment. When the secondary number does not apply, the base contents come back as they are.
 */
using System.Collections.Generic;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class TabularLevelBuilderFactory : LevelBuilderFactory
    {
        /// <summary>
        /// Returns a new builder on every call, so no builder state is shared between levels.
        /// </summary>
        public override ILevelBuilder Create()
        {
            return new TabularLevelBuilder();
        }
    }

    /// <summary>
    /// Adds a standalone secondary number after the primary level once the level reaches the
    /// configured start.
    /// </summary>
    internal class TabularLevelBuilder : LevelBuilder
    {
        public override IEnumerable<IContent> Build()
        {
            // The base builder lays out the primary number first; contentRegion, read below, is
            // the area that number fills.
            var results = base.Build();
            var secondaryLevelElement = element.Secondary;
            if (secondaryLevelElement.IsEnabled && secondaryLevelElement.IsStandalone
                && secondaryLevelElement.Start <= this.level)
            {
                // This local holds the primary content region, while this.bounds still names the
                // whole level box.
                var bounds = this.contentRegion;
                Rect newBounds;
                // The secondary box keeps the full size of the level box but starts where the
                // primary content ends: at its bottom in vertical text, at its right in horizontal
                // text.
                if (isDirectionVertical) 
                {
                    newBounds = new Rect(this.bounds.X, bounds.Bottom, this.bounds.Width, this.bounds.Height);
                }
                else
                {
                    newBounds = new Rect(bounds.Right, this.bounds.Top, this.bounds.Width, this.bounds.Height);
                }
                // The secondary number restarts at First from the Start level; for example, with
                // Start 5 and First 1, level 7 shows as 3.
                var level = this.level - secondaryLevelElement.Start + 
                    secondaryLevelElement.First;
                var secondaryBuilder = new SecondaryLevelBuilder();
                secondaryBuilder.SetContext(context)
                    .SetBounds(newBounds)
                    .SetDirectionVertical(isDirectionVertical)
                    .SetElement(element)
                    .SetLevel(level);

                // Near alignment puts the secondary number at the start of its box, which the
                // offsets below rely on.
                secondaryBuilder.SetAlignment(ContentAlignment.Near);
                var secondaryLevelContents = secondaryBuilder.Build();

                // A copy of the base results, so the alignment shifts below move the primary and
                // secondary contents alike.
                var list = new List<IContent>(results);
                list.AddRange(secondaryLevelContents);
                // A 10 mm gap separates the secondary number from the primary, less the secondary
                // builder's own indent.
                double distance = UnitConverter.MillimeterToPixel(10);
                double offset = distance - secondaryBuilder.Indent;
                foreach (var content in secondaryLevelContents)
                {
                    // 修正外文偏移
                    if (isDirectionVertical)
                    {
                        content.Offset(0, offset);
                    }
                    else
                    {
                        content.Offset(offset, 0);

                    }
                }
                var alignment = element.Alignment;
                // For centre alignment, both numbers shift back by half the added length; for far
                // alignment, they shift back by the whole of it, so the pair stays aligned as a
                // unit.
                if (alignment == ContentAlignment.Center)
                {
                    // The secondary builder's content region after Build gives the added length;
                    // for example, a width of 40 with a distance of 38 shifts a centred horizontal
                    // pair by -39.
                    var region = secondaryBuilder.ContentRegion;
                    if (isDirectionVertical)
                    {
                        var offsetY = -(region.Height + distance) / 2;
                        foreach (var content in list)
                        {
                            content.Offset(0, offsetY);
                        }
                    }
                    else
                    {
                        var offsetX = -(region.Width + distance) / 2;
                        foreach (var content in list)
                        {
                            content.Offset(offsetX, 0);
                        }
                    }
                }
                else if (alignment == ContentAlignment.Far)
                {
                    var region = secondaryBuilder.ContentRegion;
                    if (isDirectionVertical)
                    {
                        var offsetY = -(region.Height + distance);
                        foreach (var content in list)
                        {
                            content.Offset(0, offsetY);
                        }
                    }
                    else
                    {
                        var offsetX = -(region.Width + distance);
                        foreach (var content in list)
                        {
                            content.Offset(offsetX, 0);
                        }
                    }
                }
                return list;
            }
            // Reached when the secondary number is disabled, not standalone or not yet started.
            return results;
        }
    }
}
