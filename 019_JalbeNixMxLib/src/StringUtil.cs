/*
 * Helper that flattens line breaks in recognized text.
 */
using System;

namespace JalbeNix.MxLib
{
    internal static class StringUtil
    {
        /// <summary>
        /// "\r\n" is replaced first, so "a\r\nb" gives "a b", not "a  b".
        /// </summary>
        public static string ReplaceBreaks(string replaceWith, string line)
        {
            return line
                .Replace("\r\n", replaceWith)
                .Replace("\n", replaceWith)
                .Replace("\r", replaceWith);
        }
    }
}
