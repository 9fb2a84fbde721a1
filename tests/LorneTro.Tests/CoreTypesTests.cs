/*
 * Checks the program's date and numeral helpers, its settings lists and its quick-input parser
 * through their public calls. LunarDate.FromOldVersion is run on fixed cases, then on every day of
 * 2020, and each result is turned back into a solar day through ChineseLunisolarCalendar.
 * FromNumeric, SolarDate, LunarDate and FormattedDate are compared against exact Chinese strings.
 * One test writes relationship and property lists as JSON into a temporary genealogy file and
 * reads them back in a fresh session. The last test runs MemberParser on one line of quick input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LorneTro.Data;
using LorneTro.Utils;
using LorneTro.ViewModels.Internal;
using Newtonsoft.Json;
using Xunit;

namespace LorneTro.Tests
{
    public class CoreTypesTests
    {
        // Version 1.0 files keep a lunar date as the solar day it falls on; the upgrade turns it
        // into lunar parts. Chinese New Year is the first day of the first lunar month.
        [Theory]
        [InlineData("1984:2:2:0:0", "1984:1:1::")]
        [InlineData("2024:2:10:8:30", "2024:1:1:8:30")]
        [InlineData("2020:5:23:0:0", "2020:闰4:1::")]  // 2020 has a leap fourth month
        public void OldLunarDateTurnsFromSolarDayToLunarParts(string old, string lunar)
        {
            // The old string is year:month:day:hour:minute. A zero hour and minute come back as
            // empty parts, so 1984:2:2:0:0 gives 1984:1:1::, while a time of 8:30 is kept.
            Assert.Equal(lunar, LunarDate.FromOldVersion(old));
        }

        // Every solar day of a year with a leap month maps to lunar parts that lead back to the
        // same day through the lunar calendar.
        [Fact]
        public void LunarPartsLeadBackToTheSolarDay()
        {
            const int year = 2020;
            var calendar = new ChineseLunisolarCalendar();
            for (var day = new DateTime(year, 1, 1); day.Year == year; day = day.AddDays(1))
            {
                // Each day is written in the old solar form at midnight. For the January days
                // before the lunar new year, parts[0] is the lunar year 2019, so the leap month is
                // looked up for that year and not for 2020.
                var parts = LunarDate.FromOldVersion(day.Year + ":" + day.Month + ":" + day.Day + ":0:0").Split(':');
                int lunarYear = int.Parse(parts[0]);
                bool isLeap = parts[1].StartsWith("闰");
                int month = int.Parse(parts[1].TrimStart('闰'));
                // GetLeapMonth gives 0 when the lunar year has no leap month. For lunar 2020 it
                // gives 5, so 闰4 maps to index 5, an ordinary fifth month maps to 6, and the
                // fourth month stays 4.
                int leapMonth = calendar.GetLeapMonth(lunarYear);
                // The calendar counts the leap month as the one after the month it repeats.
                int index = leapMonth > 0 && (isLeap || month >= leapMonth) ? month + 1 : month;
                Assert.Equal(isLeap, calendar.IsLeapMonth(lunarYear, index));
                // Both checks must hold on all 366 days of 2020: the leap flag agrees with the
                // calendar, and the parts lead back to the same midnight.
                Assert.Equal(day, calendar.ToDateTime(lunarYear, index, int.Parse(parts[2]), 0, 0, 0, 0));
            }
        }

        [Theory]
        [InlineData("1850:1:1:0:0")]  // before the lunar calendar's range
        [InlineData("1990:5:::")]     // no whole day
        public void OldLunarDateWithoutConvertibleDayStaysAsItIs(string old)
        {
            // Input that cannot be turned into a lunar day comes back exactly as given; it neither
            // throws nor comes back empty.
            Assert.Equal(old, LunarDate.FromOldVersion(old));
        }

        [Theory]
        [InlineData(0, "零")]
        [InlineData(10, "十")]
        [InlineData(15, "十五")]
        [InlineData(105, "一百零五")]
        [InlineData(110, "一百一十")]
        [InlineData(123, "一百二十三")]
        [InlineData(10005, "一万零五")]
        public void NumbersAreWrittenInChineseNumerals(int number, string text)
        {
            // The cases pin the numeral rules. Ten alone is 十, not 一十, but after a hundred the 一
            // stays (110 gives 一百一十). A skipped tens place gives 零 (105 gives 一百零五), and several
            // skipped places still give a single 零 (10005 gives 一万零五).
            Assert.Equal(text, number.FromNumeric());
        }

        [Fact]
        public void ChineseDatesSpellYearsByDigitAndOtherPartsAsNumbers()
        {
            var solar = new SolarDate();
            solar.SetValue("1990:10:25:12:5");
            // The year is written digit by digit, with 〇 for zero (1990 gives 一九九〇). Month, day,
            // hour and minute are written as numbers, so day 25 gives 二十五 and minute 5 gives 五分.
            Assert.Equal("公元一九九〇年十月二十五日十二时五分", solar.GetChineseValue());

            var lunar = new LunarDate();
            lunar.SetValue("2020:闰4:21::");
            // Lunar text follows lunar custom: a leap month takes 闰, day 21 is 廿一, the first month
            // is 正月, day ten takes 初 (初十), and day 30 stays 三十. The empty hour and minute leave no
            // 时 or 分.
            Assert.Equal("农历二〇二〇年闰四月廿一日", lunar.GetChineseValue());
            lunar.SetValue("1984:1:10::");
            Assert.Equal("农历一九八四年正月初十日", lunar.GetChineseValue());
            lunar.SetValue("1984:12:30::");
            Assert.Equal("农历一九八四年十二月三十日", lunar.GetChineseValue());
        }

        [Theory]
        [InlineData(DateFormat.Solar, "1990:5:3:8:30", "公元1990年5月3日8时30分")]
        [InlineData(DateFormat.Solar, "1990:5:::", "公元1990年5月")]
        [InlineData(DateFormat.Lunar, "2020:闰4:1::", "农历2020年闰4月1日")]
        [InlineData(DateFormat.Custom, "光绪三年冬", "光绪三年冬")]
        public void FormattedDateReadsStoredValueAndPrintsIt(DateFormat format, string stored, string printed)
        {
            var date = new FormattedDate();
            // GetValue returns the stored text untouched. GetFormattedValue prints Arabic numbers
            // after 公元 or 农历 and leaves out empty parts, so 1990:5::: prints only the year and
            // month. Custom text passes through as it is.
            date.SetValue(format, stored);
            Assert.Equal(format, date.Format);
            Assert.Equal(stored, date.GetValue());
            Assert.Equal(printed, date.GetFormattedValue());
        }

        [Fact]
        public void ClearedFormattedDateHasNoDate()
        {
            var date = new FormattedDate();
            var changes = 0;
            date.PropertyChanged += (sender, e) => changes++;
            date.SetValue(DateFormat.Solar, "1990:5:3::");
            // The handler only counts events, so this proves that SetValue raises PropertyChanged
            // at least once.
            Assert.NotEqual(0, changes);

            date.Clear();
            // Clear leaves five empty parts. Both a cleared date and an empty Custom text format
            // to null, not to an empty string.
            Assert.Equal("::::", date.GetValue());
            Assert.Null(date.GetFormattedValue());
            date.SetValue(DateFormat.Custom, "");
            Assert.Null(date.GetFormattedValue());
        }

        // PropertiesViewModel writes the lists with JsonConvert and DefaultSession reads them back.
        [Fact]
        public void SettingsItemListsSurviveTheGenealogyFile()
        {
            // Copies of the default lists get a changed alias, a disabled flag and an added custom
            // item, so the round trip covers Alias, IsDisabled and IsCustom as well as Name and
            // Value.
            var relationships = new List<SettingsItem<int>>(Consts.GetDefaultRelationships());
            relationships[0].Alias = "子";
            relationships[1].IsDisabled = true;
            relationships.Add(new SettingsItem<int>("承", 5) { IsCustom = true });
            var properties = new List<SettingsItem<string>>(Consts.GetDefaultProperties());
            properties[0].Value = "李氏宗谱";

            // A random name in the temp folder keeps test runs apart. The finally block deletes
            // the file after the using has disposed the database.
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zpx");
            try
            {
                using (var db = GenealogyDb.Create(fileName, false))
                {
                    using (var session = db.OpenSession())
                    {
                        // Nothing stored yet gives the built-in lists.
                        Assert.Equal(Consts.GetSpouseships().Select(x => x.Name), session.GetSpouseships().Select(x => x.Name));
                        // The lists are stored under the property keys that GetRelationships and
                        // GetProperties are expected to read below.
                        session.SetProperty("relationships", JsonConvert.SerializeObject(relationships));
                        session.SetProperty("properties", JsonConvert.SerializeObject(properties));
                    }
                    // A new session reads the lists back, and every field is compared in list
                    // order with what was written.
                    using (var session = db.OpenSession())
                    {
                        var read = session.GetRelationships().ToList();
                        Assert.Equal(relationships.Select(x => x.Name), read.Select(x => x.Name));
                        Assert.Equal(relationships.Select(x => x.Value), read.Select(x => x.Value));
                        Assert.Equal(relationships.Select(x => x.Alias), read.Select(x => x.Alias));
                        Assert.Equal(relationships.Select(x => x.IsDisabled), read.Select(x => x.IsDisabled));
                        Assert.Equal(relationships.Select(x => x.IsCustom), read.Select(x => x.IsCustom));
                        var readProperties = session.GetProperties().ToList();
                        Assert.Equal(properties.Select(x => x.Name), readProperties.Select(x => x.Name));
                        Assert.Equal(properties.Select(x => x.Value), readProperties.Select(x => x.Value));
                    }
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no test file is left behind.
                File.Delete(fileName);
            }
        }

        // The insert buttons put 【简介:】 at the caret, with no comma before it.
        [Fact]
        public void QuickInputKeepsTextWrittenRightBeforeABlock()
        {
            var tokens = MemberParser.Create()
                .SetSpouseshipNames(new Dictionary<int, string> { { 1, "娶" } })
                .SetRelationshipNames(new Dictionary<int, string> { { 1, "继" } })
                .Parse("张三，生于甲子【简介:好人】");
            // Parse returns three tokens: the name before the first comma, 生于甲子 as a birth date,
            // and the block's text after its colon as a description. So text written right before
            // 【 becomes its own token; it is neither dropped nor merged into the block.
            Assert.Collection(tokens,
                t => Assert.Equal("张三", Assert.IsType<PuMingToken>(t).Text),
                t => Assert.IsType<BirthDateToken>(t),
                t => Assert.Equal("好人", Assert.IsType<DescriptionToken>(t).Text));
        }
    }
}
