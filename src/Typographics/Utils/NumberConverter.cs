/*
 * Converts integers to Chinese numeral strings. The short form maps each digit on its own. The
 * long form uses a table of 廿 forms for 21 to 29 and StringUtility.FromNumeric for everything
 * else.
 */
using System.Collections.Generic;
using LorneTro.Utils;

namespace LorneTro.Typographics.Utils
{
    internal static class NumberConverter 
    {
        static readonly Dictionary<char, char> map;
        static readonly string[] numbersStartWithTweenty;

        static NumberConverter()
        {
            map = new Dictionary<char, char>();
            numbersStartWithTweenty = new[]
            {
                "廿一", "廿二", "廿三", "廿四", "廿五", "廿六", "廿七", "廿八", "廿九"
            };
            map.Add('1', '一');
            map.Add('2', '二');
            map.Add('3', '三');
            map.Add('4', '四');
            map.Add('5', '五');
            map.Add('6', '六');
            map.Add('7', '七');
            map.Add('8', '八');
            map.Add('9', '九');
            map.Add('0', '〇');
        }

        public static string ToLongHan(int value)
        {
			// Only 21 to 29 use the table: 23 gives index 2, which is "廿三".
			if (value > 20 && value < 30) {
				var index = value - 21;
				return numbersStartWithTweenty[index];
			}
			return StringUtility.FromNumeric(value);
		}

        public static string ToShortHan(int value)
        {
            string s = value.ToString();
            var chars = new char[s.Length];
            // Each decimal digit is mapped on its own, so 105 gives "一〇五". A minus sign has no
            // entry in map, so negative input makes the dictionary indexer throw
            // KeyNotFoundException.
            for (int i = 0; i < chars.Length; i++)
            {
                char c = s[i];
                c = map[c];
                chars[i] = c;
            }
            return new string(chars);
        }
    }
}
