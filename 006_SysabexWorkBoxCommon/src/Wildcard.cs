using System;
using System.Text.RegularExpressions;

namespace Sysabex.WorkBox.Common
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

        // Converts a wildcard expression to a regular expression.
        // The wildcard expression can contain two wildcard characters: * to match any
        // character sequence, and ? to match any character. Thus, * can be seen as
        // equivalent to the regular expression .* and ? can be seen as equivalent to
        // the regular expression .
        public static string WildcardToRegex(string pattern)
        {
            // Escape turns * and ? into \* and \?, which are then swapped for regex forms. Anchors
            // force a whole-string match, so "a*" matches "abc" but not "xabc".
            return "^" + Regex.Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
