/*
 * Wraps HttpUtility HTML encoding and decoding. Some variants also rewrite carriage returns and
 * backslashes with the replacement strings in WBGlobals. EncodeHtmlAndWB and DecodeHtmlAndWB form
 * a reversible pair that also swaps apostrophe, slash, comma and equals sign for custom
 * entity-like markers.
 */
using System;
using System.Web;

namespace Sysabex.WorkBox.Common
{
    public static class WBEncoding
    {

        public static string EncodeHtml(string stringToEncode)
        {
            string result = HttpUtility.HtmlEncode(stringToEncode);
            return result;
        }

        public static string DecodeHtml(string stringToDecode)
        {
            string result = HttpUtility.HtmlDecode(stringToDecode);
            return result;
        }

        public static string EncodeHtmlWithEnter(string stringToEncode)
        {
            stringToEncode = HttpUtility.HtmlEncode(stringToEncode);
            // Only "\r" is replaced, after encoding. "a\r\nb" becomes "a&#xD;\nb", with the "\n"
            // left as it is.
            stringToEncode = stringToEncode.Replace("\r", WBGlobals.HtmlEnterChar);
            return stringToEncode;
        }

        public static string EncodeHtmlWithEnterAndBackslash(string stringToEncode)
        {
            stringToEncode = HttpUtility.HtmlEncode(stringToEncode);
            stringToEncode = stringToEncode.Replace("\r", WBGlobals.HtmlEnterChar);
            // HtmlBackslashChar holds two backslashes, so each backslash is doubled: C:\x becomes
            // C:\\x.
            stringToEncode = stringToEncode.Replace(@"\", WBGlobals.HtmlBackslashChar);
            return stringToEncode;
        }

        public static string EncodeHtmlAndWB(string stringToEncode)
        {
            // The input must not be null. The markers go in before HtmlEncode, so their ampersands
            // get encoded too: "a'b" becomes "a&apostroff;b" and then "a&amp;apostroff;b".
            stringToEncode = stringToEncode.Replace("'", "&apostroff;");
            stringToEncode = stringToEncode.Replace("/", "&slasz;");
            stringToEncode = stringToEncode.Replace(",", "&przecinek;");
            stringToEncode = stringToEncode.Replace("=", "&rownosc;");
            stringToEncode = HttpUtility.HtmlEncode(stringToEncode);
            return stringToEncode;
        }


        public static string DecodeHtmlAndWB(string stringToDecode)
        {
            // Reverses EncodeHtmlAndWB in the opposite order. HtmlDecode first restores
            // "&apostroff;" and the other markers, and then they are turned back into the original
            // characters.
            string result = HttpUtility.HtmlDecode(stringToDecode);
            result = result.Replace("&apostroff;", "'");
            result = result.Replace("&slasz;", "/");
            result = result.Replace("&przecinek;", ",");
            result = result.Replace("&rownosc;", "=");
            return result;
        }

        public static string EncodeHtmlAndWBWithEnter(string stringToEncode)
        {
            // The markers are applied before the carriage-return replacement, so the "&#xD;" added
            // here is not HTML-encoded.
            stringToEncode = EncodeHtmlAndWB(stringToEncode);
            stringToEncode = stringToEncode.Replace("\r", WBGlobals.HtmlEnterChar);
            return stringToEncode;
        }

    }
}
