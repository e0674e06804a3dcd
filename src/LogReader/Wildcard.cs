/*
 * Builds a Regex from a file-style wildcard: the pattern is escaped, * becomes .* and ? becomes .,
 * and the result is anchored at both ends, so "*.log" matches whole names ending in .log.
 */
using System;
using System.Text.RegularExpressions;

namespace LogReader
{

    public class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
