using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using LorneTro.Typographics.Elements;

namespace LorneTro.Utils
{
    /// <summary>
    /// Font lists offered by the typographic editors and the options dialog, and the glyph sets of
    /// the special-symbol font that pendants, index marks and header ornaments are drawn with.
    /// </summary>
    public static class FontUtility
    {
        /// <summary>
        /// The special-symbol font. The GDI+ renderer draws the same contents with this family name.
        /// </summary>
        public static readonly FontFamily LorneTroFont = new FontFamily("宗谱特符");

        /// <summary>
        /// Chinese type sizes (初号 42 down to 八号 5) merged with the common point sizes, so the
        /// element defaults 6.5, 8 and 9 are all in the list.
        /// </summary>
        private static readonly double[] fontSizes =
        {
            5, 5.5, 6.5, 7.5, 8, 9, 10, 10.5, 11, 12, 14, 15, 16, 18, 20, 22, 24, 26, 28, 36, 42, 48, 72
        };

        /// <summary>
        /// Multiples of the font size; holds the element defaults 1.2 and 1.5.
        /// </summary>
        private static readonly double[] lineSpacings =
        {
            1, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9, 2, 2.5, 3
        };

        private static readonly double[] characterSpacings =
        {
            0.5, 0.8, 1, 1.2, 1.5, 2
        };

        /// <summary>
        /// The gap before an index mark is half its font size times this value, so 0 sets it
        /// right against the name.
        /// </summary>
        private static readonly double[] indexSpacings =
        {
            0, 0.5, 1, 1.5, 2, 2.5, 3
        };

        /// <summary>
        /// Pendant glyphs. Member.Pendant stores the code and the V10 upgrade maps its old flag
        /// index into this list, so new glyphs go at the end.
        /// </summary>
        private static readonly char[] pendants =
        {
            '○', '●', '◎', '△', '▲', '□', '■', '◇', '◆', '☆', '★', '※'
        };

        /// <summary>
        /// Opening and closing ornaments for header columns, in their vertical forms; a
        /// horizontal header turns them a quarter turn.
        /// </summary>
        private static readonly GlyphDescriptor[] glyphs =
        {
            new GlyphDescriptor('\uFE3B', '\uFE3C'), // ︻ ︼
            new GlyphDescriptor('\uFE17', '\uFE18'), // ︗ ︘
            new GlyphDescriptor('\uFE3D', '\uFE3E'), // ︽ ︾
            new GlyphDescriptor('\uFE3F', '\uFE40'), // ︿ ﹀
            new GlyphDescriptor('\uFE41', '\uFE42'), // ﹁ ﹂
            new GlyphDescriptor('\uFE43', '\uFE44'), // ﹃ ﹄
            new GlyphDescriptor('\uFE39', '\uFE3A'), // ︹ ︺
            new GlyphDescriptor('\uFE35', '\uFE36'), // ︵ ︶
            new GlyphDescriptor('\uFE37', '\uFE38'), // ︷ ︸
        };

        private static List<string> fontNames;

        public static IEnumerable<double> LineSpacingSource
        {
            get { return lineSpacings; }
        }

        public static IEnumerable<double> CharacterSpacingSource
        {
            get { return characterSpacings; }
        }

        public static IEnumerable<double> IndexSpacingSource
        {
            get { return indexSpacings; }
        }

        public static IEnumerable<double> GetFontSizes()
        {
            return fontSizes;
        }

        /// <summary>
        /// Installed font families by their Chinese name where the font has one, otherwise by
        /// their source name. The list is read once and kept.
        /// </summary>
        public static IEnumerable<string> GetFontNames()
        {
            if (fontNames == null)
            {
                var language = XmlLanguage.GetLanguage("zh-cn");
                var names = new List<string>();
                foreach (var family in Fonts.SystemFontFamilies)
                {
                    string name;
                    if (!family.FamilyNames.TryGetValue(language, out name))
                    {
                        name = family.Source;
                    }
                    names.Add(name);
                }
                fontNames = names.Distinct().OrderBy(x => x).ToList();
            }
            return fontNames;
        }

        public static IEnumerable<char> GetDefaultPendants()
        {
            return pendants;
        }

        /// <summary>
        /// A member may carry any of the pendant glyphs as its own.
        /// </summary>
        public static IEnumerable<char> GetMemberPendants()
        {
            return pendants;
        }

        public static IEnumerable<GlyphDescriptor> GetGlyphs()
        {
            return glyphs;
        }
    }
}
