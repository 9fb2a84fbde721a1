/*
 * Replaces each {name} placeholder in a string with what a caller-supplied resolver returns for
 * the trimmed name.
 */
using System;
using System.Text.RegularExpressions;

namespace LorneTro.Utils
{
    /// <summary>
    /// 将字符串里的变量用值替换
    /// </summary>
    public static class StringEvaluator
    {
        /// <summary>
        /// The match is lazy, so "{a}{b}" yields two matches rather than one.
        /// </summary>
        static readonly Regex regex = new Regex("\\{.*?\\}");
        const string pattern = @"\{.*?\}";

        /// <summary>
        /// 表达式计算
        /// </summary>
        /// <param name="text">源字符串</param>
        /// <param name="variableResolver">变量处理函数</param>
        public static string Evaluate(string text, Func<string, string> variableResolver)
        {
            var result = regex.Replace(text, delegate (Match  match)
            {
                // Braces and surrounding spaces are stripped before lookup, so "{ 堂号 }" passes
                // "堂号" to the resolver.
                var key = match.Value.Trim('{', '}').Trim();
                return variableResolver(key);
            });
            return result;
        }
    }
}
