using System;
using System.Resources;
using System.Text;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Provides additional operations for strings (for example TrimEnd, Count...) 
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Never null: the constructor turns null into "".
        /// </summary>
        private string val;

        /// <summary>
        /// Constructor for StringHelper object
        /// </summary>
        /// <param name="s">String value for new StringHelper object</param>
        public StringHelper(string s)
        {
            if (s != null)
                val = s;
            else
                val="";
        }

        /// <summary>
        /// Counts the number of chars in string
        /// </summary>
        /// <param name="c">character to count</param>
        /// <returns>number of <b>c</b> characters in string</returns>
        public int Count(char c)
        {
            string s = new string(new char[]{c});
            return Count(s);
        }

        /// <summary>
        /// Length of the string
        /// </summary>
        public int Length
        {
            get
            {
                return val.Length;
            }
        }


        /// <summary>
        /// Counts the number of substrings in string
        /// </summary>
        /// <param name="s">string to count</param>
        /// <returns>number of <b>s</b> substrings in string</returns>
        public int Count(string s)
        {
            int count=0;
            int lastPosition=0;
            // Counts non-overlapping matches, for example "aa" in "aaaa" gives 2. An empty s would
            // never advance, so s must be non-empty.
            while(val.IndexOf(s , lastPosition)!=-1)
            {
                count++;
                lastPosition = val.IndexOf(s, lastPosition)+s.Length;
                // Stops once the position passes the last index, because IndexOf with a start
                // index beyond Length throws.
                if(lastPosition>val.Length-1) break;
            }
            return count;
        }

        /// <summary>
        /// ToString() method, returns string value
        /// </summary>
        /// <returns>string value</returns>
        public override string ToString()
        {
            return val;
        }

        /// <summary>
        /// Repeates string
        /// </summary>
        /// <param name="x">Number of repetitions</param>
        /// <returns>repeated string</returns>
        public string Power(int x)
        {
            // A negative count returns null, not an empty string.
            if (x < 0) return null;
            if (x == 0) return "";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < x; i++) sb.Append(val); 

            return sb.ToString();
        }

        /// <summary>
        /// Removes all HTML tags in string
        /// </summary>
        /// <returns>input string without HTML tags</returns>
        public string RemoveHtmlTags()
        {

            string s = val;
            // Removes each "<...>" span from the first '<' to the next '>'. A '>' before any '<'
            // stops the loop, leaving the rest unchanged.
            while (s.IndexOf("<") != -1 && s.IndexOf(">") != -1 && s.IndexOf("<") < s.IndexOf(">"))
            {
                int beg = s.IndexOf("<");
                int count = s.IndexOf(">", beg) + 1 - beg;
                s = s.Remove(beg, count);
            }
            return s;
        }

        /// <summary>
        /// Gets string that is adapted from programming style (with char prefix 'h' for example to 'b') to normal text
        /// </summary>
        /// <returns>splited string</returns>
        public string SplitWords()
        {
            // Inserts a space before every ASCII capital, for example "MyListName" becomes "My
            // List Name". Consecutive capitals are split too, so "ID" becomes "I D".
            StringBuilder sb = new StringBuilder(val.Length * 2);
            String ss = val.Trim();
            //start
            for (int i = 0; i < ss.Length; i++)
            {
                char c = ss[i];
                if (c >= 'A' && c <= 'Z')
                    sb.Append(' ');
                sb.Append(c);
            }
            if (sb.Length > 0 && sb[0] == ' ')
                sb.Remove(0, 1);
            return sb.ToString();

        }

        /// <summary>
        /// Gets variable name from normal sring
        /// </summary>
        /// <returns>variable name</returns>
        public string ToVariableName()
        {
            StringBuilder sb = new StringBuilder(val.Length);
            // Splits only on spaces and capitalises each word's first letter, for example "my list
            // name" becomes "MyListName". Other characters are kept.
            String[] words = val.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var word in words)
            {
                sb.Append(char.ToUpper(word[0]));
                sb.Append(word.Substring(1));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes defined substring from the begining of string
        /// </summary>
        /// <param name="s">Substring to remove</param>
        /// <returns>new string</returns>
        public string TrimStart(string s)
        {
            var val = this.val;
            while (!string.IsNullOrEmpty(s) && val.StartsWith(s)) val = val.Substring(s.Length);
            return val;
        }

        /// <summary>
        /// Removes defined substring from the begining of string
        /// </summary>
        /// <param name="s">Substring to remove</param>
        /// <returns>new StringHelper object</returns>
        public StringHelper TrimStartAsHelper(string s)
        {
            return new StringHelper(this.TrimStart(s));
        }


        /// <summary>
        /// Removes defined substring from the end of string
        /// </summary>
        /// <param name="s">Substring to remove</param>
        /// <returns>new string</returns>
        public string TrimEnd(string s)
        {
            var val = this.val;
            while (!string.IsNullOrEmpty(s) && val.EndsWith(s)) val = val.Substring(0, val.Length - s.Length);
            return val;
        }

        /// <summary>
        /// Removes defined substring from the end of string
        /// </summary>
        /// <param name="s">Substring to remove</param>
        /// <returns>new StringHelper object</returns>
        public StringHelper TrimEndAsHelper(string s)
        {
            return new StringHelper(this.TrimEnd(s));
        }

        /// <summary>
        /// Removes defined substring from the begining of string
        /// </summary>
        /// <param name="original">string</param>
        /// <param name="prefix">substring to remove</param>
        /// <returns>new string</returns>
        public static string TrimStart(string original, string prefix)
        {
            StringHelper sh = new StringHelper(original);
            return sh.TrimStart(prefix);
        }

        /// <summary>
        /// Removes defined substring from the end of string
        /// </summary>
        /// <param name="original">string</param>
        /// <param name="suffix">substring to remove</param>
        /// <returns>new string</returns>
        public static string TrimEnd(string original, string suffix)
        {
            StringHelper sh = new StringHelper(original);
            return sh.TrimEnd(suffix);
        }
    }
}
