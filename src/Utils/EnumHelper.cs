/*
 * Supplies the fixed list of level-number formats for the editing tools, each labelled with a
 * sample of how it renders.
 */
using System.Collections.Generic;
using LorneTro.Typographics.Elements;

namespace LorneTro.Utils
{
    /// <summary>
    /// 这里列出所有标准的编辑工具枚举
    /// </summary>
    public static class EnumHelper
    {
        static readonly DictionaryItem<LevelFormat>[] levelFormats = new DictionaryItem<LevelFormat>[]
    {
            new DictionaryItem<LevelFormat>("一百二十三", LevelFormat.LongHan),
            new DictionaryItem<LevelFormat>("一二三", LevelFormat.ShortHan),
            new DictionaryItem<LevelFormat>("123", LevelFormat.Digit)
    };

        /// <summary>
        /// Exposes the array in the order long Han, short Han, digits.
        /// </summary>
        public static IEnumerable<DictionaryItem<LevelFormat>> LevelFormats => levelFormats;
    }
}
