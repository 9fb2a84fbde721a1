/*
 * Draws hang-style pedigree outline pages and overrides only initialization and the father-name
 * drawing of DefaultPedigreeBuilder. Initialize creates the father-naming strategy that
 * AddFatherName uses. AddFatherName also links the father name to outline pages through index
 * contents.
 */
using System;
using System.Windows;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    /// <summary>
    /// 牙牌派图。牙牌派图就是一排接一排地生成
    /// 鑫还派图
    /// </summary>
    class HangOutlineBuilder : DefaultPedigreeBuilder
    {
        /// <summary>
        /// 初始化字段
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            var element = Element.Father;
            fatherNamingStrategy = new HangFatherNamingStrategy().SetContext(Context).SetFatherElement(element);
        }

        /// <summary>
        /// 绘制父亲名
        /// </summary>
        /// <param name="node"></param>
        protected override void AddFatherName(Node node)
        {
            // Landscape pages get no father name.
            if (IsLandscape)
            {
                return;
            }

            var member = node.Member;
            var element = Element.Father;
            var size = element.Size;
            if (size <= 0.0)
            {
                return;
            }

            var cellBounds = node.CellBounds;
            var page = node.Page;
            var bounds = new Rect(cellBounds.X, page.Top, cellBounds.Width, size);

            LineElement line = element.Line;
            if (line.IsEnabled && line.Thickness > 0.0)
            {
                bounds.Height -= line.Thickness / 2.0;
            }

            bool isDirctionVertical = !this.IsLandscape;
            if (element.TextOrientation == TextOrientation.Vertical)
            {
                isDirctionVertical = true;
            }
            else if (element.TextOrientation == TextOrientation.Horizontal)
            {
                isDirctionVertical = false;
            }
            
            var parent = member.Parent;

            string text = fatherNamingStrategy.GetName(node);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            MultilineTextContent content;
            content = new MultilineTextContentBuilder().SetAlignment(element.Alignment).SetLineAlignment(element.LineAlignment).SetFont(element.Font).SetDirectionVertical(isDirctionVertical).SetRightToLeft(IsRightToLeft).SetText(text).SetBounds(bounds).Build();
            page.Add(content);
            node.Page.AddDebugBox(content.Bounds);
            // Index links need a parent; a member without one gets only its name.
            if (parent == null)
            {
                return;
            }
            AnchorableIndexContent indexContent = null;
            // Only the node with Index 0 links to the parent's outline page, using that page's
            // number.
            if (node.Index == 0)
            {
                Page outlinePage = Context.GetOutlinePage(parent.Id);
                if (outlinePage != null)
                {
                    indexContent = CreateFatherIndex(content, outlinePage.Number);
                    if (indexContent != null)
                    {
                        page.Add(indexContent);
                    }
                }
            }

            // For Index 0, an index content already registered for the parent in indexNextMapping
            // receives this page's number, so it points back here. The out value replaces any
            // index created above.
            if (node.Index != 0 || !indexNextMapping.TryGetValue(parent.Id, out indexContent))
            {
                return;
            }

            indexContent.SetNumber(page.Number);
        }
    }
}
