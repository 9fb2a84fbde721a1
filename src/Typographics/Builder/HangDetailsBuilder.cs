/*
 * Lays out the hang-style details pages. Build walks groups of generations, starting from
 * MemberGroup.CreateForHang and continuing from each group's tails, and places every group on
 * pages. Nodes are visited through a ParentFirstVisitor that calls ProcessNode. AddNode either
 * falls back to the base layout or draws the member's HangName, its index and, on the first row,
 * the father name through AddFatherName. The strategies created in Initialize are used by AddNode
 * and AddFatherName, so they are unset until it runs. CalculateTextRect shrinks a text rect for an
 * index and AttachIndex grows it back, so the two must stay mirror images.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    internal class HangDetailsBuilder : DefaultDetailsBuilder
    {
        /// <summary>
        /// Draws the father name in the rect from GetFatherRect and, when the element asks for it,
        /// one or two ancestor names stacked beside it. Nothing is drawn when the father element's
        /// Size is zero or negative, or when the naming strategy returns no name.
        /// </summary>
        protected override void AddFatherName(Node node)
        {
            var member = node.Member;
            var element = Element.Father;
            var cellBounds = node.CellBounds;
            var page = node.Page;
            var size = element.Size;
            if (size <= 0.0)
            {
                return;
            }

            LineElement line = element.Line;
            if (line.IsEnabled && line.Thickness > 0.0)
            {
                size -= line.Thickness / 2.0;
            }

            Rect rect = GetFatherRect(node);
            // Text runs vertically in portrait by default; an explicit Vertical or Horizontal
            // orientation on the element overrides that default.
            var isDirctionVertical = !this.IsLandscape;
            if (element.TextOrientation == TextOrientation.Vertical)
            {
                isDirctionVertical = true;
            }
            else if (element.TextOrientation == TextOrientation.Horizontal)
            {
                isDirctionVertical = false;
            }

            var father = member.Parent;
            var grandFather = father?.Parent;
            IContent content;
            string name = fatherNamingStrategy.GetName(node);
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Right-to-left applies to the father name only in portrait.
            var isRightToLeft = !IsLandscape && IsRightToLeft;
            content = new MultilineTextContentBuilder().SetAlignment(element.Alignment).SetLineAlignment(element.LineAlignment).SetFont(element.Font).SetDirectionVertical(isDirctionVertical).SetRightToLeft(isRightToLeft).SetText(name).SetBounds(rect).Build();
            page.Add(content);
            // Each extra ancestor label moves one element.Size step, upward in portrait and
            // leftward in landscape. With rect.Y at 100 and Size 30 in portrait, the grandfather
            // text sits at Y 70 and the great-grandfather text at Y 40.
            if (element.HasGrandpa && grandFather != null)
            {
                name = "祖  \n" + grandFather.PuMing;
                if (!IsLandscape)
                {
                    rect = Rect.Offset(rect, 0.0, -element.Size);
                }
                else
                {
                    rect = Rect.Offset(rect, -element.Size, 0.0);
                }

                content = new MultilineTextContentBuilder().SetAlignment(element.Alignment).SetLineAlignment(element.LineAlignment).SetFont(element.Font).SetDirectionVertical(isDirctionVertical).SetRightToLeft(IsRightToLeft).SetText(name).SetBounds(rect).Build();
                page.Add(content);
                // Steps one more generation up; the third label is drawn only if that member
                // exists.
                grandFather = grandFather.Parent;
                if (grandFather != null)
                {
                    name = "曾祖\n" + grandFather.PuMing;
                    if (!IsLandscape)
                    {
                        rect = Rect.Offset(rect, 0.0, -element.Size);
                    }
                    else
                    {
                        rect = Rect.Offset(rect, -element.Size, 0.0);
                    }

                    content = new MultilineTextContentBuilder().SetAlignment(element.Alignment).SetLineAlignment(element.LineAlignment).SetFont(element.Font).SetDirectionVertical(isDirctionVertical).SetRightToLeft(IsRightToLeft).SetText(name).SetBounds(rect).Build();
                    page.Add(content);
                }
            }
        }

        /// <summary>
        /// Creates the annotation strategy, which AddNode runs after each alternative name, and the
        /// father-naming strategy. Text is vertical in portrait, so the strategy receives
        /// !IsLandscape.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            annotationStrategy = new HangTabularBodyStrategy(Element, CellSize, this, !IsLandscape, IsRightToLeft).SetContext(Context).SetSpouseFactory(BuildSpouseContent);
            FatherElement fatherElement = Element.Father;
            fatherNamingStrategy = new HangFatherNamingStrategy().SetContext(Context).SetFatherElement(fatherElement);
        }

        /// <summary>
        /// Lays out the groups one after another and returns every page read-only. Level.Count is
        /// forced to 1. The first group shares the page that carries the title. A later group goes
        /// on a new page unless Level.IsFollowedByNext is set and the current page is not ended.
        /// </summary>
        public override IList<Page> Build()
        {
            var name = Element.Name;
            Element.Level.Count = 1;
            try
            {
                var ancestors = Context.Options.Ancestors;
                var startGeneration = Context.Options.StartLevel;
                var endGeneration = Context.Options.EndLevel;
                MemberGroup calculatedGroup = MemberGroup.CreateForHang(ancestors, startGeneration, filter);
                LastNode = null;
                MemberGroup memberGroup = calculatedGroup;
                TitleElement titleElement = Element.Title;
                ParentFirstVisitor nodeVisitor = new ParentFirstVisitor(ProcessNode);

                StartingPage = AppendPage(true);
                AddTitle(StartingPage);

                // The loop stops on a null or empty group, or once End reaches a positive
                // EndLevel. With EndLevel 5 and a group covering generations 3 to 5, it ends after
                // that group. With EndLevel 0 it runs until no tails remain.
                while (memberGroup != null && memberGroup.Count > 0)
                {
                    Context.SetStatus($"生成目({memberGroup.Start} 至 {memberGroup.End} 世)");

                    Current = memberGroup;
                    // LastNode is reset for each group, and again for each branch below, so layout
                    // never continues from a node of an earlier group or branch.
                    LastNode = null;

                    ReadOnlyCollection<Node> nodes = memberGroup.Nodes;
                    if (!calculatedGroup.Equals(memberGroup))
                    {
                        if (!Element.Level.IsFollowedByNext || IsEnded(StartingPage))
                        {
                            StartingPage = AppendPage(true);
                        }
                    }
                    // With branches enabled, each branch sets its title on the group and gets its
                    // own BeginBranch before its nodes. Without branches, the levels are added
                    // once for the whole group.
                    if (titleElement.IsBranchEnabled)
                    {
                        var pedigrees = Helper.ToBranches(nodes);
                        foreach (Branch pedigree in pedigrees)
                        {
                            var nodeList = pedigree.Nodes;
                            memberGroup.BranchTitle = pedigree.Title;
                            BeginBranch(StartingPage, memberGroup);
                            LastNode = null;
                            foreach (Node node in nodeList)
                            {
                                node.Accept(nodeVisitor);
                            }
                        }
                    }
                    else
                    {
                        AddLevels(StartingPage, memberGroup);
                        foreach (Node node in nodes)
                        {
                            node.Accept(nodeVisitor);
                        }
                    }
                    if (endGeneration > 0 && memberGroup.End >= endGeneration)
                    {
                        break;
                    }

                    memberGroup = MemberGroup.FromTailsForHang(memberGroup.Tails, memberGroup.End + 1, filter);
                }

                // The listener is notified only after every group is laid out.
                eventListener.Finished(Pages, LastPage);
                return Pages.AsReadOnly();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void ProcessNode(Node node)
        {
            // A node flagged HideFromDetails produces no output of its own here.
            if (node.HideFromDetails)
            {
                return;
            }

            base.ProcessNode(node);
        }

        /// <summary>
        /// 添加名字
        /// </summary>
        /// <param name="node"></param>
        protected override void AddNode(Node node)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            // Only the alternative hang layout is handled here; otherwise the base class draws the
            // name.
            NameElement nameElement = Element.Name;
            if (!nameElement.Hang.IsAlternative)
            {
                base.AddNode(node);
                return;
            }

            Member member = node.Member;
            Rect cellBounds = node.CellBounds;
            // Past the early return IsAlternative is true, so this always picks HangName.
            string text = (!nameElement.Hang.IsAlternative) ? member.PuMing : member.HangName;
            // An empty name and a hidden name both become two spaces, so a text block is still
            // built and the node still gets bounds.
            if (string.IsNullOrEmpty(text))
            {
                text = "  ";
            }

            var options = node.Member.Options;
            // Bit 4 of the member options blanks the name. When Options is null,
            // hideInOutlineBit is null, and the name is kept.
            var hideInOutlineBit = options == null ? null : (int?)(options.Value & (int)MemberOption.HideInOutline);
            if (hideInOutlineBit.GetValueOrDefault() != 0)
            {
                text = "  ";
            }

            // CalculateNameRect fills node.Bounds, which becomes the starting text rect.
            this.CalculateNameRect(node);
            Rect rect = node.Bounds;
            // Only nodes in the first row draw the father name.
            if (node.RowIndex == 0)
            {
                this.AddFatherName(node);
            }

            // The index strip is cut from the text rect first and added back to the final bounds
            // by AttachIndex. As a result node.Bounds covers the name and the index, while
            // TextBounds covers the name alone.
            AnchorableIndexContent indexContent = this.CreateIndex(node);
            if (indexContent != null)
            {
                this.CalculateTextRect(ref rect, indexContent);
            }

            MultilineTextContent item = new MultilineTextContentBuilder().SetText(text).SetBounds(rect).SetFont(nameElement.Font).SetAlignment(nameElement.Alignment).SetLineAlignment(nameElement.LineAlignment).SetDirectionVertical(!IsLandscape).SetRightToLeft(IsRightToLeft).Build();
            Rect textBounds = item.Bounds;

            node.Page.AddDebugBox(textBounds);

            node.TextBounds = textBounds;
            node.Bounds = textBounds;
            node.Page.Add(item);
            Rect bounds = textBounds;
            if (indexContent != null)
            {
                this.AttachIndex(ref bounds, indexContent);
                node.Page.Add(indexContent);
            }

            node.Bounds = bounds;
            // Notification and annotation run only after node.Bounds holds its final value.
            Context.NotifyDetailsNodeAdded(node);

            if (annotationStrategy != null)
            {
                annotationStrategy.Execute(node);
            }
        }

        /// <summary>
        /// Removes the index's strip from the side named by its anchor. Rect is a struct, so it is
        /// passed by ref. For example, rect (0, 0, 40, 200) with a Top index 20 high becomes (0,
        /// 20, 40, 180), and Bottom gives (0, 0, 40, 180). Any other anchor leaves the rect
        /// unchanged. An index larger than the rect makes the Rect setter throw on a negative size.
        /// </summary>
        protected virtual void CalculateTextRect(ref Rect rect, AnchorableIndexContent indexContent)
        {
            ContentAnchor anchor = indexContent.Anchor;
            Size size = indexContent.Size;
            switch (anchor)
            {
                case ContentAnchor.Top:
                    rect.Y += size.Height;
                    rect.Height -= size.Height;
                    return;
                case ContentAnchor.Bottom:
                    rect.Height -= size.Height;
                    return;
                case ContentAnchor.Left:
                    rect.X += size.Width;
                    rect.Width -= size.Width;
                    return;
                case ContentAnchor.Right:
                    rect.Width -= size.Width;
                    return;
            }
        }

        /// <summary>
        /// Anchors the index to the text rect, then grows the rect by the index size on that side,
        /// undoing CalculateTextRect. For example, text (0, 20, 40, 180) with a Top index 20 high
        /// becomes (0, 0, 40, 200).
        /// </summary>
        protected virtual void AttachIndex(ref Rect rect, AnchorableIndexContent indexContent)
        {
            indexContent.SetRelativeRect(rect);
            ContentAnchor anchor = indexContent.Anchor;
            Size size = indexContent.Size;
            switch (anchor)
            {
                case ContentAnchor.Top:
                    rect.Y -= size.Height;
                    rect.Height += size.Height;
                    return;
                case ContentAnchor.Bottom:
                    rect.Height += size.Height;
                    return;
                case ContentAnchor.Left:
                    rect.X -= size.Width;
                    rect.Width += size.Width;
                    return;
                case ContentAnchor.Right:
                    rect.Width += size.Width;
                    return;
            }
        }
    }
}
