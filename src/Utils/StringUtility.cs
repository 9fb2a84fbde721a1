using System.Net;
using System.Text;

namespace LorneTro.Utils
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringUtility
    {
        static readonly char[] digits = new char[] { '零', '一', '二', '三', '四', '五', '六', '七', '八', '九' };

        // 十、百、千 inside a group of four digits
        static readonly string[] units = new string[] { "", "十", "百", "千" };

        // the place values of 十、百、千
        static readonly int[] powers = new int[] { 1, 10, 100, 1000 };

        // 万、亿 after each group of four digits
        static readonly string[] groupUnits = new string[] { "", "万", "亿" };

        /// <summary>
        /// Writes a number in Chinese numerals with place words: 0 gives "零", 10 gives "十", 15 gives
        /// "十五", 105 gives "一百零五", 110 gives "一百一十" and 10005 gives "一万零五". Zeros inside the
        /// number are read once as "零"; a leading "一十" is read as "十".
        /// </summary>
        public static string FromNumeric(this int value)
        {
            if (value == 0)
            {
                return digits[0].ToString();
            }
            long number = value;
            var builder = new StringBuilder();
            if (number < 0)
            {
                builder.Append('负');
                number = -number;
            }
            int start = builder.Length;
            var groups = new System.Collections.Generic.List<int>();
            while (number > 0)
            {
                groups.Add((int)(number % 10000));
                number /= 10000;
            }
            bool zero = false;
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                int part = groups[g];
                if (part == 0)
                {
                    zero = true;
                    continue;
                }
                // A group after a written one reads "零" when zeros stand between them.
                if (builder.Length > start && (zero || part < 1000))
                {
                    builder.Append(digits[0]);
                }
                AppendGroup(builder, part);
                builder.Append(groupUnits[g]);
                zero = false;
            }
            if (builder.Length - start > 1 && builder[start] == '一' && builder[start + 1] == '十')
            {
                builder.Remove(start, 1);
            }
            return builder.ToString();
        }

        // Writes 1 to 9999 with 十、百、千; zeros between digits read as one "零", trailing zeros are dropped.
        private static void AppendGroup(StringBuilder builder, int part)
        {
            bool zero = false;
            bool written = false;
            for (int i = 3; i >= 0; i--)
            {
                int digit = part / powers[i] % 10;
                if (digit == 0)
                {
                    zero = written;
                    continue;
                }
                if (zero)
                {
                    builder.Append(digits[0]);
                    zero = false;
                }
                builder.Append(digits[digit]);
                builder.Append(units[i]);
                written = true;
            }
        }

        /// <summary>
        /// Turns character references back into characters, so a rare character kept as
        /// "&amp;#x2A6A5;" prints as itself. Text without references comes back unchanged, null stays
        /// null.
        /// </summary>
        public static string Unescape(this string value)
        {
            return WebUtility.HtmlDecode(value);
        }
    }
}
