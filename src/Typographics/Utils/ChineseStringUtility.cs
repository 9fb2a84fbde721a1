using System;
using System.Runtime.InteropServices;

namespace LorneTro.Typographics.Utils
{
    /// <summary>
    /// 中文字符串工具
    /// </summary>
    internal static class ChineseStringUtility
    {
        const uint LCMAP_TRADITIONAL_CHINESE = 0x04000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int LCMapStringEx(string lpLocaleName, uint dwMapFlags, string lpSrcStr, int cchSrc,
            [Out] char[] lpDestStr, int cchDest, IntPtr lpVersionInformation, IntPtr lpReserved, IntPtr sortHandle);

        /// <summary>
        /// Simplified to traditional characters through the Windows mapping tables, character for
        /// character, so the length stays the same. The text comes back unchanged if Windows cannot
        /// map it.
        /// </summary>
        public static string ToTraditional(string text)
        {
            var buffer = new char[text.Length];
            int length = LCMapStringEx("zh-CN", LCMAP_TRADITIONAL_CHINESE, text, text.Length, buffer, buffer.Length, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return length > 0 ? new string(buffer, 0, length) : text;
        }
    }
}
