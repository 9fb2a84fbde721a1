/*
 * Variant of the parent naming strategy whose parent part can show HangName along with, or instead
 * of, the PuMing, chosen by fatherElement.Format; every part goes on its own line when
 * IsChildrenNewLine is set.
 */
using System.Collections.Generic;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class HangFatherNamingStrategy : FatherNamingStrategy
    {
        protected override string[] GetFatherName(Member member)
        {
            List<string> texts = new List<string>();
            string puMing = member.PuMing.Unescape();
            if (member.Status == 1 && fatherElement.IsAppendGong) puMing += "公";
            // An empty HangName is left out, so the Hang format can give an empty array, and
            // CreateTextRange then adds only the child's own label; Format values outside the four
            // cases also give an empty array.
            switch (fatherElement.Format)
            {
                case FatherFormat.Default:
                    texts.Add(puMing);
                    break;
                case FatherFormat.PuMingWithHang:
                    texts.Add(puMing);
                    if (!string.IsNullOrEmpty(member.HangName)) texts.Add(member.HangName);
                    break;
                case FatherFormat.Hang:
                    if (!string.IsNullOrEmpty(member.HangName)) texts.Add(member.HangName);
                    break;
                case FatherFormat.HangWithPuMing:
                    if (!string.IsNullOrEmpty(member.HangName)) texts.Add(member.HangName);
                    texts.Add(puMing);
                    break;
            }
            return texts.ToArray();
        }

        protected override string Format(string[] array)
        {
            // IsChildrenNewLine takes precedence over IsSideBySide.
            if (fatherElement.IsChildrenNewLine) return string.Join("\n", array);
            return base.Format(array);
        }
    }
}
