using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using LorneTro.Typographics.Utils;

namespace LorneTro.Utils
{
    /// <summary>
    /// A date in the Chinese lunar calendar, typed in and stored as separate text parts in the same
    /// "year:month:day:hours:minutes" shape as SolarDate. The year is the lunar year by its number,
    /// and a leap month is written with "闰" before the month, as in "闰4".
    /// </summary>
    public class LunarDate : SolarDate
    {
        static readonly ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();

        static readonly Regex numberRegex = new Regex("(0|1|2|3|4|5|6|7|8|9)+");

        static readonly char[] numbers = new char[] { '〇', '一', '二', '三', '四', '五', '六', '七', '八', '九' };

        /// <summary>
        /// Each non-empty part is followed by its unit, with the "农历" prefix whenever any part is
        /// present. Returns null when every part is empty. For example, year "1984", month "闰4" and
        /// day "1" give "农历1984年闰4月1日".
        /// </summary>
        public override string GetFormattedValue()
        {
            StringBuilder builder = new StringBuilder();
            Append(builder, Year, '年');
            Append(builder, Month, '月');
            Append(builder, Day, '日');
            Append(builder, Hours, '时');
            Append(builder, Minutes, '分');
            if (builder.Length > 0)
            {
                return "农历" + builder.ToString();
            }
            return null;
        }

        /// <summary>
        /// The year is spelled digit by digit, the month by its lunar name (1 is 正) and the day as
        /// 初一 to 初十, 十一 to 二十, 廿一 to 廿九 and 三十; hours and minutes are whole numbers.
        /// For example, year "1984", month "1" and day "1" give "农历一九八四年正月初一日".
        /// </summary>
        public override string GetChineseValue()
        {
            StringBuilder builder = new StringBuilder();
            Append(builder, ToChinese(Year, m => MatchAny(m.Value)), '年');
            Append(builder, ToChinese(Month, m => MonthName(int.Parse(m.Value))), '月');
            Append(builder, ToChinese(Day, m => DayName(int.Parse(m.Value))), '日');
            Append(builder, ToChinese(Hours, m => StringUtility.FromNumeric(int.Parse(m.Value))), '时');
            Append(builder, ToChinese(Minutes, m => StringUtility.FromNumeric(int.Parse(m.Value))), '分');
            if (builder.Length > 0)
            {
                return "农历" + builder.ToString();
            }
            return null;
        }

        private static void Append(StringBuilder builder, string part, char unit)
        {
            if (!string.IsNullOrEmpty(part))
            {
                builder.Append(part);
                builder.Append(unit);
            }
        }

        private static string ToChinese(string part, MatchEvaluator evaluator)
        {
            if (string.IsNullOrEmpty(part))
            {
                return part;
            }
            return numberRegex.Replace(part, evaluator);
        }

        // "1984" gives "一九八四"
        private static string MatchAny(string value)
        {
            char[] values = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                values[i] = numbers[value[i] - '0'];
            }
            return new string(values);
        }

        private static string MonthName(int month)
        {
            return month == 1 ? "正" : StringUtility.FromNumeric(month);
        }

        private static string DayName(int day)
        {
            return day <= 10 ? "初" + StringUtility.FromNumeric(day) : NumberConverter.ToLongHan(day);
        }

        /// <summary>
        /// Version 1.0 files kept lunar dates as the solar day they fall on, "year:month:day:hours:
        /// minutes". The day is turned into its lunar year, month and day; hours and minutes are
        /// kept, "0" leaving them empty. A value without a whole solar day, or one outside the
        /// lunar calendar's range (1901 to 2100), comes back unchanged. For example, "1984:2:2:0:0"
        /// gives "1984:1:1::".
        /// </summary>
        public static string FromOldVersion(string value)
        {
            var parts = value.Split(':');
            DateTime date;
            if (parts.Length < 3
                || !DateTime.TryParseExact(parts[0] + "-" + parts[1] + "-" + parts[2], "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || date < calendar.MinSupportedDateTime || date > calendar.MaxSupportedDateTime)
            {
                return value;
            }
            int year = calendar.GetYear(date);
            int month = calendar.GetMonth(date);
            // Months are counted 1 to 13 in a leap year, the leap month right after the month it
            // repeats: with a leap fourth month, 5 is 闰四月 and 6 is 五月.
            int leapMonth = calendar.GetLeapMonth(year);
            var lunar = new LunarDate();
            lunar.SetValue(value);
            lunar.Year = year.ToString();
            if (leapMonth > 0 && month >= leapMonth)
            {
                lunar.Month = (month == leapMonth ? "闰" : "") + (month - 1);
            }
            else
            {
                lunar.Month = month.ToString();
            }
            lunar.Day = calendar.GetDayOfMonth(date).ToString();
            return lunar.GetValue();
        }
    }
}
