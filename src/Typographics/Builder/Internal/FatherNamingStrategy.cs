/*
 * Builds the label shown for a node's parent. GetName returns context.DefaultAncestorName for a
 * member without a parent. Otherwise CreateTextRange gathers the parent's name parts from
 * GetFatherName and a sibling-order or relationship label, and Format joins them flat or one per
 * line. A parent whose PuMing is "缺" is replaced by the grandparent, with "嗣孙" as the label.
 * SetFatherElement and SetContext must be called before GetName; the explicit interface methods
 * forward to the class-typed setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// 默认父亲命名策略。
    /// </summary>
    internal class FatherNamingStrategy : IFatherNamingStrategy
    {
#pragma warning disable CS1591

        protected FatherElement fatherElement;
        protected DocumentBuilderContext context;

        public virtual FatherNamingStrategy SetFatherElement(FatherElement fatherElement)
        {
            this.fatherElement = fatherElement;
            return this;
        }

        public virtual FatherNamingStrategy SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        IFatherNamingStrategy IFatherNamingStrategy.SetFatherElement(FatherElement fatherElement)
        {
            return SetFatherElement(fatherElement);
        }

        IFatherNamingStrategy IFatherNamingStrategy.SetContext(DocumentBuilderContext context)
        {
            return SetContext(context);
        }

        protected virtual string[] GetFatherName(Member member)
        {
            if (member == null) throw new ArgumentNullException(nameof(member));

            // The parent's PuMing, unescaped, gets "公" appended when its Status is 1 and
            // IsAppendGong is set; the result is always a single part.
            string puMing = member.PuMing.Unescape();
            if (member.Status == 1 && fatherElement.IsAppendGong) puMing += "公";
            return new string[] { puMing };
        }

        /// <summary>
        /// Needs member.Parent non-null. Siblings are ordered by Ordinal. For Relationship 0, sons
        /// include members with no gender and daughters are counted apart; other relationships
        /// count every child sharing that relationship.
        /// </summary>
        protected virtual string GetOrdinalName(Member member)
        {
            Member father = member.Parent;
            Gender g = member.Gender.GetValueOrDefault();

            List<Member> brothers;
            if (member.Relationship == 0)
            {
                if (g == Gender.Male)
                {
                    brothers = father.Children.Where(x => x.Relationship == 0 && (x.Gender == null || x.Gender == Gender.Male)).OrderBy(x => x.Ordinal).ToList();
                }
                else
                {
                    brothers = father.Children.Where(x => x.Relationship == 0 && x.Gender == Gender.Female).OrderBy(x => x.Ordinal).ToList();
                }
            }
            else
            {
                brothers = father.Children.Where(x => x.Relationship == member.Relationship).OrderBy(x => x.Ordinal).ToList();
            }

            string gongText = null;
            if (g == Gender.Female)
            {
                gongText = "女";
            }
            else
            {
                gongText = "子";
            }

            // Only Relationship 0 gets an order prefix: "之" for an only child, "长" for position 1,
            // "次" for position 2, otherwise FromNumeric of the position. Example: three sons
            // ordered by Ordinal with the member third gives IndexOf 2, idx 3, result
            // 3.FromNumeric() + "子".
            if (member.Relationship == 0)
            {
                if (brothers.Count <= 1)
                {
                    gongText = "之" + gongText;
                }
                else
                {
                    int idx = brothers.IndexOf(member) + 1;
                    if (idx == 1)
                    {
                        gongText = "长" + gongText;
                    }
                    else if (idx == 2)
                    {
                        gongText = "次" + gongText;
                    }
                    else
                    {
                        gongText = idx.FromNumeric() + gongText;
                    }
                }
            }

            return gongText;
        }

        protected virtual string[] CreateTextRange(Node node)
        {
            List<string> texts = new List<string>();
            Member memberGrand = node.Member;
            Member father = memberGrand.Parent;

            string gongText = null;

            // A "缺" parent hands the name over to the grandparent; when the grandparent is missing
            // or also "缺", the whole label is null.
            if (father.PuMing == "缺")
            {
                father = father.Parent;
                if (father == null || father.PuMing == "缺") return null;
                gongText = "嗣孙";
            }

            if (father != null)
            {
                // With IsFirstChildOnly, only the child at Index 0 carries the parent's name; the
                // others show just their own label.
                if (node.Index == 0 || !fatherElement.IsFirstChildOnly)
                {
                    string[] fatherName = GetFatherName(father);
                    if (fatherName.Length > 0)
                        texts.AddRange(fatherName);
                }
            }
            if (gongText == null)
            {
                if (memberGrand.Relationship == 0)
                {
                    texts.Add(GetOrdinalName(memberGrand));
                }
                else
                {
                    // A named relationship becomes that name plus "女" or "子"; without a name it
                    // falls back to the ordinal label, which for a non-zero relationship is just
                    // "女" or "子".
                    string rs = context.GetRelationshipName(memberGrand.Relationship);
                    if (rs != null)
                    {
                        if (gongText == null)
                        {
                            gongText = memberGrand.Gender == Gender.Female ? "女" : "子";
                        }
                        rs += gongText;
                        texts.Add(rs);
                    }
                    else
                    {
                        texts.Add(GetOrdinalName(memberGrand));
                    }
                }
            }
            else
            {
                texts.Add(gongText);
            }

            return texts.ToArray();
        }

        protected virtual string Format(string[] array)
        {
            // string.Join with a null separator concatenates the parts with nothing between them;
            // IsSideBySide puts each part on its own line.
            if (!fatherElement.IsSideBySide) return string.Join(null, array);
            else return string.Join("\n", array);
        }

        public virtual string GetName(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            Member member = node.Member;

            if (member.Parent != null)
            {
                string[] temp = CreateTextRange(node);
                // A null range, from the "缺" case, yields a null name.
                if (temp != null) return Format(temp);
                else return null;
            }
            else
            {
                return context.DefaultAncestorName;
            }
        }
#pragma warning restore CS1591
    }
}
