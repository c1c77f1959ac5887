using System.Linq;
using System.Text.RegularExpressions;

namespace Sysabex.Framework45.Extensions
{
  /// <summary>
  /// Extension methods for <see cref="System.String"/> objects.
  /// </summary>
  public static class StringExtensions
  {
    /// <summary>
    /// Determines whether the specified parameters parameter list.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// 	<c>true</c> if the specified text has enough parameters; otherwise, <c>false</c>.
    /// </returns>
    public static bool CheckParameters(this string text, object[] parameters)
    {
      // Placeholders carrying alignment or format, such as "{0:N2}", are not matched, so they are
      // not counted.
      var numRepK = new System.Text.RegularExpressions.Regex(@"{\d+}");
      var parameterCount = 0;
      var parameterNameList = numRepK.Matches(text).
          OfType<Match>().Select((m) => m.Value);
      if (parameterNameList != null)
        parameterCount = parameterNameList.Distinct().Count();

      // A null parameters array always returns false, even when the text contains no placeholders.
      if (parameters !=null && parameters.Length >= parameterCount)
        return true;

      return false;
    }

    /// <summary>
    ///   <para>Removes all white spaces.</para>
    /// </summary>
    /// <param name="stringToClear">The string to clear.</param>
    /// <returns>A cleared string.</returns>
    public static string RemoveWhiteSpaces(this string stringToClear)
    {
      // Only tabs and line breaks are removed anywhere; spaces are removed only at the two ends by
      // Trim.
      return Regex.Replace(stringToClear, @"\t|\n|\r", "").Trim();
    }

    /// <summary>
    ///   <para>Encodes the XML string.</para>
    /// </summary>
    /// <param name="data">The string to encode.</param>
    /// <returns>An encoded string.</returns>
    public static string EncodeForXml(this string data)
    {
      // An ampersand that already starts an entity of 2 to 6 letters or a numeric reference of 2
      // to 4 digits is left as is, so text that is already encoded is not encoded twice.
      var xmlRegex = new System.Text.RegularExpressions.Regex(@"&(?![a-zA-Z]{2,6};|#[0-9]{2,4};)");
      data = xmlRegex.Replace(data, "&amp;");
      // Apostrophes are not encoded, so the result fits element text and double-quoted attributes
      // only.
      return data.Replace("<", "&lt;").Replace("\"", "&quot;").Replace(">", "&gt;");
    }
  }
}
