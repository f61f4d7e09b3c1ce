using System;
using System.Collections.Generic;

namespace ValteNor
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Removes the characters of <paramref name="s2"/> from <paramref name="s1"/>, one occurrence each.
        /// </summary>
        /// <param name="s1">The string to subtract from.</param>
        /// <param name="s2">The characters to subtract.</param>
        /// <returns>
        /// The characters left over, an empty string if <paramref name="s2"/> has characters
        /// not found in <paramref name="s1"/>, or null if <paramref name="s1"/> is null.
        /// </returns>
        public static string RoughMinus(this string s1, string s2)
        {
            if (s1 == null)
                return null;

            if (s2 == null)
                return s1;

            List<char> result = new List<char>();
            List<char> remaining = new List<char>(s1);
            List<char> subtrahend = new List<char>(s2);

            // Each character of s2 cancels one matching character of s1. For example "1123" minus
            // "12" gives "13".
            while (remaining.Count > 0)
            {
                char c = remaining[0];
                remaining.RemoveAt(0);

                if (subtrahend.Contains(c))
                    subtrahend.Remove(c);
                else
                    result.Add(c);
            }

            // If s2 had characters not found in s1, the result is empty rather than a partial
            // difference.
            if (subtrahend.Count > 0)
                return string.Empty;

            return new string(result.ToArray());
        }
    }
}
