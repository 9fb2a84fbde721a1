/*
 * Holds a partial date and time as five independent strings (year, month, day, hours, minutes) and
 * raises PropertyChanged when any of them changes, so a view can bind to it. Static 1–31 and 1–12
 * lists feed pickers. GetValue serializes the parts into one colon-joined string and SetValue
 * reads such a string back. GetFormattedValue and GetChineseValue render the parts as text with
 * Chinese unit characters, using Arabic or Chinese numerals respectively, and both return null
 * when every part is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
namespace LorneTro.Utils
{
    public class SolarDate : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the check avoids invoking a null delegate.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The days list does not depend on Month, so 1 to 31 is offered for every month.
        /// </summary>
        private static readonly int[] days;

        private static readonly int[] months;

        /// <summary>
        /// Runs once per type, so every instance shares the same two arrays.
        /// </summary>
        static SolarDate()
        {

            List<int> tmpDays = new List<int>();
            for (int i = 1; i <= 31; i++)
            {
                tmpDays.Add(i);
            }
            days = tmpDays.ToArray();

            // A fresh list is needed because days already holds its own array from ToArray; only
            // the variable is reused.
            tmpDays = new List<int>();
            for (int i = 1; i <= 12; i++)
            {
                tmpDays.Add(i);
            }
            months = tmpDays.ToArray();
        }

        public virtual IEnumerable<int> Months
        {
            get
            {
                return months;
            }
        }

        public virtual IEnumerable<int> Days
        {
            get
            {
                return days;
            }
        }
        /// <summary>
        /// Each part is stored as free text, and no setter checks the text for range or digits.
        /// </summary>
        private string year;
        public virtual string Year
        {
            get { return year; }
            set
            {
                // Assigning the same value, including null to null, raises no PropertyChanged.
                if (year != value)
                {
                    year = value;
                    OnPropertyChanged("Year");
                }
            }
        }
        private string month;
        public virtual string Month
        {
            get { return month; }
            set
            {
                if (month != value)
                {
                    month = value;
                    OnPropertyChanged("Month");
                }
            }
        }
        private string day;
        public virtual string Day
        {
            get { return day; }
            set
            {
                if (day != value)
                {
                    day = value;
                    OnPropertyChanged("Day");
                }
            }
        }

        private string hours;
        public virtual string Hours
        {
            get { return hours; }
            set
            {
                if (hours != value)
                {
                    hours = value;
                    OnPropertyChanged("Hours");
                }
            }
        }

        private string minutes;

        public virtual string Minutes
        {
            get { return minutes; }
            set
            {
                if (minutes != value)
                {
                    minutes = value;
                    OnPropertyChanged("Minutes");
                }
            }
        }

        /// <summary>
        /// Null parts become empty segments. For example, year "1990" and month "3" with the rest
        /// null gives "1990:3:::".
        /// </summary>
        public virtual string GetValue()
        {
            return string.Format("{0}:{1}:{2}:{3}:{4}", year, month, day, hours, minutes);
        }


        public virtual string GetFormattedValue()
        {
            StringBuilder builder = new StringBuilder();
            // Each non-empty part is appended with its unit, and empty parts are skipped. For
            // example, year "1990", month "3" and day null give "1990年3月".
            if (!string.IsNullOrEmpty(year))
            {
                builder.Append(year);
                builder.Append('年');
            }
            if (!string.IsNullOrEmpty(month))
            {
                builder.Append(month);
                builder.Append('月');
            }
            if (!string.IsNullOrEmpty(day))
            {
                builder.Append(day);
                builder.Append('日');
            }
            if (!string.IsNullOrEmpty(hours))
            {
                builder.Append(hours);
                builder.Append('时');
            }
            if (!string.IsNullOrEmpty(minutes))
            {
                builder.Append(minutes);
                builder.Append('分');
            }
            if (builder.Length > 0)
            {
                // The "公元" prefix is added only when a year is present, so month "3" and day "5"
                // alone give "3月5日".
                if (!string.IsNullOrEmpty(year))
                {
                    return "公元" + builder.ToString();
                }
                return builder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Matches each run of ASCII digits; any other characters in a part are left unchanged by
        /// Replace.
        /// </summary>
        static readonly Regex numberRegex = new Regex("(0|1|2|3|4|5|6|7|8|9)+");

        /// <summary>
        /// Parses the whole digit run as one number. A run beyond int range makes int.Parse throw
        /// OverflowException.
        /// </summary>
        private string MatchInt(Match match)
        {
            return StringUtility.FromNumeric(int.Parse(match.Value));
        }

        /// <summary>
        /// Indexed by digit value, so index 0 gives '〇' and index 9 gives '九'.
        /// </summary>
        static readonly char[] numbers = new char[] { '〇', '一', '二', '三', '四', '五', '六', '七', '八', '九' };

        /// <summary>
        /// Converts the run digit by digit rather than as a number, so "1990" becomes "一九九〇".
        /// </summary>
        private string MatchAny(Match match)
        {
            string value = match.Value;
            char[] values = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                int index = int.Parse(value[i].ToString());
                values[i] = numbers[index];
            }
            return new string(values);
        }

        public virtual string GetChineseValue()
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(year))
            {

                // The year is spelled digit by digit through MatchAny, while the other parts go
                // through MatchInt as whole numbers.
                var value = numberRegex.Replace(year, MatchAny);
                builder.Append(value);
                builder.Append('年');
            }
            if (!string.IsNullOrEmpty(month))
            {

                var value = numberRegex.Replace(month, MatchInt);
                builder.Append(value);
                builder.Append('月');
            }
            if (!string.IsNullOrEmpty(day))
            {

                var value = numberRegex.Replace(day, MatchInt);
                builder.Append(value);
                builder.Append('日');
            }
            if (!string.IsNullOrEmpty(hours))
            {

                var value = numberRegex.Replace(hours, MatchInt);
                builder.Append(value);
                builder.Append('时');
            }
            if (!string.IsNullOrEmpty(minutes))
            {

                var value = numberRegex.Replace(minutes, MatchInt);
                builder.Append(value);
                builder.Append('分');
            }
            if (builder.Length > 0)
            {
                if (!string.IsNullOrEmpty(year))
                {
                    return "公元" + builder.ToString();
                }
                return builder.ToString();
            }
            return null;
        }

        public virtual void SetValue(string value)
        {
            // Null or empty input leaves every part as it was.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            // Only the first five segments are read; any extra segments are ignored.
            var values = value.Split(':');
            // A segment of "0" is skipped and does not clear the part. An empty segment, as
            // GetValue writes for a null part, is assigned as "". Call Clear first to replace all
            // parts.
            if (values.Length > 0 && values[0] != "0")
            {
                Year = values[0];
            }
            if (values.Length > 1 && values[1] != "0")
            {
                Month = values[1];
            }
            if (values.Length > 2 && values[2] != "0")
            {
                Day = values[2];
            }
            if (values.Length > 3 && values[3] != "0")
            {
                Hours = values[3];
            }
            if (values.Length > 4 && values[4] != "0")
            {
                Minutes = values[4];
            }
        }

        public virtual void Clear()
        {
            // Each part that was not already null raises its own PropertyChanged.
            Year = null;
            Month = null;
            Day = null;
            Hours = null;
            Minutes = null;
        }
    }
}
