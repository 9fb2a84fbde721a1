/*
 * Lays out the body text of one genealogy member as a list of text rows, for either a vertical or
 * a horizontal layout. Build calls BeginBody, which writes the member's own details, then the
 * children with no mother set, grouped by gender and relationship, then the member's appendix,
 * then each spouse's label, name, details and children. Every piece goes into the current row
 * (textRow), which advances its Position along the row as content is added and is replaced by a
 * new row when text no longer fits. A null textRow means the next piece of content opens a fresh
 * row. SetMember must be called before Build, and the setters change how names, fathers and
 * separators are written.
 */
namespace LorneTro.Typographics.Builder.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using LorneTro.Models;
    using LorneTro.Typographics.Elements;
    using LorneTro.Typographics.Models;
    using LorneTro.Typographics.Utils;
    using LorneTro.Utils;

    /// <summary>
    /// Holds the layout state for one body: the finished rows, the row being filled, and sizes
    /// derived from the body element's fonts and indents.
    /// </summary>
    internal class BodyBuilder : ITextRowBuilder
    {
        /// <summary>
        /// Every row created by NewRow is added here in creation order, and Build returns this same
        /// list.
        /// </summary>
        private readonly List<TextRow> rows = new List<TextRow>();

        /// <summary>
        /// When true, rows are VerticalTextRow columns whose Position runs down their Height;
        /// otherwise rows are HTextRow lines whose Position runs across their Width.
        /// </summary>
        protected readonly bool isDirectionVertical;

        protected readonly BodyElement bodyElement;

        #region fields

        private readonly FontElement bodyFont;

        /// <summary>
        /// Size of one character step along the row. In vertical layout it is FontSize times the
        /// font family's line spacing, and in horizontal layout it is FontSize alone; the indents
        /// and the separator width are measured in this unit.
        /// </summary>
        private readonly double charSize;

        /// <summary>
        /// Length of every new row along its main axis, passed to the row constructors in NewRow.
        /// </summary>
        protected readonly double cellSize;

        /// <summary>
        /// Thickness of every new row, equal to charSize times the body element's LineSpacing
        /// factor.
        /// </summary>
        private readonly double lineSpacing;

        /// <summary>
        /// The three indents are stored as multiples of charSize. For example, with charSize 24 and
        /// an element indent of 2, the stored indent is 48.
        /// </summary>
        private readonly double spouseIndent;

        private readonly double spouseshipIndent;

        private readonly double childrenIndent;

        protected readonly SpouseElement spouseElement;

        // Current section

        protected Member member;
        #endregion
        /// <summary>
        /// The row currently being filled. Null means no row is open, so Append, AppendChild and
        /// AppendChildNoWrap open a new one before writing.
        /// </summary>
        protected TextRow textRow;

        /// <summary>
        /// Supplies relationship and spouseship names, options, details-page lookups and the
        /// collection point for index contents whose page is not yet known.
        /// </summary>
        private DocumentBuilderContext context;

        public virtual DocumentBuilderContext Context => this.context;

        public virtual TextRow TextRow => this.textRow;

        /// <summary>
        /// Selects the member whose body Build lays out. Build throws if this has not been called.
        /// </summary>
        public ITextRowBuilder SetMember(Member member)
        {
            this.member = member;
            return this;
        }

        /// <summary>
        /// When set, AppendPerson leaves the person's Name out and still writes the dates,
        /// description and history.
        /// </summary>
        private bool hideNameFromBody;
        public ITextRowBuilder SetHideNameFromBody(bool hideNameFromBody)
        {
            this.hideNameFromBody = hideNameFromBody;
            return this;
        }

        /// <summary>
        /// When set, AppendPerson starts a member's body with the father's PuMing followed by a
        /// birth-order label such as 长子, and puts the member's details after it on new rows.
        /// </summary>
        private bool nonTopRowStartsWithFather;
        public BodyBuilder SetNonTopRowStartsWithFather(bool nonTopRowStartsWithFather)
        {
            this.nonTopRowStartsWithFather = nonTopRowStartsWithFather;
            return this;
        }


        public ITextRowBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        /// <summary>
        /// Computes every size once from the body element. bodyElement must not be null, and the
        /// spouse, spouseship and children elements it holds are read here as well.
        /// </summary>
        public BodyBuilder(
            DocumentBuilderContext context,
            BodyElement bodyElement, double cellSize,
            bool isDirectionVertical = true)
        {
            this.context = context;
            this.isDirectionVertical = isDirectionVertical;
            this.bodyElement = bodyElement ?? throw new ArgumentNullException("bodyElement");
            this.spouseElement = bodyElement.Spouse;
            this.cellSize = cellSize;
            this.bodyFont = bodyElement.Font;
            var typeface = this.bodyFont.GetTypeface();
            // Vertical columns use the font family's line spacing as the character step. For
            // example, FontSize 20 with family line spacing 1.2 gives a charSize of 24, and a body
            // LineSpacing of 1.5 then gives a lineSpacing of 36.
            if (isDirectionVertical)
            {
                this.charSize = this.bodyFont.FontSize * typeface.FontFamily.LineSpacing;
            }
            else
            {
                this.charSize = this.bodyFont.FontSize;
            }
            this.lineSpacing = this.charSize * this.bodyElement.LineSpacing;
            this.spouseIndent = this.spouseElement.Indent * this.charSize;
            this.childrenIndent = this.bodyElement.Children.Indent * this.charSize;
            this.spouseshipIndent = this.spouseElement.Spouseship.Indent * this.charSize;
        }

        /// <summary>
        /// Exposes the row thickness computed in the constructor.
        /// </summary>
        public virtual double LineSpacing => this.lineSpacing;

        /// <summary>
        /// Writes the member's whole body in a fixed order: own details, sons, daughters, appendix,
        /// then spouses sorted by Ordinal.
        /// </summary>
        protected virtual void BeginBody()
        {
            var member = this.member;
            this.AppendPerson(member);
            // Only children with no Mother set are listed here. AppendSpouseBody writes each
            // spouse's own Children list separately.
            var children = member.Children.Where(x => x.Mother == null).OrderBy(x => x.Ordinal).ToList();
            var bodyElement = this.bodyElement;
            // Children with no gender set are counted with the males, because the filter only
            // excludes Female.
            List<Member> males = children.Where(x => x.Gender != Gender.Female).ToList();
            if (males.Count > 0)
            {
                this.AppendChildrenByRelationship(males, true);
            }
            List<Member> females = children.Where(x => x.Gender == Gender.Female).ToList();
            if (females.Count > 0)
            {
                // When the layout puts only male groups on a new line and there are no sons, the
                // daughters' group starts a new row on its own, so it does not trail the member's
                // details.
                if (males.Count == 0 && bodyElement.Children.Position == ChildrenPosition.NewLineMaleOnly)
                {
                    this.NewRow();
                }
                this.AppendChildrenByRelationship(females, false);
            }

            // Appendix for member
            string appendix = member.Appendix;
            // The appendix is split by TextPart.FromText. Its parts are written only if at least
            // one is produced.
            if (!string.IsNullOrEmpty(appendix))
            {
                var parts = TextPart.FromText(appendix, bodyElement.IsAppendixNewLine);
                if (parts.Length > 0)
                {
                    this.AppendTextParts(parts);
                }
            }

            // Spouses
            var spouses = member.Spouses.OrderBy(x => x.Ordinal).ToList();
            // Each spouse gets a spouseship label and name first, then their own details, children
            // and appendix.
            if (spouses.Count > 0)
            {
                foreach (var spouse in spouses)
                {
                    this.AppendSpouseName(spouse);
                    this.AppendSpouseBody(spouse);
                }
            }
        }

        /// <summary>
        /// Writes one header and child list for each Relationship value among the given children,
        /// all of the same gender.
        /// </summary>
        protected virtual void AppendChildrenByRelationship(IEnumerable<Member> children, bool isMale)
        {
            ChildrenElement childrenElement = this.bodyElement.Children;
            // Children are grouped by Relationship, and each group keeps the order in which its
            // members were passed in.
            var relationships = children.GroupBy(x => x.Relationship);
            string format = null;
            string maleFormat = isMale ? childrenElement.MaleFormat : childrenElement.FemaleFormat;
            string gender = isMale ? "子" : "女";
            // If no format is configured, a default with one {0} slot is built from 生, the gender
            // character and the count.
            if (String.IsNullOrEmpty(maleFormat))
            {
                maleFormat = "生" + gender + "{0}";
            }
            foreach (var m in relationships)
            {
                // The count in the header includes members whose PuMing is 缺, even though those
                // members are not listed.
                string numeric = StringUtility.FromNumeric(m.Count());
                var list = new List<OrderedMember>();
                int n = 0;
                // n counts every child in the group, including skipped ones. Each listed child
                // therefore keeps its original position as its ordinal. For example, with children
                // A, 缺, C, C is listed with ordinal 2.
                foreach (var c in m)
                {
                    // A PuMing of exactly 缺 marks a placeholder child. It is not listed, but it
                    // still uses up an ordinal.
                    if (c.PuMing != "缺")
                    {
                        list.Add(new OrderedMember(c, n));
                    }
                    n++;
                }

                if (list.Count > 0)
                {
                    var filtered = list.ToArray();
                    this.FormatChildren(filtered, isMale, m.Key);
                    // Relationship 0 fills the configured format with the count. Any other
                    // relationship uses the context's name for that relationship followed by 子 or
                    // 女, with no count.
                    if (m.Key == 0)
                    {
                        format = String.Format(maleFormat, numeric);
                    }
                    else
                    {
                        format = this.context.GetRelationshipName(m.Key);
                        format += gender;
                    }

                    // In new-line layouts, BirthIndent adds two spaces to the front of the header
                    // for each level. For example, a BirthIndent of 2 adds four spaces.
                    if (childrenElement.BirthIndent > 0 && childrenElement.Position == ChildrenPosition.NewLine)
                    {
                        for (int i = 1; i <= childrenElement.BirthIndent; ++i)
                        {
                            format = "  " + format;
                        }
                    }

                    // AppendChildren receives the female flag, so the header's new-line rule and
                    // the font it uses follow the gender of the group.
                    this.AppendChildren(filtered, format, !isMale);
                }
            }
        }

        /// <summary>
        /// Closes the last open block so the final row's content is finished before Build returns
        /// the rows.
        /// </summary>
        protected virtual void EndBody()
        {
            if (this.textRow != null)
            {
                this.textRow.EndBlock();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when no member was set. Any failure inside the layout is
        /// rethrown as a new Exception whose message includes the member's PuMing and which keeps
        /// the original as its inner exception.
        /// </summary>
        public virtual IList<TextRow> Build()
        {
            if (this.member == null)
            {
                throw new ArgumentNullException("member");
            }
            try
            {
                this.BeginBody();
                this.EndBody();
                return this.rows;
            }
            catch (Exception ex)
            {
                throw new Exception("生成 " + this.member.PuMing + " 的简介出现异常", ex);
            }
        }

        /// <summary>
        /// Ends the block on the current row, if there is one, then starts a new row at origin
        /// (0,0) and adds it to rows. This makes it the row that all later appends write to.
        /// </summary>
        protected virtual TextRow NewRow()
        {
            var textRow = this.textRow;
            if (textRow != null)
            {
                textRow.EndBlock();
            }
            // The row constructors take their size arguments in a different order. A vertical row
            // gets lineSpacing, then cellSize, and a horizontal row gets cellSize, then
            // lineSpacing, so either way cellSize is the length along the text.
            if (this.isDirectionVertical)
            {
                this.textRow = new VerticalTextRow(0, 0, this.lineSpacing, this.cellSize);
            }
            else
            {
                this.textRow = new HTextRow(0, 0, this.cellSize, this.lineSpacing);
            }
            this.rows.Add(this.textRow);
            return this.textRow;
        }

        /// <summary>
        /// Writes text in the given font, wrapping it across as many new rows as needed. Each chunk
        /// is placed as a separate TextContent.
        /// </summary>
        private void AppendText(string text, FontElement font)
        {
            int n = 0;
            while (text != null && text.Length > 0)
            {
                double width;
                if (this.isDirectionVertical)
                {
                    // The space left is the row's length minus its current Position, measured
                    // along the main axis.
                    width = this.textRow.Height - this.textRow.Position;
                }
                else
                {
                    width = this.textRow.Width - this.textRow.Position;
                }
                // Measure reports in n how many characters fit in that space, and in size the
                // space those characters take.
                var size = TextRenderer.Measure(text, font, width, out n, isDirectionVertical);
                // When nothing fits, the loop opens a new row and measures again, because a fresh
                // row has its full length available.
                if (n == 0)
                {
                    this.NewRow();
                    continue;
                }
                bool isEndOfText = n >= text.Length;
                var used = text;
                if (!isEndOfText)
                {
                    used = text.Substring(0, n);
                }
                double x, y;
                if (this.isDirectionVertical)
                {
                    y = this.textRow.Position;
                    // In vertical layout each chunk is centered across the column. The body font
                    // size is used as the column width, even when the chunk has a different font.
                    x = this.textRow.X + (this.bodyFont.FontSize - size.Width) / 2;
                    textRow.Position += size.Height;
                }
                else
                {
                    x = this.textRow.Position;
                    // In horizontal layout each chunk is centered within a line height of the body
                    // font size times the family line spacing. For example, with size 20, spacing
                    // 1.2 and a chunk 18 high, it is moved down by 3.
                    y = this.textRow.Y + (this.bodyFont.FontSize * this.bodyElement.Font.GetTypeface().FontFamily.LineSpacing - size.Height) / 2;
                    textRow.Position += size.Width;
                }
                var content = new TextContent()
                    .SetText(used)
                    .SetLocation(new Point(x, y))
                    .SetFont(font)
                    .SetVertical(this.isDirectionVertical);
                this.textRow.Append(content);
                if (isEndOfText)
                {
                    break;
                }
                // The part that was not placed becomes the next text, and it continues at the
                // start of a new row.
                text = text.Substring(n);
                this.NewRow();
            }

        }

        /// <summary>
        /// Writes the label for a spouse's relationship, taken from the context. The label may run
        /// in a different direction from the body text.
        /// </summary>
        protected virtual void AppendSpouseship(Spouse spouse)
        {
            SpouseshipElement spouseshipElement = this.spouseElement.Spouseship;
            // A label set to NewLine, or with no row open, starts a new row, and only the NewLine
            // case adds the spouseship indent. Otherwise the label follows a separator on the
            // current row.
            if (this.textRow == null || spouseshipElement.NewLine)
            {
                var row = this.NewRow();
                if (spouseshipElement.NewLine)
                {
                    row.Position += this.spouseshipIndent;
                }
            }
            else
            {
                this.AppendSeperator();
                textRow.EndBlock();
            }

            bool isVertical = this.isDirectionVertical;
            // TextOrientation can force the label's direction. Any other value keeps the layout's
            // own direction.
            switch (spouseshipElement.TextOrientation)
            {
                case TextOrientation.Horizontal:
                    isVertical = false;
                    break;
                case TextOrientation.Vertical:
                    isVertical = true;
                    break;
            }

            string text = context.GetSpouseshipName(spouse.Relationship);

            // When the label runs in the same direction as the layout, it is written and wrapped
            // through AppendText. A label running the other way is placed as a single unwrapped
            // piece.
            if (this.isDirectionVertical)
            {
                if (isVertical)
                {
                    this.AppendText(text, spouseshipElement.Font);
                    return;
                }
                else
                {
                    // In a left-open model, a horizontal label of more than one character inside a
                    // vertical column has its characters reversed, so it reads right to left.
                    if (context.Model.IsLeftOpen && text.Length > 1)
                    {
                        // 从右到左的文字，需要反序排列
                        text = new string(text.Reverse().ToArray());
                    }
                    // The label is measured as horizontal text. Its height is how far it moves
                    // down the column, and its width is centered across one charSize.
                    var size = TextRenderer.Measure(text, spouseshipElement.Font, false);
                    var point = new Point(textRow.X, textRow.Position);
                    textRow.Position += size.Height;

                    // 水平垂直居中
                    var offset = (this.charSize - size.Width) / 2;
                    point.Offset(offset, 0);
                    var content = new TextContent()
                        .SetFont(spouseshipElement.Font)
                        .SetLocation(point)
                        .SetText(text);
                    textRow.Append(content);
                }
            }
            else
            {
                // In horizontal layout a label that runs horizontally wraps like normal text. A
                // vertical label is placed at the current Position, and the row advances by the
                // measured height.
                if (!isVertical)
                {
                    this.AppendText(text, spouseshipElement.Font);
                    return;
                }
                else
                {
                    var size = TextRenderer.Measure(text, spouseshipElement.Font, false);
                    var point = new Point(textRow.Position, textRow.Y);
                    textRow.Position += size.Height;
                    var content = new TextContent()
                        .SetFont(spouseshipElement.Font)
                        .SetLocation(point)
                        .SetText(text)
                        .SetVertical(isVertical);
                    textRow.Append(content);
                }
            }
        }

        /// <summary>
        /// Collects the parts of a person's details and writes them through AppendTextParts. It
        /// returns how many parts were collected, and 0 means nothing was written.
        /// </summary>
        protected virtual int AppendPerson(Person person)
        {
            List<TextPart> parts = new List<TextPart>();
            bool isAddNewLine = false;

            // The father prefix is added only when the option is set and the person is a Member.
            // It uses the Parent's PuMing and reads that parent's Children.
            if (person is Member && nonTopRowStartsWithFather)
            {
                Member parent = (person as Member).Parent;
                string fatherName = parent.PuMing;
                int? options = parent.Options;
                // Bit 64 of a non-female parent's Options adds 公 after the father's name.
                if (parent.Gender != Gender.Female && options.HasValue && (options.Value & 64) != 0)
                {
                    fatherName += "公";
                }

                // A missing gender becomes the enum's default value. A person whose gender equals
                // that default is ranked among siblings that are Male or have no gender, and any
                // other value is ranked among the Female siblings.
                Gender gender = person.Gender.GetValueOrDefault();
                List<Member> filteredMembers = null;
                // The relationship and the sibling used for ranking come from the builder's
                // current member, not from the person argument.
                if (member.Relationship == 0)
                {
                    // 嫡系子女
                    if (gender == default(Gender))
                    {
                        filteredMembers = parent.Children.Where(x => x.Relationship == 0 && (x.Gender == Gender.Male || !x.Gender.HasValue))
                           .OrderBy(x => x.Ordinal)
                           .ToList();
                    }
                    else
                    {
                        filteredMembers = parent.Children.Where(x => x.Relationship == 0 && x.Gender == Gender.Female)
                           .OrderBy(x => x.Ordinal)
                           .ToList();
                    }
                }
                else
                {
                    filteredMembers = parent.Children.Where(x => x.Relationship == member.Relationship)
                       .OrderBy(x => x.Ordinal)
                       .ToList();
                }

                string genderName = null;
                if (gender != Gender.Female)
                {
                    genderName = "子";
                }
                else
                {
                    genderName = "女";
                }
                // Only relationship 0 gets a birth-order word. With one sibling or none in the
                // filtered list it becomes 之子 or 之女, and with more the 1-based position in the
                // list is used.
                if (member.Relationship == 0)
                {
                    if (filteredMembers.Count <= 1)
                    {
                        // 独子女
                        genderName = "之" + genderName;
                    }
                    else
                    {
                        // Position 1 gives 长, position 2 gives 次, and from 3 on the text from
                        // StringUtility.FromNumeric is used. For example, the fourth son gets
                        // FromNumeric(4) followed by 子.
                        int childOrdinal = filteredMembers.IndexOf(member) + 1;
                        if (childOrdinal == 1)
                        {
                            genderName = "长" + genderName;
                        }
                        else if (childOrdinal == 2)
                        {
                            genderName = "次" + genderName;
                        }
                        else
                        {
                            genderName = StringUtility.FromNumeric(childOrdinal) + genderName;
                        }
                    }
                }

                fatherName += genderName;
                parts.Add(new TextPart(fatherName, false));
                // After a father prefix, every later part is flagged to start a new row. The
                // father line then stands on its own row, with the details below it.
                isAddNewLine = true;
            }

            string text = person.Name;
            // The name is left out when hidden or empty, and the dates and text still follow.
            if (!hideNameFromBody)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    parts.Add(new TextPart(text, isAddNewLine));
                }
            }

            var options2 = this.context.Options;

            // Born date
            text = Helper.FormatDate(person.BirthDateFmt, person.BirthDate, options2.DateToChinese);
            if (!string.IsNullOrEmpty(text))
            {
                text = "生于" + text;
                parts.Add(new TextPart(text, isAddNewLine));
            }

            // Dead date
            text = Helper.FormatDate(person.DeathDateFmt, person.DeathDate, options2.DateToChinese);
            if (!string.IsNullOrEmpty(text))
            {
                // The death date is introduced by 殁于, or by 卒于 when the context's ReplaceMoWithZu
                // is set.
                if (!context.ReplaceMoWithZu)
                {
                    text = "殁于" + text;
                }
                else
                {
                    text = "卒于" + text;
                }
                parts.Add(new TextPart(text, isAddNewLine));
            }

            // Description
            text = person.Description;
            if (!string.IsNullOrEmpty(text))
            {
                // Only the description is converted to traditional characters. The history below
                // is written exactly as stored.
                if (this.bodyElement.ToTranditional)
                {
                    text = LorneTro.Typographics.Utils.ChineseStringUtility.ToTraditional(text);
                }
                TextPart[] descriptionParts = TextPart.FromText(text, isAddNewLine);
                if (descriptionParts.Length > 0)
                {
                    parts.AddRange(descriptionParts);
                }
            }

            text = person.History;
            if (!string.IsNullOrEmpty(text))
            {
                // History starts on a new row if a father prefix was written or if the body
                // element asks for history on a new line.
                isAddNewLine = isAddNewLine || bodyElement.IsHistoryNewLine;
                TextPart[] historyParts = TextPart.FromText(text, isAddNewLine);
                if (historyParts.Length > 0)
                {
                    parts.AddRange(historyParts);
                }
            }

            if (parts.Count > 0)
            {
                this.AppendTextParts(parts.ToArray());
            }

            // The count is of parts collected, including the father prefix, even if some of them
            // are split further later.
            return parts.Count;
        }

        /// <summary>
        /// Writes a spouse's details, children and appendix. It returns true if anything was
        /// written: detail parts, at least one child, or an appendix.
        /// </summary>
        protected virtual bool AppendSpouseBody(Spouse spouse)
        {
            bool hasTextParts = this.AppendPerson(spouse) > 0;
            var spouseChildren = spouse.Children;
            // The spouse's children are sorted by Ordinal within each gender, with sons (any
            // gender other than Female) before daughters. Unlike BeginBody, no extra new row is
            // opened when there are only daughters.
            if (spouseChildren.Count > 0)
            {
                // 本配偶的子嗣
                List<Member> males = spouseChildren.Where(c => c.Gender != Gender.Female).OrderBy(c => c.Ordinal).ToList();
                List<Member> females = spouseChildren.Where(c => c.Gender == Gender.Female).OrderBy(c => c.Ordinal).ToList();

                ChildrenElement childrenElement = this.bodyElement.Children;
                if (males.Count > 0)
                {
                    this.AppendChildrenByRelationship(males, true);
                }
                if (females.Count > 0)
                {
                    this.AppendChildrenByRelationship(females, false);
                }

                // Having children counts as content, even when the spouse has no detail parts.
                if (!hasTextParts)
                {
                    hasTextParts = true;
                }
            }

            // The spouse's appendix follows the children and uses the same appendix new-line
            // setting as the member's appendix.
            string text = spouse.Appendix;
            if (!string.IsNullOrEmpty(text))
            {
                // Append spouse's appendix
                TextPart[] parts = TextPart.FromText(text, this.bodyElement.IsAppendixNewLine);
                this.AppendTextParts(parts.ToArray());
                if (!hasTextParts)
                {
                    hasTextParts = true;
                }
            }

            return hasTextParts;
        }

        /// <summary>
        /// Writes the spouseship label and then the spouse's PuMing in the spouse font. It runs
        /// before AppendSpouseBody, which writes the rest of the spouse's details.
        /// </summary>
        protected virtual void AppendSpouseName(Spouse spouse)
        {
            if (spouse == null)
            {
                throw new ArgumentNullException("spouse");
            }
            SpouseElement spouseElement = this.bodyElement.Spouse;
            this.AppendSpouseship(spouse);
            if (this.textRow == null || spouseElement.NewLine)
            {
                var row = this.NewRow();
                if (spouseElement.NewLine)
                {
                    row.Position += this.spouseIndent;
                }
            }
            else
            {
                textRow.EndBlock();
            }

            string spouseName = spouse.PuMing;
            // With NoIndexSuffix, trailing ASCII digits are stripped from the name. For example,
            // Li12 becomes Li.
            if (spouseElement.NoIndexSuffix)
            {
                spouseName = spouseName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            }
            this.AppendText(spouseName, spouseElement.Font);

            // With IsBodyNewLine, the row is closed and cleared, so the spouse's details start on
            // a fresh row.
            if (spouseElement.IsBodyNewLine && textRow != null)
            {
                textRow.EndBlock();
                textRow = null;
            }
        }

        #region Append Helpers

        /// <summary>
        /// Forces a new row even if the current one is empty, then writes the text in the body
        /// font.
        /// </summary>
        protected virtual void AppendLine(string text)
        {
            this.NewRow();
            this.Append(text);
        }

        /// <summary>
        /// Writes text in the body font, wrapping it across rows. If the invert option is on, each
        /// 殁 or 卒 is drawn as white text on a black box. A null text throws.
        /// </summary>
        protected virtual void Append(string text)
        {

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            #region Local variables
            bool invert_char_mo = this.bodyElement.IsInvertCharMo;
            FontElement charMoFont = null;
            Action<char, Size, double> tweak = null; // tweak for font measurement maximum of this char size
            var topContents = new List<IContent>();
            // The tweak callback is given to Measure, which calls it for characters with their
            // measured size and offset within the chunk being measured.
            if (invert_char_mo)
            {
                tweak = (char ch, Size sizeOfChar, double offset) =>
                {
                    // The white clone of the body font is created the first time a matching
                    // character appears, and then reused for the rest of this call.
                    if (ch == '殁' || ch == '卒')
                    {
                        if (charMoFont == null)
                        {
                            var font = this.bodyFont.Clone() as FontElement;
                            font.Foreground = System.Windows.Media.Colors.White;
                            charMoFont = font;
                        }
                        var textMo = new TextContent().SetText(ch.ToString()).SetFont(charMoFont);
                        // The box and the character are placed at the row's current Position plus
                        // the offset. Position has not yet been advanced for this chunk when
                        // Measure runs.
                        Point point = this.isDirectionVertical ? new Point(this.textRow.X, this.textRow.Position + offset) : new Point(this.textRow.Position + offset, this.textRow.Y);
                        textMo.SetLocation(point).SetVertical(this.isDirectionVertical);
                        var rect = new RectContent().SetBounds(new Rect(point, sizeOfChar)).SetBackground(System.Windows.Media.Colors.Black);
                        topContents.Add(rect);
                        topContents.Add(textMo);
                    }
                };

            }
            #endregion
            // Opens a row if none is open, so Append can be the first thing written.
            if (this.textRow == null)
            {
                this.NewRow();
            }
            double width = 0;
            int n = 0;

            while (text.Length > 0)
            {
                width = this.isDirectionVertical ? this.textRow.Height - this.textRow.Position : this.textRow.Width - this.textRow.Position;
                // Measure uses the body font and the tweak. A chunk that does not fit at all sends
                // the loop to a new row and measures again.
                var size = TextRenderer.Measure(text, this.bodyFont, width, out n, this.isDirectionVertical, tweak);
                if (n == 0)
                {
                    this.NewRow();
                    continue;
                }

                bool isEndOfText = n >= text.Length;
                var used = text;
                if (!isEndOfText)
                {
                    used = text.Substring(0, n);
                }

                // The plain string is appended to the row, and the row's Position is then advanced
                // here by the measured chunk size.
                this.textRow.Append(used);

                if (this.isDirectionVertical)
                {
                    this.textRow.Position += size.Height;
                }
                else
                {
                    this.textRow.Position += size.Width;
                }

                // The inverted boxes and characters for this chunk are appended after its text and
                // then cleared, so they are not added again with the next chunk.
                if (topContents.Count > 0)
                {
                    topContents.ForEach(c =>
                    {
                        this.textRow.Append(c);
                    });
                    topContents.Clear();
                }

                if (isEndOfText)
                {
                    break;
                }

                text = text.Substring(n);
                this.NewRow();
            }
        }

        /// <summary>
        /// Places a child's formatted name, plus its index if there is one, as one unbroken piece.
        /// If the piece does not fit in what remains of the current row, it moves to a new row. It
        /// returns a rectangle whose origin is the name's location, with the width set to the
        /// length of name plus index and the height set to the name's height.
        /// </summary>
        protected virtual Rect AppendChildNoWrap(OrderedMember member, bool isMale)
        {
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }
            ChildrenElement childrenElement = this.bodyElement.Children;
            IndexElement indexElement = childrenElement.Index;
            string text = member.FormattedName;
            bool indexEnabled = isMale && indexElement.IsEnabled;
            FontElement font = isMale ? childrenElement.Font : childrenElement.FemaleFont;
            IndexContent indexContent = null;
            double sizeOfIndex;
            var size = TextRenderer.Measure(text, font, this.isDirectionVertical);
            // When EndLevel is set, children whose Level is exactly EndLevel + 1 get no index. For
            // example, with EndLevel 5, level-6 children show no page number.
            if ((context.Options.EndLevel > 0) && ((context.Options.EndLevel + 1) == member.Member.Level))
            {
                indexContent = null;
            }
            else
            {
                indexContent = this.CreateIndexContent(member, indexElement);
            }
            // The space needed along the row is the name's measured length plus the index's
            // length, when an index is present.
            if (this.isDirectionVertical)
            {

                sizeOfIndex = size.Height;
                if (indexContent != null)
                {
                    sizeOfIndex += indexContent.Bounds.Height;
                }
            }
            else
            {
                sizeOfIndex = size.Width;
                if (indexContent != null)
                {
                    sizeOfIndex += indexContent.Bounds.Width;
                }
            }


            // An open row always has its block ended first. A new row is started only if the
            // remaining space is smaller than the whole piece.
            if (this.textRow == null)
            {
                this.NewRow();
            }
            else
            {
                this.textRow.EndBlock();
                double used = this.isDirectionVertical ? this.textRow.Height - this.textRow.Position : this.textRow.Width - this.textRow.Position;
                if (used < sizeOfIndex)
                {
                    this.NewRow();
                }
            }

            // The name is centered across the row the same way as in AppendText, using the body
            // font size and line spacing.
            double x, y;
            if (this.isDirectionVertical)
            {
                y = this.textRow.Position;
                x = this.textRow.X + (this.bodyFont.FontSize - size.Width) / 2;
            }
            else
            {
                x = this.textRow.Position;
                y = this.textRow.Y + (this.bodyFont.FontSize * this.bodyFont.GetTypeface().FontFamily.LineSpacing - size.Height) / 2;
            }
            TextContent content = new TextContent()
                .SetText(text)
                .SetLocation(new Point(x, y))
                .SetFont(font)
                .SetVertical(this.isDirectionVertical);
            this.textRow.Append(content);
            // In vertical layout the index goes directly below the name and takes the name's
            // width. In horizontal layout it goes to the right of the name, moved down by half the
            // height difference.
            if (indexContent != null)
            {
                var bounds = indexContent.Bounds;
                if (this.isDirectionVertical)
                {
                    bounds = new Rect(x, y + size.Height, size.Width, bounds.Height);
                }
                else
                {
                    double v = (size.Height - bounds.Height) / 2;
                    bounds = new Rect(x + size.Width, y + v, bounds.Width, size.Height);
                }
                indexContent.SetBounds(bounds);
                this.textRow.Append(indexContent);
            }
            // The row advances by the name and index together, as computed above.
            this.textRow.Position += sizeOfIndex;
            return new Rect(x, y, sizeOfIndex, size.Height);
        }

        /// <summary>
        /// Builds the index that shows a child's details page. It returns null when indexing is
        /// disabled or the child is marked to be hidden from details.
        /// </summary>
        protected virtual IndexContent CreateIndexContent(OrderedMember member, IndexElement indexElement)
        {
            bool hideFromDetails = member.HideFromDetails;
            // If the page is already known, its number is shown, preceded by Glyph when set.
            // Otherwise the context's sample text is used, only to measure the size.
            if (indexElement.IsEnabled && !hideFromDetails)
            {
                Page targetPage = this.context.GetDetailsPage(member.Id);
                string text = null;
                if (targetPage != null)
                {
                    string str = targetPage.Number.ToString();
                    if (indexElement.Glyph != null)
                    {
                        str = indexElement.Glyph + str;
                    }
                    text = str;
                }
                else
                {
                    // default to sample
                    text = this.context.GetIndexSampleText(indexElement);
                }

                // Bounds start at the origin and only give the size. The caller moves them to
                // their final place next to the name.
                var indexSize = TextRenderer.Measure(text, indexElement, false);
                Rect bounds = new Rect(new Point(0, 0), indexSize);
                var content = new IndexContent()
                    .SetElement(indexElement)
                    .SetBounds(bounds);
                // With no known page, the content is handed to the context under the member's Id,
                // and no number is set on it here.
                if (targetPage != null)
                {
                    content.SetNumber(targetPage.Number);
                }
                else
                {
                    this.context.PushChildIndex(member.Id, content);
                }
                return content;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Adds a two-space gap of one charSize, but only if an open row still has at least
        /// charSize left. At the end of a row it adds nothing.
        /// </summary>
        protected virtual void AppendSeperator()
        {
            if (this.textRow == null)
            {
                return;
            }
            double width = this.isDirectionVertical ? this.textRow.Height - this.textRow.Position : this.textRow.Width - this.textRow.Position;
            if (width >= charSize)
            {
                textRow.Append("  ");
                textRow.Position += charSize;
            }
        }

        /// <summary>
        /// Append child, considering index
        /// </summary>
        /// <param name="member"></param>
        /// <param name="isMale"></param>
        /// <returns></returns>
        protected virtual double AppendChild(OrderedMember member, bool isMale)
        {
            // Writes a child's formatted name, wrapping across rows as needed, and puts the index
            // after the last chunk. It returns the row Position at the end of the name, before the
            // index. AppendChildren uses that value to line children up. A null member throws.
            if (member == null)
            {
                throw new ArgumentNullException("member");
            }
            ChildrenElement childrenElement = this.bodyElement.Children;
            IndexElement indexElement = childrenElement.Index;
            string puMing = member.FormattedName;
            bool indexEnabled = isMale && indexElement.IsEnabled;

            // The font is chosen from the child's own gender. The isMale argument only affects
            // values computed before this line.
            isMale = member.Gender != Gender.Female;

            FontElement font = isMale ? childrenElement.Font : childrenElement.FemaleFont;
            IndexContent indexContent;
            if ((context.Options.EndLevel > 0) && ((context.Options.EndLevel + 1) == member.Member.Level))
            {
                indexContent = null;
            }
            else
            {
                indexContent = this.CreateIndexContent(member, indexElement);
            }

            if (this.textRow == null)
            {
                this.NewRow();
            }
            else
            {
                this.textRow.EndBlock();
            }
            double x;
            double y;
            double result = 0.0;
            while (puMing.Length > 0)
            {
                // Each chunk's space is reduced by childrenIndent in side-by-side mode and by the
                // index's length. This keeps room for the index on every row the name may end on.
                double remaining = this.isDirectionVertical ? this.textRow.Height - this.textRow.Position : this.textRow.Width - this.textRow.Position;
                if (childrenElement.IsSideBySide)
                {
                    remaining -= this.childrenIndent;
                }
                if (indexContent != null)
                {
                    remaining -= this.isDirectionVertical ? indexContent.Bounds.Height : indexContent.Bounds.Width;
                }
                int n;
                var size = TextRenderer.Measure(puMing, font, remaining, out n, this.isDirectionVertical);
                // If no character fits, the loop opens a new row and measures the remaining name
                // again.
                if (n == 0)
                {
                    this.NewRow();
                    continue;
                }
                
                bool isEndOfChunk = n >= puMing.Length;
                var used = puMing;
                if (!isEndOfChunk)
                {
                    used = puMing.Substring(0, n);
                }
                if (this.isDirectionVertical)
                {
                    y = this.textRow.Position;
                    x = this.textRow.X + (this.bodyFont.FontSize - size.Width) / 2;
                }
                else
                {
                    x = this.textRow.Position;
                    y = this.textRow.Y + (this.bodyFont.FontSize * this.bodyFont.GetTypeface().FontFamily.LineSpacing - size.Height) / 2;
                }

                TextContent content = new TextContent()
                    .SetText(used)
                    .SetLocation(new Point(x, y))
                    .SetFont(font)
                    .SetVertical(this.isDirectionVertical);
                this.textRow.Append(content);
                if (this.isDirectionVertical)
                {
                    this.textRow.Position += size.Height;
                }
                else
                {
                    this.textRow.Position += size.Width;
                }
                // The result tracks where the latest chunk ended, so after the loop it is the end
                // of the name on its last row.
                result = this.textRow.Position;

                if (isEndOfChunk)
                {
                    // The index is placed only after the final chunk, in the same way as in
                    // AppendChildNoWrap, and the row advances past it.
                    if (indexContent == null)
                    {
                        break;
                    }

                    // Index
                    var bounds = indexContent.Bounds;
                    if (this.isDirectionVertical)
                    {
                        bounds = new Rect(x, y + size.Height, size.Width, bounds.Height);
                        this.textRow.Position += bounds.Height;
                    }
                    else
                    {
                        double v = (size.Height - bounds.Height) / 2;
                        bounds = new Rect(x + size.Width, y + v, bounds.Width, size.Height);
                        this.textRow.Position += bounds.Width;
                    }
                    indexContent.SetBounds(bounds);
                    this.textRow.Append(indexContent);
                    break;
                }
                puMing = puMing.Substring(n);
                this.NewRow();
            }
            return result;
        }

        /// <summary>
        /// Writes a group header and its children. Side-by-side new-line mode puts one child per
        /// row, lined up; every other mode runs the children along the rows, with separators
        /// between them.
        /// </summary>
        protected virtual void AppendChildren(IEnumerable<OrderedMember> children, string groupName, bool isFemale = false)
        {
            ChildrenElement childrenElement = this.bodyElement.Children;
            string header = groupName;
            // Female groups start the header on a new row only for NewLine. Male groups do so for
            // every position except Inline.
            bool flag = isFemale ? childrenElement.Position == ChildrenPosition.NewLine : (childrenElement.Position != ChildrenPosition.Inline);
            if (flag)
            {
                this.AppendLine(header);
            }
            else
            {
                this.AppendSeperator();
                this.Append(header);
            }

            OrderedMember prev = null;
            bool isMale = !isFemale;
            // In side-by-side mode each child gets its own row. Afterwards the current row is
            // cleared, so whatever follows starts fresh.
            if (childrenElement.Position == ChildrenPosition.NewLine && childrenElement.IsSideBySide)
            {
                // IsFirstNewLine starts a new row for every child, including the first, so the
                // header stays on its own row.
                if (childrenElement.IsFirstNewLine)
                {
                    var positionedRow = new List<PositionedTextRow>();
                    double max = 0;
                    foreach (var row in children)
                    {
                        var textRow = this.NewRow();
                        double position = this.AppendChild(row, isMale);
                        prev = row;
                        if (position > max)
                        {
                            max = position;
                        }
                        positionedRow.Add(new PositionedTextRow() { Row = textRow, Position = position });
                    }

                    // Set Position as Max
                    if (childrenElement.IsFarAlignment)
                    {
                        // Far alignment shifts each row so that all names end at the longest
                        // name's end plus childrenIndent. For example, with ends at 60 and 84 and
                        // an indent of 10, the rows move by 34 and 10, and both names end at 94.
                        foreach (var positioned in positionedRow)
                        {
                            var textRow = positioned.Row;
                            double offset = max - positioned.Position + this.childrenIndent;
                            if (isDirectionVertical)
                            {
                                textRow.OffsetChildren(0, offset);
                            }
                            else
                            {
                                textRow.OffsetChildren(offset, 0);
                            }
                            textRow.Position += this.childrenIndent;
                        }
                    }
                    else
                    {
                        // Without far alignment, every row is shifted by childrenIndent alone, and
                        // only when that indent is positive.
                        if (this.childrenIndent > 0)
                        {
                            foreach (var positioned in positionedRow)
                            {
                                var textRow = positioned.Row;
                                if (this.isDirectionVertical)
                                {
                                    textRow.OffsetChildren(0, this.childrenIndent);
                                }
                                else
                                {
                                    textRow.OffsetChildren(this.childrenIndent, 0);
                                }
                                textRow.Position += this.childrenIndent;
                            }
                        }
                    }
                }
                else
                {
                    // The first child continues on the header's row, and each later child gets a
                    // new row aligned to it. This relies on the group having at least one child,
                    // which AppendChildrenByRelationship ensures.
                    var iter = children.GetEnumerator();
                    
                    iter.MoveNext();
                    var first = iter.Current;
                    var firstRect = this.AppendChildNoWrap(first, isMale);
                    while (iter.MoveNext())
                    {
                        var child = iter.Current;
                        var row = this.NewRow();
                        var childRect = this.AppendChildNoWrap(child, isMale);
                        double y;
                        // Start alignment shifts each row by the difference between the first
                        // child's start and this child's start. Far alignment uses the difference
                        // between their ends, using the rectangles returned by AppendChildNoWrap.
                        if (!childrenElement.IsFarAlignment)
                        {
                            y = isDirectionVertical ? firstRect.Y - childRect.Y : firstRect.X - childRect.X;
                        }
                        else
                        {
                            y = isDirectionVertical ? firstRect.Bottom - childRect.Bottom : firstRect.Right - childRect.Right;
                        }
                        if (isDirectionVertical)
                        {
                            row.OffsetChildren(0, y);
                        }
                        else
                        {
                            row.OffsetChildren(y, 0);
                        }
                    }
                }
                this.textRow = null;
                return;
            }
            else
            {
                // In the inline and plain new-line modes, children follow one another with
                // AppendChild. A separator goes before each child except the first, when
                // whitespace between children is enabled.
                foreach (var child in children)
                {
                    if (prev != null && this.hasWhitespaceBetweenChildren)
                    {
                        this.AppendSeperator();
                    }
                    this.AppendChild(child, isMale);
                    prev = child;
                }
            }
        }

        /// <summary>
        /// Defaults to true, so inline children are separated unless a caller turns it off.
        /// </summary>
        bool hasWhitespaceBetweenChildren = true;
        public virtual BodyBuilder SetWhitespaceBetweenChildren(bool hasWhitespaceBetweenChildren)
        {
            this.hasWhitespaceBetweenChildren = hasWhitespaceBetweenChildren;
            return this;
        }

        /// <summary>
        /// Format children with culture names 长子 etc
        /// </summary>
        protected virtual void FormatChildren(OrderedMember[] children, bool isMale, int relationship)
        {
            // Sets each child's display name. Ordinal words are added only for relationship 0,
            // when more than one child is listed and IncludeOrdinal is on. A ChildSuffix is then
            // appended to every child.
            string name = null;
            bool hasCultrueName = this.bodyElement.Children.IncludeOrdinal;
            bool isChiledSuffixIndicated = this.bodyElement.Children.OrdinalWithoutSuffix;
            if (relationship == 0 && children.Length > 1 && hasCultrueName)
            {
                foreach (var child in children)
                {
                    // The ordinal is the child's position within its relationship group, counting
                    // skipped 缺 entries. For example, with A, 缺, C, the listed children get 长 and
                    // the word for position 3.
                    if (child.Ordinal == 0)
                    {
                        name = "长";
                    }
                    else if (child.Ordinal == 1)
                    {
                        name = "次";
                    }
                    else
                    {
                        // From the third position on, the word is StringUtility.FromNumeric of
                        // Ordinal + 1.
                        name = StringUtility.FromNumeric(child.Ordinal + 1);
                    }
                    if (!isChiledSuffixIndicated)
                    {
                        if (isMale)
                        {
                            name += "子";
                        }
                        else
                        {
                            name += "女";
                        }
                    }
                    child.FormattedName = name + child.PuMing;
                }
            }

            // The suffix goes on whatever FormattedName currently holds, whether or not an ordinal
            // word was just added.
            foreach (var child in children)
            {
                if (!String.IsNullOrEmpty(child.Member.ChildSuffix))
                {
                    child.FormattedName += child.Member.ChildSuffix;
                }
            }
        }

        /// <summary>
        /// Writes a sequence of text parts, separating them by new rows or spaces. It reads the
        /// first element before checking the length, so it expects at least one part.
        /// </summary>
        protected virtual void AppendTextParts(params TextPart[] textParts)
        {
            int i = 0;
            string text = null;
            do
            {
                TextPart textPart = textParts[i];
                if (textPart.Text != null)
                {
                    // A part flagged IsNewLine opens a new row only when the current row already
                    // has content. Otherwise a separator is added between parts on the same row.
                    if (textPart.IsNewLine)
                    {
                        if (this.textRow != null && this.textRow.Position > 0)
                        {
                            this.NewRow();
                        }
                    }
                    else if (this.textRow != null && this.textRow.Position > 0)
                    {
                        this.AppendSeperator();
                    }
                    text = StringUtility.Unescape(textPart.Text);
                    this.Append(text);
                }
                else
                {
                    // A part with null text acts as a forced break. The new row stays in rows
                    // empty, the current row is cleared, and the next text opens another row.
                    this.NewRow();
                    this.textRow = null;
                }
                i++;
            } while (i < textParts.Length);
        }

        /// <summary>
        /// Pairs a child's row with the position where the child's name ended, so that the far
        /// alignment step can shift each row.
        /// </summary>
        private class PositionedTextRow
        {
            public TextRow Row { get; set; }

            public double Position { get; set; }
        }
    }
}
