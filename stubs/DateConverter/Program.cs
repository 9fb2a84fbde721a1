// Stand-in for 中西纪元换算.exe, the Chinese-era / Western-year converter that
// ShellController.DateConverter starts from the program's Tools folder. That tool is a separate
// program outside this code; this one does only the plain job: a Gregorian year to its 干支
// (sexagenary) year, and a 干支 name back to the Gregorian years that bear it.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DateConverter
{
    public static class GanZhi
    {
        const string Stems = "甲乙丙丁戊己庚辛壬癸";
        const string Branches = "子丑寅卯辰巳午未申酉戌亥";

        // AD 4 was a 甲子 year, the first of a sixty-year cycle; e.g. 1984 is 甲子, 2024 is 甲辰.
        public static string FromYear(int year)
        {
            int i = ((year - 4) % 60 + 60) % 60;
            return Stems[i % 10].ToString() + Branches[i % 12];
        }

        // The years AD 1 to 2100 that bear the name; none when it is not one of the sixty.
        public static int[] ToYears(string name)
        {
            return Enumerable.Range(1, 2100).Where(y => FromYear(y) == name).ToArray();
        }

        public static string Convert(string input)
        {
            var text = (input ?? "").Trim().TrimEnd('年');
            if (text.StartsWith("公元")) text = text.Substring(2);
            if (int.TryParse(text, out var year))
                return year >= 1 ? $"公元{year}年为{FromYear(year)}年" : "请输入公元1年以后的年份";
            var years = ToYears(text);
            return years.Length > 0 ? $"{text}年（公元1—2100年）：" + string.Join("、", years)
                                    : "请输入公元年份（如 1984）或干支（如 甲子）";
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "中西纪元换算（替代程序）", ClientSize = new Size(460, 220), StartPosition = FormStartPosition.CenterScreen };
            var note = new Label { Text = "公元年份 ↔ 干支纪年。此为替代原中西纪元换算工具的简易程序。", AutoSize = true, Location = new Point(12, 12) };
            var input = new TextBox { Location = new Point(12, 40), Width = 340 };
            var button = new Button { Text = "换算", Location = new Point(362, 38), Width = 86 };
            var output = new TextBox { Location = new Point(12, 74), Size = new Size(436, 134), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            button.Click += (s, e) => output.Text = GanZhi.Convert(input.Text);
            form.Controls.AddRange(new Control[] { note, input, button, output });
            form.AcceptButton = button;
            Application.Run(form);
        }
    }
}
