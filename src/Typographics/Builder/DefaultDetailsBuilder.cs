/*
 * Lays out the detail pages of members. Build walks member groups one generation range at a time
 * and sends each node through a parent-first visitor to ProcessNode. ProcessNode chooses the page
 * and cell index, CalculateCellBounds advances the page's Position and LastCellIndex, and AddNode
 * draws the name with its father name, index and annotations. StartingPage, Current and LastNode
 * are shared cursor state: LastNode decides whether a child reuses its parent's column, and
 * AppendPage replaces StartingPage whenever a page fills. Layout is either vertical columns
 * (portrait, optionally right-to-left) or horizontal rows (landscape), and branch titles and blank
 * rows also use up cells and record TaggedRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;
using Size = System.Windows.Size;
using System.Windows.Media;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder {
	/// <summary>
	/// Keeps one moving cursor (StartingPage plus LastNode) across all groups, with virtual hooks
	/// for page requests, branch headers and node drawing.
	/// </summary>
	class DefaultDetailsBuilder : AbstractDetailsBuilder {
		/// <summary>
		/// Group being laid out; Build sets it before visiting its nodes, and AddBranchTitle and
		/// OnPageRequested read it.
		/// </summary>
		protected MemberGroup Current;
		/// <summary>
		/// Most recently placed node; cleared at each group and branch start so the first node of a
		/// run opens a new column instead of attaching to a node from the previous run.
		/// </summary>
		protected Node LastNode;
		/// <summary>
		/// Page currently receiving content; AppendPage overwrites it with every page it returns,
		/// so it always holds the latest page.
		/// </summary>
		protected Page StartingPage;

		/// <summary>
		/// Passed to MemberGroup.From and FromTails to choose members; it is created in Initialize,
		/// so Build depends on Initialize having run.
		/// </summary>
		protected IMemberFilter filter;

		/// <summary>
		/// Runs after AppendPage sets a page; repeats the level header on continuation pages (those
		/// with a Previous) when levels are always visible, unless the caller disabled it or the
		/// page's LastGroup already equals Current.
		/// </summary>
		protected virtual void OnPageRequested(Page page, bool disableAppendLevels = false) {
			var level = Element.Level;

			if (!disableAppendLevels && page.Previous != null && level.IsAlwaysVisible && !this.Current.Equals(page.LastGroup))
				// 血脉
				this.AddLevels(page, Current);
		}

		/// <summary>
		/// Hooks BuildSpouseContent into a tabular body strategy so that strategy draws spouse
		/// entries through this builder's layout.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();
			this.filter = new DetailsHidenMemberFilter();

			if (this.AnnotationStrategy is TabularBodyStrategy tColStrategy)
				tColStrategy.SetSpouseFactory(this.BuildSpouseContent);
		}

        /// <summary>
        /// This layout has no secondary level rows.
        /// </summary>
        protected override TaggedRow AddSecondaryLevels(Page page, MemberGroup group) {
            return null;
        }

        /// <summary>
        /// Loops over consecutive generation ranges: the first group comes from the configured
        /// ancestors and start level, and each later group comes from the previous group's Tails
        /// starting at End + 1, each spanning level.Count generations. It stops on a null or empty
        /// group, or after laying out a group whose End reaches a positive EndLevel; e.g. with
        /// EndLevel 8, a group ending at 5 continues and the next group ending at 8 or later is the
        /// last.
        /// </summary>
        public override IList<Page> Build() {
            var name = this.Element.Name;
            var level = this.Element.Level;
            try
            {
                var ancestors = this.Context.Options.Ancestors;
                var start = this.Context.Options.StartLevel;
                var end = this.Context.Options.EndLevel;
                var group = MemberGroup.From(ancestors, start, level.Count, this.filter);
                // Cleared so the first visited node starts a new column.
                this.LastNode = null;
                var nextGroup = group;
                var title = this.Element.Title;
                var visitor = new ParentFirstVisitor(this.ProcessNode);
                // The first page carries the title; level headers are suppressed here because they
                // are added explicitly below.
                this.StartingPage = AppendPage(true);
                AddTitle(this.StartingPage);
                while (nextGroup != null && nextGroup.Count > 0) {
                    this.Context.SetStatus($"生成目({nextGroup.Start} 至 {nextGroup.End} 世)");

                    var previousGroup = this.Current;
                    this.Current = nextGroup;

                    this.LastNode = null;
                    var nodes = nextGroup.Nodes;
                    // Each group after the first starts a new page unless levels are set to follow
                    // on and the current page still has room.
                    if (!group.Equals(nextGroup)) {
                        if (!this.Element.Level.IsFollowedByNext || IsEnded(this.StartingPage))
                            this.StartingPage = this.AppendPage(true);
                    }

                    // With branches enabled, each branch gets its own title row and level header
                    // through BeginBranch, and LastNode is cleared so its first node does not
                    // attach to the previous branch's last node.
                    if (title.IsBranchEnabled == true) {
                        var branches = nodes.ToBranches();
                        foreach (var branch in branches) {
                            var nodes1 = branch.Nodes;
                            nextGroup.BranchTitle = branch.Title;
                            BeginBranch(this.StartingPage, nextGroup);
                            this.LastNode = null;
                            foreach (var node in nodes1)
                                node.Accept(visitor);
                        }
                    } else {
                        // Without branches the level header goes straight onto the current page,
                        // then nodes are visited parent before child.
                        this.AddLevels(this.StartingPage, nextGroup);
                        foreach (var node in nodes)
                            node.Accept(visitor);
                    }

                    if (end > 0 && nextGroup.End >= end)
                        break;

                    nextGroup = MemberGroup.FromTails(nextGroup.Tails, nextGroup.End + 1, level.Count, this.filter);
                }

                // The listener receives the full page list and the last page once every group is
                // laid out.
                this.eventListener.Finished(Pages, this.StartingPage);
                return this.Pages.AsReadOnly();
            }
            catch (Exception e) {
                throw e;
            }
        }

		/// <summary>
		/// Starts a branch: records where the group begins, draws the branch title, then adds the
		/// level header. The page is checked both before and after the title because the title
		/// takes up a row and may fill the page.
		/// </summary>
		protected virtual void BeginBranch(Page page, MemberGroup group) {
			// 确保页中有最小可用列数
			if (IsEnded(page))
				page = this.AppendPage(true);

			// Read from StartingPage, which the AppendPage call above has already replaced if the
			// page had ended.
			group.StartingPage = this.StartingPage;
			group.StartingCellIndex = this.StartingPage.LastCellIndex + 1;

			// 支名
			AddBranchTitle(page);
			// 确保下次绘制图纸时段标题能在下一行生成新图纸
			// 由于支表在生成时预定的行有可能不在适当的图纸中（已到达图纸尾部），因此添加支表后应同时确保能容纳
			if (IsEnded(page))
				page = this.AppendPage(true);
			// The header goes on StartingPage, which any AppendPage above has already moved to the
			// new page.
			this.AddLevels(StartingPage, group);
		}

		/// <summary>
		/// Draws Current.BranchTitle plus a suffix character in the next row, reserves one cell and
		/// tags the row as a Title; does nothing when the branch title is null or empty.
		/// </summary>
		protected virtual void AddBranchTitle(Page page) {
			var title = this.Element.Title;

			var branchTitle = this.Current.BranchTitle;
			if (string.IsNullOrEmpty(branchTitle))
				return;

			branchTitle += "表";

			var fatherSize = this.Element.Father.Size;
            var levelSize = Element.Level.Size;

			var rect0 = GetNextRowRect(page);

            var cellWidth = this.CellSize.Width;
            var cellHeight = this.CellSize.Height;
			// 行预定
			var cellIndex = page.LastCellIndex + 1;

			// 文字框
			var rect = rect0;

			// Vertical layout: the title can skip the father and level bands at the top and be
			// indented by Indent × FontSize × family LineSpacing; e.g. Indent 2, FontSize 12 and
			// LineSpacing 1.2 take 28.8 off the top. Position moves one column left or right
			// depending on direction.
			if (!this.IsLandscape) {
				if (title.IsBodyAreaOnly == true) {
					// 从正身开始
					rect.Y += fatherSize + levelSize;
					rect.Height -= fatherSize + levelSize;
				}

				// 缩进
				if (title.Alignment == ContentAlignment.Near && title.Indent > 0) {
    				var indentLength = title.Indent * title.Font.FontSize * title.Font.GetTypeface().FontFamily.LineSpacing;
					rect.Y += indentLength;
					rect.Height -= indentLength;
				}


				// 当前位置
				if (IsRightToLeft)
					page.Position -= cellWidth;
				else
					page.Position += cellWidth;
                    
			} else {
				// 横置匣图内容区域仅在正身
				if (title.IsBodyAreaOnly == true) {
					// Landscape keeps the title clear of the father and level bands at the left.
					rect.X += fatherSize + levelSize;
					rect.Width -= fatherSize + levelSize;
				}
				// 当前位置
				page.Position += cellHeight;

				// 缩进
				if (title.Alignment == ContentAlignment.Near && title.Indent > 0) {
					// The landscape indent ignores the family's line spacing: Indent 2 at FontSize
					// 12 is 24.
					var xOffset = title.Indent * title.Font.FontSize;
					rect.X += xOffset;
					rect.Width -= xOffset;
				}
			}

			// 文本
			var content = new MultilineTextContentBuilder()
				.SetText(branchTitle)
				.SetBounds(rect)
				.SetFont(title.Font)
				.SetLineSpacing(title.LineSpacing)
				.SetLineAlignment(title.LineAlignment)
				.SetAlignment(title.Alignment)
				.SetDirectionVertical(!this.IsLandscape)
				.SetRightToLeft(this.IsRightToLeft)
				.Build();

			page.Add(content);

			// 支尾部占据一行
			page.LastCellIndex = cellIndex;

			// The group's start markers are filled only when nothing has set them yet.
			if (this.Current.StartingPage == null) {
				// 段首
				this.Current.StartingPage = page;
				this.Current.StartingCellIndex = page.LastCellIndex;
				this.Current.StartingPos = page.Position;
			}

			// 设置内容开始位置（用于显示部分）
			page.ContentStart = page.Position;

			// The tagged row uses the full row rectangle from GetNextRowRect, not the indented
			// text box.
			page.TaggedRows.Add(new TaggedRow(cellIndex, rect0, RowType.Title));
		}

        /// <summary>
        /// The getter exposes the cursor page; the internal setter moves the cursor, clears
        /// LastNode and empties Pages, so layout continues from that page with an empty page list.
        /// </summary>
        public override Page LastPage {
            get {
                return this.StartingPage;
            }
            internal set {
                this.StartingPage = value;
                this.LastNode = null;
                Pages.Clear();
            }
        }

		/// <summary>
		/// When the cursor page belongs to a DualPage and is not its Last half, moves to that Last
		/// half instead of creating a page, and resends the cell size and a PageAppended event.
		/// Otherwise it creates a page. In both cases StartingPage becomes the returned page and
		/// OnPageRequested runs.
		/// </summary>
		protected override Page AppendPage(bool disableAppendLevels = false) {

            var level = Element.Level;
			Page page;
			if (StartingPage != null && StartingPage.Parent is DualPage) {
				var dualPage = StartingPage.Parent as DualPage;
				if (!StartingPage.Equals(dualPage.Last)) {
					StartingPage = dualPage.Last;
					// 保持同步
					this.eventListener.SetCellSize(CellSize);
					this.eventListener.PageAppended(StartingPage);
					OnPageRequested(StartingPage, disableAppendLevels);
					return StartingPage;
				}
			}

			page = CreatePage();
			StartingPage = page;
			this.eventListener.PageAppended(page);
			OnPageRequested(StartingPage, disableAppendLevels);
			return page;
		}

		/// <summary>
		/// Places the node's cell. When the node's parent was the last node placed, it shares the
		/// parent's column and moves along it by RowIndex cells. Any other node opens a new column
		/// at page.Position, which moves Position on by one cell and updates LastCellIndex.
		/// </summary>
		protected virtual void CalculateCellBounds(Node node) {
            double top;
            double left;

            Page page = node.Page;
            double columnWidth = this.CellSize.Width;
            double lineLength = this.CellSize.Height;
            var father = Element.Father;
            var size = father.Size;
            if(father.HasGrandpa) {
                // Leaves room for three stacked name bands (father, grandfather,
                // great-grandfather), matching GetFatherRect and AddFatherName; Size 20 becomes
                // 60.
                size += size * 2;
            }

            if (LastNode != null && LastNode.Equals(node.Parent)) {
                if(!IsLandscape) {
                    left = LastNode.CellBounds.Left;
                    top = page.Top + size + (node.RowIndex * this.CellSize.Height);
                } else {
                    top = LastNode.CellBounds.Top;
                    left = page.Left + size + (node.RowIndex * this.CellSize.Width);
                }
            } else {
                var cellIndex = node.CellIndex;
                var pos = page.Position;
                double offset = 0;
                if(!IsLandscape) {
                    // Right-to-left: the new column lies one width before Position and Position
                    // moves left; e.g. Position 500 and width 40 give left 460 and a new Position
                    // of 460.
                    if (IsRightToLeft) {
                        offset = -columnWidth;
                        left = pos + offset;
                    } else {
                        offset = columnWidth;
                        left = pos;
                    }
                    top = page.Top + size + (node.RowIndex * this.CellSize.Height);
                } else {
                    offset = this.CellSize.Height;
                    top = pos;
                    left = page.Left + size + (node.RowIndex * this.CellSize.Width);
                }

                page.LastCellIndex = cellIndex;
                page.Position += offset;
            }

            Rect rect = new Rect(left, top, columnWidth, lineLength);
            node.CellBounds = rect;
        }

        /// <summary>
        /// Visitor callback that picks the page and cell index for each node. A child of the last
        /// node reuses its parent's page, cell index and last page. Any other node takes the next
        /// cell after LastNode's last page, or after StartingPage for the first node. If that page
        /// has ended, a new page is appended. Nodes hidden from details or whose name equals the
        /// literal shown are skipped.
        /// </summary>
        protected virtual void ProcessNode(Node node) {
            if (node.HideFromDetails || node.Member.PuMing == "缺") return;
            var page = StartingPage;
            Page lastPage = null;
            if (LastNode != null) {
                if (LastNode.Equals(node.Parent)) {
                    page = LastNode.Page;
                    node.CellIndex = LastNode.CellIndex;
                    lastPage = LastNode.LastPage;
                } else {
                    page = LastNode.LastPage;
                    if (!IsEnded(page)) {
                        node.CellIndex = page.LastCellIndex + 1;
                        lastPage = LastNode.LastPage;
                    } else page = null;
                }
            } else if (page != null) {
                if (!IsEnded(page)) {
                    node.CellIndex = page.LastCellIndex + 1;
                } else page = null;
            }
            // 检测是否到末尾
            if (page == null) {
                // 到达图纸末尾，添加新图纸
                page = AppendPage();
                // On a fresh page the node's first and last pages are the same page.
                lastPage = page;
                node.CellIndex = page.LastCellIndex + 1;
            }

            if (lastPage == null)
                lastPage = page;
            node.Page = page;
            node.LastPage = lastPage;
            CalculateCellBounds(node);
            // 添加成员
            if (!node.HideFromDetails)
                AddNode(node);

            this.eventListener.NodeAdded(node, LastNode);

            // Optional blank row after each node, placed on the node's LastPage or on a new page
            // if that one is full; LastPage is updated so the next sibling continues after the
            // blank.
            if (Element.Cell.AppendEmptyRow) {
                var row = node.LastPage;
                if (IsEnded(row)) {
                    row = AppendPage();
                    node.LastPage = row;
                }
                this.AppendEmptyRow(row);
            }

            // Set last so the next node can tell whether it is this node's child.
            LastNode = node;
        }

        /// <summary>
        /// After ForwordStep, tags the cell beside the new Position as an EndingOfMember row
        /// spanning the page height (portrait) or width (landscape).
        /// </summary>
        protected virtual void AppendEmptyRow(Page page) {
            // 尾部留白
            ForwordStep(page);
            Rect rect;
            if (!this.IsLandscape) {
                if (this.IsRightToLeft)
                    rect = new Rect(page.Position, page.Top, this.CellSize.Width, page.Height);
                else
                    rect = new Rect(page.Position - this.CellSize.Width, page.Top, this.CellSize.Width, page.Height);
            } else {
                rect = new Rect(page.Left, page.Position - this.CellSize.Height, page.Width, this.CellSize.Height);
            }
            page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, rect, RowType.EndingOfMember));
        }

        /// <summary>
        /// The name area is the first Name.Size of the cell: its top in portrait, its left edge in
        /// landscape.
        /// </summary>
        protected virtual void CalculateNameRect(Node node) {
            var rect = node.CellBounds;
            var size = Element.Name.Size;

            Rect nameRect;
            if (!this.IsLandscape) {
                nameRect = new Rect(rect.X, rect.Y, rect.Width, size);
            } else {
                nameRect = new Rect(rect.X, rect.Y, size, rect.Height);
            }
            node.Bounds = nameRect;
        }

        /// <summary>
        /// Draws the member's name in its cell, then the father name for row 0, the outline index,
        /// the text and the annotations. Bounds starts as the name's text box and grows in
        /// AddIndex; TextBounds is read again after AddIndex because a top-anchored index pushes
        /// the text down.
        /// </summary>
        protected virtual void AddNode(Node node) {
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			var member = node.Member;
			var rect = node.CellBounds;

			var hideFromDetails = node.HideFromDetails;

			var text = StringUtility.Unescape(member.PuMing);
			if (node.AppendGong)
				text += "公";
			// Hidden or empty names become two spaces, so there is still text to measure and
			// place.
			if (hideFromDetails || string.IsNullOrEmpty(text)) {
				text = "  ";
			}

			var name = this.Element.Name;

            // 预期单元格位置
            CalculateNameRect(node);
            var nameRect = node.Bounds;

            node.Page.AddDebugBox(nameRect);

			// 是否横式
			var vertical = !this.IsLandscape;

            var location = node.Bounds;

			var fontFamily = name.Font.GetTypeface().FontFamily;

			// 调整位置
			if (name.LineAlignment != ContentAlignment.Center) {
				var d = name.Line.IsEnabled ? name.Line.Thickness : 0;
				double y = name.Font.FontSize * (name.LineSpacing - 1) + d;

				y /= 2;
				if (!this.IsLandscape) {
					location.Inflate(-y, 0);
				} else {
					location.Inflate(0, -y);
				}
			}

			// 如果是靠前对齐，应考虑将文本下移，否则可能造成切字
			if (name.Alignment == ContentAlignment.Near) {
				// Near alignment shifts the name along the reading direction by Indent lines of
				// FontSize × family LineSpacing.
				var offset = name.Font.FontSize * fontFamily.LineSpacing * name.Indent;
				if (!this.IsLandscape) {
					location.Offset(0, offset);
				} else {
					location.Offset(offset, 0);
				}
			}

            var textRect = TextRenderer.GetBounds(text, location, name.Font, vertical, name.Alignment, name.LineAlignment, this.IsRightToLeft);

			// 名字区
            node.TextBounds = textRect;
			node.Bounds = textRect;


			// Only the first row of a column carries the father name; children stacked below it
			// share it.
			if (node.RowIndex == 0)
				AddFatherName(node);

			// 索引
			if (!node.HideFromOutline)
				AddIndex(node);

			// 重取矩形
			textRect = node.TextBounds;

			var content = new TextContent()
				.SetText(text)
				.SetFont(name.Font)
				.SetLocation(textRect.Location)
				.SetVertical(vertical);

            node.Page.Add(content);

			Context.NotifyDetailsNodeAdded(node);

			// Annotations run last so they can use the final node bounds.
			if (!hideFromDetails && this.AnnotationStrategy != null)
				this.AnnotationStrategy.Execute(node);
		}

		/// <summary>
		/// 确保页中至少还剩一列可以放东西
		/// </summary>
		/// <param name="page"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		protected virtual bool EnsurePageAvailable(ref Page page, double columns = 1) {
			// Returns true when the page still has room for the given number of cells before the
			// last row. Otherwise, or when page is null, a new page is placed into the ref
			// argument and false is returned. With Rows 20 and one column, LastCellIndex 17 fits
			// (18 < 19) and 18 does not (19 >= 19).
			if (page == null) {
				page = AppendPage();
				return false;
			}

            if (page.LastCellIndex + columns >= Element.Rows - 1) {
				page = AppendPage();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds an index content sized to its measured text without placing it on a page; returns
		/// null when the index is disabled or the member has no outline page.
		/// </summary>
		protected virtual AnchorableIndexContent CreateIndex(Node node) {
			var index = this.Element.Name.Index;
			if (!index.IsEnabled)
				return null;

			// 查找索引
			var outlinePage = Context.GetOutlinePage(node.Member.Id);
			if (outlinePage == null)
				return null;

			// 估算索引目录矩形

			var number = outlinePage.Number.ToString();

			var member = node.Member;
			var textRect = node.TextBounds;
			// An optional glyph is put in front of the page number before measuring.
			if (index.Glyph.HasValue) {
				number = index.Glyph.ToString() + number;
			}

			var size = TextRenderer.Measure(number, index, false);
			var content = new AnchorableIndexContent()
				.SetNumber(outlinePage.Number)
				.SetElement(index);
			content.Size = size;
			return content;
		}

		/// <summary>
		/// Places the outline page number beside the name and adds it to the page. In portrait with
		/// a top anchor the number takes the top of the text box and the text moves down by the
		/// number's height; otherwise Bounds grows to include the index rectangle.
		/// </summary>
		protected virtual AnchorableIndexContent AddIndex(Node node) {
			var index = this.Element.Name.Index;
			if (!index.IsEnabled)
				return null;

			// 查找索引
			var outlinePage = Context.GetOutlinePage(node.Member.Id);
			if (outlinePage == null)
				return null;

			var number = outlinePage.Number.ToString();

			var indexElement = index;
			var member = node.Member;
			var textRect = node.TextBounds;
			if (index.Glyph.HasValue) {
				number = index.Glyph.ToString() + number;
			}
            var indexRect = TextRenderer.GetBounds(number, textRect, indexElement, index.Anchor, false);

            if (index.Anchor == ContentAnchor.Top && !this.IsLandscape) {
				indexRect.Y = textRect.Y;
				textRect.Y += indexRect.Height;
				node.TextBounds = textRect;
				node.Bounds = Rect.Union(node.Bounds, textRect);
			} else {
				node.Bounds = Rect.Union(node.Bounds, indexRect);
			}

            // 直接绘制到图上
            var content = new AnchorableIndexContent()
				.SetNumber(outlinePage.Number)
				.SetElement(index)
				.SetRelativeRect(textRect);

			node.Page.Add(content);

			return content;
		}

		/// <summary>
		/// Sizes a next-index content from Context's sample text without placing it; no number is
		/// set.
		/// </summary>
		public virtual AnchorableIndexContent CreateNextIndex(Node node) {
			var nextIndex = this.Element.Name.NextIndex;
			if (!nextIndex.IsEnabled)
				return null;

			var member = node.Member;

			var text = Context.GetIndexSampleText(nextIndex);
			var size = TextRenderer.Measure(text, nextIndex, false);
			var content = new AnchorableIndexContent()
				.SetElement(nextIndex);
			content.Size = size;
			return content;
		}

		/// <summary>
		/// Works like AddIndex but uses sample text, sets no number and records the content in
		/// indexNextMapping by member Id. In portrait with a top anchor, an earlier bottom-anchored
		/// index is moved down by this item's height so the two stay apart.
		/// </summary>
		protected virtual void AddNextIndex(Node node, AnchorableIndexContent indexContent) {
			var nextIndex = this.Element.Name.NextIndex;
			if (!nextIndex.IsEnabled)
				return;
			var member = node.Member;
			var text = Context.GetIndexSampleText(nextIndex);

			Rect rect;
			Rect textRect;
			if (nextIndex.Anchor == ContentAnchor.Top && !this.IsLandscape) {
				textRect = node.TextBounds;
				rect = TextRenderer.GetBounds(text, textRect, nextIndex, nextIndex.Anchor, false);
				rect.Y = textRect.Y;
				textRect.Y += rect.Height;
				node.TextBounds = textRect;
				node.Bounds = Rect.Union(node.Bounds, textRect);

				// 调整前一项
				if (indexContent != null && indexContent.Element.Anchor == ContentAnchor.Bottom) {
					var offset = indexContent.RelativeRect;
					offset.Y += rect.Height;
					indexContent.SetRelativeRect(offset);
					// 不需要修改 Bounds
				}

			} else {
				textRect = node.Bounds;
				rect = TextRenderer.GetBounds(text, textRect, nextIndex, nextIndex.Anchor, false);
				node.Bounds = Rect.Union(node.Bounds, rect);
			}

			// 同样采用替换模式
			var content = new AnchorableIndexContent()
				.SetElement(nextIndex)
				.SetRelativeRect(textRect);

			node.Page.Add(content);

			indexNextMapping.Add(member.Id, content);
		}

		/// <summary>
		/// Uses member.Pendant, or the element's default Glyph when there is none; with neither,
		/// nothing is drawn. The pendant sits top-centred over the text, then TextBounds and Bounds
		/// move down by its height and Bounds grows to include it.
		/// </summary>
		protected virtual void AddPendant(Node node) {
			var member = node.Member;
			var pendantElement = Element.Pendant;
			if (pendantElement == null || !pendantElement.IsEnabled)
				return;

			int? value = member.Pendant;

			// 若无记录则看看默认伴号符号是否存在
			if (value == null && pendantElement.IsEnabled)
				value = pendantElement.Glyph;

			// 没有伴号
			if (value == null)
				return;

			// 名字区
			var textRect = node.TextBounds;

			var pendant = new PendantContent().SetElement(pendantElement, null).AlignTopCenter(textRect);
			node.Page.Add(pendant);
			
			var pendantBounds = pendant.Bounds;

			node.TextBounds = Rect.Offset(textRect, 0, pendantBounds.Height);

			var cellRect = node.Bounds;
			cellRect.Offset(0, pendantBounds.Height);
			node.Bounds = Rect.Union(cellRect, pendantBounds);
        }

		/// <summary>
		/// Father band at the page's top (portrait) or left (landscape), placed after the two
		/// grandparent bands when HasGrandpa is set; e.g. Size 20 with grandparents starts it at
		/// page.Top + 40, inside the 60 reserved by CalculateCellBounds.
		/// </summary>
		protected virtual Rect GetFatherRect(Node node) {
			// 父名
			var father = Element.Father;
			var fatherSize = father.Size;
			var cellRect = node.CellBounds;
			var page = node.Page;
			Rect rect;

			if (!this.IsLandscape) {
				var top = page.Top;
				if (father.HasGrandpa)
					top += 2 * father.Size;

				rect = new Rect(cellRect.X, top, cellRect.Width, fatherSize);
			} else {
				var left = page.Left;
				if (father.HasGrandpa)
					left += 2 * father.Size;

                rect = new Rect(
                    left,
					node.CellBounds.Top,
					fatherSize,
					this.CellSize.Height);
			}

			return rect;
		}

		/// <summary>
		/// Spouse factory for the tabular body strategy. When the father band has a size, the
		/// relationship name is drawn in a band of that size just before the spouse rect; with no
		/// father band, the relationship text is prefixed to the name instead. NoIndexSuffix strips
		/// trailing digits, so a name ending in 12 loses both digits.
		/// </summary>
		protected virtual IEnumerable<IContent> BuildSpouseContent(Spouse spouse, Rect rect) {
			var list = new List<IContent>();

			var father = Element.Father;
			var fatherSize = father.Size;

            var body = Element.Body;
            var spouseElement = body.Spouse;
            var font = spouseElement.Font;

			var text = Context.GetSpouseshipName(spouse.Relationship);

			var puMing = spouse.PuMing;
			if (spouseElement.NoIndexSuffix)
				puMing = puMing.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');

            if (fatherSize > 0) {
				// 配偶关系
				if (!string.IsNullOrEmpty(text)) {
					var relShipFont = spouseElement.Spouseship.Font;

					Rect spouseshipNamerect;
					// 是否横式
					if (!this.IsLandscape) {
						// The band sits above the spouse rect in portrait and to its left in
						// landscape.
						var top = rect.Top - father.Size;

						spouseshipNamerect = new Rect(rect.X, top, rect.Width, fatherSize);
					} else {
						var left = rect.X - father.Size;
						spouseshipNamerect = new Rect(left, rect.Top, fatherSize, rect.Height);
					}
					var r1 = TextRenderer.GetBounds(text, spouseshipNamerect, relShipFont, !this.IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false);
					var vertical = !this.IsLandscape;
					// Right-to-left applies only in vertical layout.
					var isRightToLeft = !this.IsLandscape && this.IsRightToLeft;
					var content2 = new MultilineTextContentBuilder()
						.SetAlignment(ContentAlignment.Center)
						.SetLineAlignment(ContentAlignment.Center)
						.SetFont(relShipFont)
						.SetDirectionVertical(vertical)
						.SetRightToLeft(isRightToLeft)
						.SetText(text)
						.SetBounds(spouseshipNamerect)
						.Build();

					list.Add(content2);
				}
			} else {
				puMing = text + puMing;
			}

            // 人名
            
            font = spouseElement.Font;
            var r2 = TextRenderer.GetBounds(puMing, rect, font, !this.IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false);
			var content = new TextContent().SetFont(spouseElement.Font).SetText(puMing).SetLocation(r2.Location).SetVertical(!this.IsLandscape);
			list.Add(content);
			return list;
		}

		/// <summary>
		/// Returns early when the father band has no size or the naming strategy gives nothing.
		/// Orientation follows the layout unless the element forces vertical or horizontal. With
		/// HasGrandpa, the grandparent and then the great-grandparent, each with a label line, are
		/// drawn one band further up (portrait) or left (landscape) when those ancestors exist.
		/// </summary>
		protected virtual void AddFatherName(Node node) {
			if (node == null)
				throw new ArgumentNullException(nameof(node));

            var fatherElement = Element.Father;
            if (fatherElement.Size <= 0)
                return;

            var member = node.Member;
			var cellRect = node.CellBounds;
			var mainPage = node.Page;

            // bounds
			var fatherRect = GetFatherRect(node);

			var vertical = !this.IsLandscape;
            // 父名
            if (fatherElement.TextOrientation == TextOrientation.Vertical)
				vertical = true;
			else if (fatherElement.TextOrientation == TextOrientation.Horizontal)
				vertical = false;

			var fatherName = this.fatherNamingStrategy.GetName(node);
			if (string.IsNullOrEmpty(fatherName))
				return;

            var content = new MultilineTextContentBuilder()
                .SetAlignment(fatherElement.Alignment)
                .SetLineAlignment(fatherElement.LineAlignment)
                .SetFont(fatherElement.Font)
                .SetDirectionVertical(vertical)
                .SetRightToLeft(IsRightToLeft)
                .SetText(fatherName)
                .SetBounds(fatherRect).Build();


			mainPage.Add(content);

            var grandpa = member.Parent?.Parent;
            if (fatherElement.HasGrandpa && grandpa != null) {
                fatherName = "祖  \n" + grandpa.PuMing;

                if(!this.IsLandscape) {
                    fatherRect = Rect.Offset(fatherRect, 0, -fatherElement.Size);
                } else {
                    fatherRect = Rect.Offset(fatherRect, -fatherElement.Size, 0);
                }
                
                content = new MultilineTextContentBuilder()
                    .SetAlignment(fatherElement.Alignment)
                    .SetLineAlignment(fatherElement.LineAlignment)
                    .SetFont(fatherElement.Font)
                    .SetDirectionVertical(vertical)
                    .SetRightToLeft(IsRightToLeft)
                    .SetText(fatherName)
                    .SetBounds(fatherRect).Build();
                mainPage.Add(content);

                // 曾祖
                grandpa = grandpa.Parent;
                if (grandpa != null) {
                    fatherName = $"曾祖\n{grandpa.PuMing}";

                    if (!this.IsLandscape) {
                        fatherRect = Rect.Offset(fatherRect, 0, -fatherElement.Size);
                    } else {
                        fatherRect = Rect.Offset(fatherRect, -fatherElement.Size, 0);
                    }
                    content = new MultilineTextContentBuilder()
                        .SetAlignment(fatherElement.Alignment)
                        .SetLineAlignment(fatherElement.LineAlignment)
                        .SetFont(fatherElement.Font)
                        .SetDirectionVertical(vertical)
                        .SetRightToLeft(IsRightToLeft)
                        .SetText(fatherName)
                        .SetBounds(fatherRect).Build();
                    mainPage.Add(content);
                }
            }
            // 调试区域
            mainPage.AddDebugBox(content.Bounds);
		}

        /// <summary>
        /// Builds a page-number index for a father name and shifts the father text to make room.
        /// With a bottom anchor, centred text moves up by half the index height and far-aligned
        /// text by the full height; a top anchor moves centred and near-aligned text down in the
        /// same way. For example, an index height of 12 moves centred text by 6. Returns null when
        /// the index is disabled.
        /// </summary>
        protected virtual AnchorableIndexContent CreateFatherIndex(MultilineTextContent fatherContent, int pageNumber) {
            var bounds = fatherContent.Bounds;

            var fatherElement = Element.Father;
            var index = fatherElement.Index;
            if (!index.IsEnabled)
                return null;

            // 视情况添加页次
            var indexElement = index;
            var number = pageNumber.ToString();
            if (index.Glyph.HasValue) {
                number = index.Glyph + number;
            }
            var rect = TextRenderer.GetBounds(number, bounds, indexElement, index.Anchor, false);
            if (index.Anchor == ContentAnchor.Bottom) {
                if (fatherElement.Alignment == ContentAlignment.Center) {
                    fatherContent.Offset(0, -rect.Height / 2);
                } else if (fatherElement.Alignment == ContentAlignment.Far) {
                    fatherContent.Offset(0, -rect.Height);
                }
            } else if (index.Anchor == ContentAnchor.Top) {
                if (fatherElement.Alignment == ContentAlignment.Center) {
                    fatherContent.Offset(0, rect.Height / 2);
                } else if (fatherElement.Alignment == ContentAlignment.Near) {
                    fatherContent.Offset(0, rect.Height);
                }
            }

            var content = new AnchorableIndexContent()
                .SetElement(index)
                .SetRelativeRect(bounds)
                .SetNumber(pageNumber);
            return content;
        }
    }
}
