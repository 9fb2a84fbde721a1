/*
 * Lays out one node's body text for the hanging table style. It derives the usable text length of
 * the node's cell, has a HangBodyBuilder split the member into text rows, and passes the rows on
 * for placement. When spouses are brought to the name cell, the rows are first split into the
 * member's own rows and one group per spouse. The member rows are placed first, and the spouse
 * groups are appended after them, continuing from the page those member rows ended on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class HangTabularBodyStrategy : TabularBodyStrategy
    {
        public HangTabularBodyStrategy(
            DetailsElement element,
            System.Windows.Size cellSize,
            IPageRequestHandler pageRequestHandler,
            bool isDirectionVertical = false,
            bool isRightToLeft = false)
            : base(element, cellSize, pageRequestHandler, isDirectionVertical, isRightToLeft)
        {
        }

        public override void Execute(Typographics.Utils.Node node)
        {
            // A null node throws before any state is changed.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var member = node.Member;
            double width;
            // Portrait cells run text vertically, so the length is taken along the cell height, in
            // units of one line (font size times the family line spacing). Landscape takes it
            // along the cell width, in units of the font size.
            if (!isLandscape)
            {
                double w = font.FontSize * font.GetTypeface().FontFamily.LineSpacing;
                indentBefore = bodyElement.IndentBefore * w;
                indentAfter = bodyElement.IndentAfter * w;
                // Example: font size 10 and line spacing 1.2 give a unit of 12. Indents of 1 and
                // 0.5 become 12 and 6, so a cell 300 high with a name size of 60 leaves 300 - 60 -
                // 12 - 6 = 222.
                width = node.CellBounds.Height - element.Name.Size - indentBefore - indentAfter; // 留出点边距
            }
            else
            {
                double w = font.FontSize;
                indentBefore = bodyElement.IndentBefore * w;
                indentAfter = bodyElement.IndentAfter * w;
                // Landscape example: font size 12, indents 1 and 1, cell width 200 and name size
                // 40 leave 200 - 40 - 12 - 12 = 136.
                width = node.CellBounds.Width - element.Name.Size - indentBefore - indentAfter; // 留出点边距
            }

            // The builder writes vertically exactly when the page is not landscape, matching the
            // axis the width was taken from.
            var builder = new HangBodyBuilder(context, bodyElement, width, !isLandscape);
            try
            {
                var rows = builder
                    .SetMember(member)
                    .Build();
                // An empty row list places nothing.
                if (rows.Count > 0)
                {
                    if (element.Body.Spouse.BringToNameCell)
                    {
                        var memberRows = new List<TextRow>();
                        var spouseGroups = new List<SpouseRowGroup>();
                        SpouseRowGroup g = null;
                        // Rows before the first spouse-tagged row belong to the member. Each
                        // tagged row opens a new group, and untagged rows after it join the most
                        // recent group. For rows M1 M2 S1 a S2 b, memberRows is M1 M2 and the
                        // groups are S1 a and S2 b.
                        foreach (var row in rows)
                        {
                            if (row.Spouse != null)
                            {
                                g = new SpouseRowGroup(row.Spouse);
                                g.Rows.Add(row);
                                spouseGroups.Add(g);
                            }
                            else
                            {
                                if (g != null)
                                {
                                    g.Rows.Add(row);
                                }
                                else
                                {
                                    memberRows.Add(row);
                                }
                            }
                        }

                        // The page returned for the member rows is passed by reference, so the
                        // spouse rows continue where those rows ended and can replace it with a
                        // later page.
                        var page = ProcessRows(node, memberRows);
                        if (spouseGroups.Count > 0)
                        {
                            AppendSpouseRows(node, ref page, spouseGroups);
                        }
                    }
                    else
                    {
                        // Without the spouse split, all rows are placed together in their original
                        // order.
                        ProcessRows(node, rows);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
