/*
 * Converts a one- or two-digit numeric string to Chinese numerals, shifting the number up by one.
 * A single "0" is written as "元". Any other length yields an empty string, and non-digits make
 * int.Parse throw.
 */
using System;

namespace LorneTro.Utils
{
    class NumChineseConvert
    {
        /// <summary>
        /// Index 0 is "元" and indexes 1 to 10 hold the numerals one to ten, so reading a digit d as
        /// d+1 picks the next numeral.
        /// </summary>
        static readonly String[] NumChineseCharacter = new String[] { "元", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };
        public static String Convert(String Num)
        {
            String NumResult = "";

            if (Num.Length == 1)
            {
                NumResult = ConvertOneDigit(Num);
            }
            else if (Num.Length == 2)
            {
                // Two digits are raised by one and then written digit by digit, so "10" becomes 11
                // and then "一一".
                Num = (int.Parse(Num) + 1).ToString();
                NumResult = ConvertDigits(Num);
                NumResult = ToTensForm(NumResult);
            }
            return NumResult;
        }
        private static String ToTensForm(String Num)
        {
            String NumResult = "";
            String temp = "";
            String firstChar = Num.Substring(0, 1);
            // For "一一" there is no "元" to drop, so temp becomes "一十一", and the leading "一" is cut
            // to give "十一". "19" becomes "二元", loses the "元" and gives "二十".
            if (firstChar != "元")
            {
                NumResult = Num.Replace("元", "");
                if (NumResult.Length == 1)
                {
                    temp = NumResult.Substring(0, 1) + "十";
                }
                else
                {
                    temp = NumResult.Substring(0, 1) + "十";
                    temp += NumResult.Substring(1, 1);
                }

                if (firstChar == "一")
                {
                    temp = temp.Substring(1);
                }
            }
            else
            {
                temp += Num;
            }
            return temp;
        }
        private static String ConvertOneDigit(String Num)
        {

            String NumResult = "";
            if (Num == "0")
            {
                NumResult = NumChineseCharacter[int.Parse(Num.Substring(0, 1))];

            }
            else
            {
                // Any digit except 0 moves up one, so "3" gives "四".
                NumResult = NumChineseCharacter[int.Parse(Num) + 1];
            }
            return NumResult;
        }
        private static String ConvertDigits(String Num)
        {
            String NumResult = "";
            for (int i = 0; i < Num.Length; i++)
            {
                // Each digit picks its character directly, so a 0 digit becomes "元".
                NumResult += NumChineseCharacter[int.Parse(Num.Substring(i, 1))];
            }
            return NumResult;
        }
    }
}
