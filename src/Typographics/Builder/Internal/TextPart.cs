/*
 * Breaks a string into TextPart pieces at each ※ mark and each line break. Only the first piece
 * takes the caller's isNewLine flag, and every later piece is marked as starting a new line.
 */
using System;
using System.Windows;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace LorneTro.Typographics.Builder.Internal
{
    public class TextPart
    {
        /// <summary>
        /// ※ marks an explicit line break in the source text.
        /// </summary>
        static readonly Regex returnRegex = new Regex("※");

        public TextPart(string text, bool isNewLine = false)
        {
            Text = text;
            IsNewLine = isNewLine;
        }
        public string Text { get; }
        public bool IsNewLine { get; }

        public static TextPart[] FromText(string text, bool isNewLine = false)
        {
            var list = new List<TextPart>();
            // Split returns at least one element, so the loop below always runs; "a※b" gives "a"
            // and "b".
            var texts = returnRegex.Split(text);
            int i = 0;
            do
            {
                text = texts[i];
                string t;
                if (text != null && text.Length > 0)
                {
                    using (var r = new StringReader(text))
                    {
                        // ReadLine splits on \r, \n or \r\n, so "x\ny" adds two parts.
                        while ((t = r.ReadLine()) != null)
                        {

                            var part = new TextPart(t, isNewLine);
                            list.Add(part);
                            isNewLine = true;
                        }
                    }
                }
                //如果text为空なら回车
                else
                {

                    // Empty segments still add a part, so "a※※b" yields "a", "", "b" and keeps the
                    // blank line.
                    var part = new TextPart(text, isNewLine);
                    list.Add(part);
                    isNewLine = true;
                }
                i++;
            } while (i < texts.Length);

            return list.ToArray();
        }

    }
}
