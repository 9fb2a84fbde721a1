/*
 * Rewrites era-style year mentions in Chinese text so they also carry the Gregorian year and the
 * sexagenary year name. AnnalsTable builds one row per Gregorian year from 1368 to 2059 out of
 * hard-coded era spans, and is shared through Instance. It computes each year's stem-branch pair
 * with ChineseCalendar and indexes the rows two ways: by era-year text, and by era name plus
 * stem-branch pair. DescriptionUtility's static constructor turns the table's era names into one
 * regex. CheckDate then replaces each match through those indexes, and the two-argument overload
 * also reports whether the text contains a death word.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LorneTro.Utils
{
    /// <summary>
    /// 年表
    /// </summary>
    public class Annal
    {
        /// <summary>
        /// 公元
        /// </summary>
        public int 公元 { get; set; }
        /// <summary>
        /// 干支
        /// </summary>
        public string 干支 { get; set; }
        /// <summary>
        /// 朝代
        /// </summary>
        public string 朝代 { get; set; }
        /// <summary>
        /// 年号
        /// </summary>
        public string 年号 { get; set; }
    }
    /// <summary>
    /// 公历年朝代年号列表
    /// </summary>
    public class AnnalsCollection : System.Collections.ObjectModel.Collection<Annal>
    {
    }
    /// <summary>
    /// 年表
    /// </summary>
    public class AnnalsTable
    {
        /// <summary>
        /// Lazily created shared table. The constructor also stores itself here, so the most
        /// recently constructed table is the one Instance returns.
        /// </summary>
        private static AnnalsTable instance;
        /// <summary>
        /// 实例
        /// </summary>
        public static AnnalsTable Instance
        {
            get { return instance ?? (instance = new AnnalsTable()); }
        }
        /// <summary>
        /// 年表集合
        /// </summary>
        public AnnalsCollection Annals = new AnnalsCollection();
        /// <summary>
        /// 代码集合
        /// </summary>
        private List<string> codes = new List<string>();
        /// <summary>
        /// 年号映射
        /// </summary>
        private Dictionary<string, Annal> map = new Dictionary<string, Annal>();
        /// <summary>
        /// 干支映射
        /// </summary>
        private Dictionary<string, Annal> ganzhi = new Dictionary<string, Annal>();
        /// <summary>
        /// 年码集合
        /// </summary>
        public List<string> Codes
        {
            // Era names in the order the constructor adds them, one per AddEra call with a
            // non-empty name, so Ming and Qing names both appear and the list has 31 entries. The
            // live list is returned, not a copy.
            get { return this.codes; }
        }
        /// <summary>
        /// 获取年份对应朝代年号
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Annal GetAnnal(string code)
        {
            // Exact lookup by the era-year text AddEra built: the era name plus converted year
            // index plus 年, or 公元<year>年 from 1949 on. Unknown text gives null.
            Annal value = null;
            bool found = map.TryGetValue(code, out value);
            if (found)
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// 获取年份对应朝代年号
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Annal GetByGanzhi(string code)
        {
            // Lookup by era name directly followed by the stem-branch pair, or the bare pair from
            // 1949 on. When an era spans more than 60 years the pair repeats and the first year
            // wins. For example, 康熙 1662 and 1722 are both 壬寅, and the key resolves to 1662.
            Annal value = null;
            bool found = ganzhi.TryGetValue(code, out value);
            if (found)
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public AnnalsTable()
        {
            // Ming and Qing overlap from 1616 to 1644, so Annals holds two rows for each of those
            // Gregorian years. The lookup keys stay distinct because they begin with the era name.
            AddEra(1368, 1398, "明朝", "洪武");
            AddEra(1399, 1402, "明朝", "建文");
            AddEra(1403, 1424, "明朝", "永乐");
            AddEra(1425, 1425, "明朝", "洪熙");
            AddEra(1426, 1435, "明朝", "宣德");
            AddEra(1436, 1449, "明朝", "正统");
            AddEra(1450, 1456, "明朝", "景泰");
            AddEra(1457, 1464, "明朝", "天顺");
            AddEra(1465, 1487, "明朝", "成化");
            AddEra(1488, 1505, "明朝", "弘治");
            AddEra(1506, 1521, "明朝", "正德");
            AddEra(1522, 1566, "明朝", "嘉靖");
            AddEra(1567, 1572, "明朝", "隆庆");
            AddEra(1573, 1619, "明朝", "万历");
            AddEra(1620, 1620, "明朝", "泰昌");
            AddEra(1621, 1627, "明朝", "天启");
            AddEra(1628, 1644, "明朝", "崇祯");
            AddEra(1616, 1626, "清朝", "天命");
            AddEra(1627, 1635, "清朝", "天聪");
            AddEra(1636, 1643, "清朝", "崇德");
            AddEra(1644, 1661, "清朝", "顺治");
            AddEra(1662, 1722, "清朝", "康熙");
            AddEra(1723, 1735, "清朝", "雍正");
            AddEra(1736, 1795, "清朝", "乾隆");
            AddEra(1796, 1820, "清朝", "嘉庆");
            AddEra(1821, 1850, "清朝", "道光");
            AddEra(1851, 1861, "清朝", "咸丰");
            AddEra(1862, 1874, "清朝", "同治");
            AddEra(1875, 1908, "清朝", "光绪");
            AddEra(1909, 1911, "清朝", "宣统");
            AddEra(1912, 1948, "民国", "民国");
            // The last span has an empty era name. It adds no regex alternative, its rows are
            // keyed as 公元<year>年, and its stem-branch keys are the bare pair with the first year
            // kept.
            AddEra(1949, 2059, "共和", "");
            instance = this;
        }
        /// <summary>
        /// 功能函数
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="chaodai"></param>
        /// <param name="nianhao"></param>
        private void AddEra(int start, int end, string chaodai, string nianhao)
        {
            if (!string.IsNullOrEmpty(nianhao))
            {
                codes.Add(nianhao);
            }
            
            // Zero-based position within the era. Its digit string is what
            // NumChineseConvert.Convert turns into the year number of the era-year text.
            int yearIndex = 0;
            for (int i = start; i <= end; i++)
            {
                ChineseCalendar objDate = new ChineseCalendar(i);
                Annal ann = new Annal();
                ann.公元 = i;
                ann.朝代 = chaodai;
                ann.年号 = i >= 1949 ? ("公元" + i + "年") : (nianhao + NumChineseConvert.Convert(yearIndex.ToString()) + "年");
                ann.干支 = objDate.LunarYearSexagenary;
                Annals.Add(ann);
                // Dictionary.Add throws on a repeated key, so era-year texts must stay unique
                // across all spans.
                map.Add(ann.年号, ann);
                var key = nianhao + ann.干支;
                if (!ganzhi.ContainsKey(key))
                {
                    ganzhi.Add(key, ann);
                }
                
                yearIndex++;
            }
        }
    }
    /// <summary>
    /// 中国历法工具
    /// </summary>
    class ChineseCalendar
    {
        /// <summary>
        /// 天干
        /// </summary>
        public const string CelestialStem = "甲乙丙丁戊己庚辛壬癸";
        /// <summary>
        /// 地支
        /// </summary>
        public const string TerrestrialBranch = "子丑寅卯辰巳午未申酉戌亥";
        /// <summary>
        /// 年干支日历
        /// </summary>
        private string m_LunarYearSexagenary;
        /// <summary>
        /// 年生肖日历
        /// </summary>
        private string m_LunarYearAnimal;
        /// <summary>
        /// 公历日期
        /// </summary>
        private DateTime m_SolarDate;
        /// <summary>
        /// Year number the stem-branch formula reads. It is set directly by the int constructor or
        /// derived from m_SolarDate through ChineseLunisolarCalendar.GetYear.
        /// </summary>
        private int m_LunarYear;
        /// <summary>
        /// 当前农历日期
        /// </summary>
        public ChineseCalendar()
            : this(DateTime.Now.Date)
        {
        }
        /// <summary>
        /// 通过阴历年构造
        /// </summary>
        /// <param name="year"></param>
        public ChineseCalendar(int year)
        {
            // Only the year is stored; m_SolarDate stays at its default value.
            m_LunarYear = year;
        }
        /// <summary>
        /// 通过公历日期构造
        /// </summary>
        /// <param name="date">公历日期</param>
        public ChineseCalendar(DateTime date)
        {
            m_SolarDate = date;
            LoadFromSolarDate();
        }

        /// <summary>
        /// One calendar instance shared by every ChineseCalendar object, used only to derive the
        /// year from a solar date.
        /// </summary>
        private static System.Globalization.ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();
        /// <summary>
        /// 农历年
        /// </summary>
        public int LunarYear
        {
            get { return m_LunarYear; }
        }
        /// <summary>
        /// 公历日期
        /// </summary>
        public DateTime SolarDate
        {
            get { return m_SolarDate; }
            set
            {
                // Assigning the same date skips the reload, so the cached strings survive.
                if (m_SolarDate.Equals(value))
                {
                    return;
                }
                m_SolarDate = value;
                LoadFromSolarDate();
            }
        }
        /// <summary>
        /// 通过公历日期加载农历
        /// </summary>
        private void LoadFromSolarDate()
        {
            // Clearing the cached strings makes LunarYearSexagenary recompute from the new year.
            this.m_LunarYearSexagenary = null;
            this.m_LunarYearAnimal = null;
            m_LunarYear = calendar.GetYear(m_SolarDate);
        }
        /// <summary>
        /// 农历年干支
        /// </summary>
        public string LunarYearSexagenary
        {
            get
            {
                // Computed on first read and cached until LoadFromSolarDate clears it.
                if (string.IsNullOrEmpty(m_LunarYearSexagenary))
                {
                    int tian = m_LunarYear;
                    // The stem index is (year - 3) mod 10 and the branch index is (year - 3) mod
                    // 12, with a result of 0 mapping to the last character. For 1984: 1981 % 10 =
                    // 1 gives 甲 and 1981 % 12 = 1 gives 子, so 甲子. For 2023: 2020 % 10 = 0 gives 癸
                    // and 2020 % 12 = 4 gives 卯, so 癸卯.
                    m_LunarYearSexagenary = CelestialStem.Substring(((tian - 3) % 10) == 0 ? 9 : (tian - 3) % 10 - 1, 1) + TerrestrialBranch.Substring(((tian - 3) % 12) == 0 ? 11 : (tian - 3) % 12 - 1, 1);
                }
                return m_LunarYearSexagenary;
            }
        }
    }

    
    /// <summary>
    /// 说明工具类: 里面的日期格式化
    /// </summary>
    static class DescriptionUtility
    {
        /// <summary>
        /// Number characters accepted before 年 in a match; 元 is included so first-year forms also
        /// match.
        /// </summary>
        static readonly string[] digits = new string[] { "元", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };
        /// <summary>
        /// Static field initializers run before the static constructor body, so the table exists
        /// before its codes are read there.
        /// </summary>
        static readonly AnnalsTable table = AnnalsTable.Instance;
        static readonly Regex regex;
        static readonly Regex deadRegex;
        /// <summary>
        /// 静态初始化
        /// </summary>
        static DescriptionUtility()
        {
            string[] im = table.Codes.ToArray();
            // One era name, then optionally number characters plus 年, then optionally a
            // parenthesised Arabic number, then optionally two stem/branch characters. So 康熙壬寅, a
            // bare era-year text, or an already annotated era-year(1662)壬寅 each match as one unit.
            regex = new Regex("(" + string.Join("|", im) + ")"
                + "((" + string.Join("|", digits) + ")+年)?(\\([0-9]+\\))?((甲|乙|丙|丁|戊|己|庚|辛|壬|癸|子|丑|寅|卯|辰|巳|午|未|申|酉|戌|亥)(甲|乙|丙|丁|戊|己|庚|辛|壬|癸|子|丑|寅|卯|辰|巳|午|未|申|酉|戌|亥))?");

            // Words for death or burial; one occurring anywhere in the text is what IsDead
            // reports.
            deadRegex = new Regex("殁|葬|卒|去逝");
        }
        /// <summary>
        /// 检查日期(公元日期) 源为朝代日期
        /// </summary>
        /// <param name="desc"></param>
        public static string CheckDate(string desc)
        {
            if (string.IsNullOrEmpty(desc))
            {
                return desc;
            }
            // Any exception during replacement returns the input unchanged.
            try
            {
                return regex.Replace(desc, new MatchEvaluator((Match m) =>
                    {
                        var v = m.Value;
                        // A match that already holds a parenthesised year is left alone, so
                        // running CheckDate on its own output adds no second year.
                        if (v.IndexOf('(') < 0)
                        {
                            Annal an;
                            // First the whole match is tried as an era-year key, which covers era
                            // plus number plus 年 with no trailing pair.
                            if (v.EndsWith("年"))
                            {
                                an = table.GetAnnal(v);
                                if (an != null)
                                {
                                    return an.年号 + "(" + an.公元 + ")" + an.干支;
                                }
                            }
                            // A longer match is read as ending in a stem-branch pair, and dropping
                            // the last two characters leaves the era-year key. The output uses the
                            // table's pair, not the one written.
                            if (v.Length > 4)
                            {
                                an = table.GetAnnal(v.Substring(0, v.Length - 2));
                                if (an != null)
                                {
                                    return an.年号 + "(" + an.公元 + ")" + an.干支;
                                }
                            }
                            else if (v.Length == 4)
                            {
                                // A four-character match is read as a two-character era plus a
                                // pair and resolved through the stem-branch index, which gives the
                                // first year of that era with that pair.
                                an = table.GetByGanzhi(v);
                                if (an != null)
                                {
                                    return an.年号 + "(" + an.公元 + ")" + an.干支;
                                }
                            }
                            
                        }
                        // Anything unresolved is kept verbatim.
                        return v;
                    }));
                }
            catch (Exception)
            {
                return desc;
            }
        }
        /// <summary>
        /// 检查日期(公元日期) 源为朝代日期
        /// </summary>
        /// <param name="desc"></param>
        public static string CheckDate(string desc, out bool isDead)
        {
            isDead = false;
            if (string.IsNullOrEmpty(desc))
            {
                return desc;
            }
            // A fresh executor for each call, because the death flag lives on the instance.
            var executor = new DateCheckExecutor();
            string result = executor.Eval(desc);
            // Stays false when nothing matches the era regex, even if a death word is present,
            // because the flag is only set inside the match callback.
            isDead = executor.IsDead;
            return result;
        }
        /// <summary>
        /// 确认是否包含死亡信息
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static bool ContainsDeadInfo(string desc)
        {
            // Regex.IsMatch throws ArgumentNullException on null, so callers must pass a string.
            return deadRegex.IsMatch(desc);
        }

        class DateCheckExecutor
        {
            /// <summary>
            /// 是否包含死亡信息
            /// </summary>
            private bool isDead;
            public string Eval(string desc)
            {
                // The method-group conversion binds the private Eval(Match) overload, which runs
                // once per match from left to right.
                return regex.Replace(desc, new MatchEvaluator(Eval));
            }
            /// <summary>
            /// 获取是否包含死亡信息
            /// </summary>
            public bool IsDead
            {
                get { return isDead; }
            }
            /// <summary>
            /// 处理年号日期
            /// </summary>
            /// <param name="m"></param>
            /// <returns></returns>
            private string Eval(Match m)
            {
                // isDead is set when the whole text contains a death word and at least one era
                // date matches.
                isDead = deadRegex.IsMatch(m.Result("$_"));

                // With a parenthesis, the text before it is the key. The written number and any
                // pair after it are replaced by the table's year and pair. Index 0 cannot occur,
                // since every match starts with an era name.
                var index = m.Value.IndexOf('(');
                if (index > 0)
                {
                    // The text before the parenthesis, starting with the era name, is the era
                    // year used for the lookup.
                    var substring = m.Value.Substring(0, index);
                    var annal = table.GetAnnal(substring);
                    if (annal != null)
                    {
                        var year = annal.公元;
                        return string.Format("{0}({1}){2}", substring, year, annal.干支);
                    }
                }
                else
                {
                    // Without a parenthesis the whole match is the key, so a match ending in a
                    // pair, or a bare era name, finds nothing and is returned unchanged. Unlike
                    // CheckDate(string), there is no pair-stripping or stem-branch fallback here.
                    var substring = m.Value;
                    var annal = table.GetAnnal(substring);
                    if (annal != null)
                    {
                        var year = annal.公元;
                        return string.Format("{0}({1}){2}", substring, year, annal.干支);
                    }
                }

                return m.Value;
            }
        }
    }
}
