/*
 * Translates XPath-like filter expressions into SharePoint CAML query text, and also evaluates the
 * same expressions to a boolean. ParserXPathToSPQery finds the outermost and/or splitter whose two
 * sides have balanced group markers, recurses into each side, and hands single comparisons to
 * ParseComparison, which emits FieldRef/Value elements wrapped in comparison elements.
 * ParseXPathExpressionToLogicValue splits the same way but computes each comparison with
 * ComputeComparison on typed .NET values. Quoted literals are unquoted and run through DecodeText,
 * the counterpart of EncodeText, and embedded math and string functions are computed first through
 * parseFunction. All methods are static and share only the splitter arrays and the logger type.
 */
using System;
using System.Web;
using System.Globalization;
using Microsoft.SharePoint;

namespace Sysabex.WorkBox.Common.WBXPathParser
{
	/// <summary>
	/// Every member is static and keeps no per-call state. Callers reach the parser through
	/// ParserXPathToSPQery for CAML text, ParseXPathExpressionToLogicValue for a true/false result,
	/// and EncodeText to prepare literals that DecodeText later restores.
	/// </summary>
	[WBSharePointLogger(WBLogSource.XPathParser, WBLogLevel.Trace, "w3wp.exe")]
    [System.ComponentModel.DisplayName("Decoding Function")]
	public class DecodingFunction
	{
		/// <summary>
		/// Passed to WBLogger.GetSharePoinLogger in TraceLog to select the logger.
		/// </summary>
		private static Type t = typeof(DecodingFunction);

		/// <summary>
		/// Xpath conditional argument splitters
		/// </summary>
		public static string[] booleanSplitters = new string[] { Operator.EQUAL, Operator.GRATER_THEN, Operator.GRATER_THEN_OR_EQ, Operator.LESS_THEN, Operator.LESS_THEN_OR_EQ, Operator.NOT_EQUAL };
		/// <summary>
		/// Logical multiple argument splitters
		/// </summary>
		public static string[] logicalSplitters = new string[] { Prefix.SinglePattern + Prefix.OR + Prefix.SinglePattern, Prefix.SinglePattern + Prefix.AND + Prefix.SinglePattern };
		/// <summary>
		/// SPQuery more than one value splitter in expression
		/// </summary>
		public static string[] valueSplitters = new string[] { Prefix.SinglePattern + Prefix.SEMICOLON + Prefix.SinglePattern };


		/// <summary>
		/// Checks if pattern is xpath internal logical code
		/// </summary>
		/// <param name="pattern">sample:[a='A' | a='B']</param>
        public static bool IsInternalLogicalPattern(string pattern)
		{
			// Only the two ends are checked; balance inside is left to the callers, which split on
			// external operators before asking.
			if (!pattern.StartsWith(Prefix.InternalLogicBeg) || !pattern.EndsWith(Prefix.InternalLogicEnd))
			{
				return false;
			}
			else
				return true;
		}

        /// <summary>
        /// True when both markers occur anywhere and in any order; unlike IsInternalLogicalPattern,
        /// the text need not begin or end with them.
        /// </summary>
        public static bool ContainsInternalLogicPattern(string pattern)
        {
            if (pattern.IndexOf(Prefix.InternalLogicBeg) > -1 &&
                pattern.IndexOf(Prefix.InternalLogicEnd) > -1)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns variable CAML SPFieldType
        /// </summary>
        /// <param name="variable">Variable from XPath pattern</param>
        public static SPFieldType GetSPVariableType(string variable)
		{
			// Text is the fallback for anything that is neither an integer nor a date.
			SPFieldType RetType = SPFieldType.Text;

			// Convert.ToDateTime throws FormatException for text that is no date, and the catch
			// turns that into Text. So "42" gives Integer and "abc" gives Text.
			try
			{
				// The Integer style allows only a sign and surrounding white space in the current
				// culture, so "4.5" is not Integer here and falls through to the date test.
				if (IsNumeric(variable, System.Globalization.NumberStyles.Integer))
				{
					RetType = SPFieldType.Integer;
				}
				else
				{
					DateTime temp = Convert.ToDateTime(variable);
					RetType = SPFieldType.DateTime;
				}
			}
			catch
			{
				RetType = SPFieldType.Text;
			}

			return RetType;
		}

		/// <summary>
		/// Tests run from most to least specific and the first match wins. A Guid string gives
		/// GUID, "12" gives INT, "2147483648" overflows int and becomes DOUBLE, "true" gives BOOL,
		/// and anything else gives STRING. The numeric and date parses use the current culture.
		/// </summary>
		public static SystemType GetSystemVariableType(string variable)
		{
			SystemType retType = SystemType.STRING;

			double temp;
			int temp2;
			DateTime temp3;
			bool temp4;

			if (IsGuid(variable))
			{
				retType = SystemType.GUID;
			}
			else if (int.TryParse(variable, out temp2))
			{
				retType = SystemType.INT;
			}
			else if(double.TryParse(variable, out temp))
			{
				retType = SystemType.DOUBLE;
			}
			else if (DateTime.TryParse(variable, out temp3))
			{
				retType = SystemType.DATE;
			}
            else if(bool.TryParse(variable, out temp4))
            {
                retType = SystemType.BOOL;
            }
            else
			{
				retType = SystemType.STRING;
			}

			return retType;
		}

		/// <summary>
		/// Relies on the Guid constructor throwing for null or malformed text; any exception means
		/// false.
		/// </summary>
		private static bool IsGuid(string value)
		{
			bool ret = false;

			try
			{
				Guid temp = new Guid(value);

				ret = true;
			}
			catch
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Checks if pattern starts with AND or OR type
		/// </summary>
		public static LogicType GetLogicalTypeOnStart(string pattern)
		{
			LogicType logicalType = LogicType.NONE;

			// AND is tested before OR. A null pattern throws inside the try and yields NONE.
			try
			{
				   if (pattern.StartsWith(Prefix.SinglePattern+Prefix.AND + Prefix.SinglePattern))
				   {
					   logicalType = LogicType.AND;
				   }
				   else if (pattern.StartsWith(Prefix.SinglePattern+Prefix.OR + Prefix.SinglePattern))
				   {
					   logicalType = LogicType.OR;
				   }
			}
			catch
			{
				logicalType = LogicType.NONE;
			}

			return logicalType;
		}

		/// <summary>
		/// Locates xpath function by searcher type
		/// </summary>
		public static FunctionType GetFunctionTypeOnStart(string pattern)
		{
			FunctionType funType = FunctionType.NONE;

			try
			{
				// Matches on prefix only, with no check for "(", and the first name the pattern
				// starts with wins. This method never returns CONTAINS or START_WITH; IsFunction
				// checks those by name directly.
				if (pattern.StartsWith(FunctionName.CEL))
				{
					funType = FunctionType.CEL;
				}
				else if (pattern.StartsWith(FunctionName.CONCAT))
				{
					funType = FunctionType.CONCAT;
				}
				else if (pattern.StartsWith(FunctionName.DATE))
				{
					funType = FunctionType.DATE;
				}
				else if (pattern.StartsWith(FunctionName.FLOOR))
				{
					funType = FunctionType.FLOOR;
				}
				else if (pattern.StartsWith(FunctionName.NORM_SPACE))
				{
					funType = FunctionType.NORM_SPACE;
				}
				else if (pattern.StartsWith(FunctionName.ROUND))
				{
					funType = FunctionType.ROUND;
				}
				else if (pattern.StartsWith(FunctionName.STR_LENGTH))
				{
					funType = FunctionType.STR_LENGTH;
				}
				else if (pattern.StartsWith(FunctionName.SUB_AFTER))
				{
					funType = FunctionType.SUB_AFTER;
				}
				else if (pattern.StartsWith(FunctionName.SUB_BEFORE))
				{
					funType = FunctionType.SUB_BEFORE;
				}
				else if (pattern.StartsWith(FunctionName.SUM))
				{
					funType = FunctionType.SUM;
				}
			}
			catch
			{
				funType = FunctionType.NONE;
			}

			return funType;
		}

		/// <summary>
		/// Rertuns compare operation from exppression
		/// </summary>
		public static LogicType GetOperatorTypeOnStart(string pattern)
		{
			LogicType operatorType = LogicType.NONE;

			try
			{
				// The first matching operator wins, so the OR_EQ and NOT_EQUAL forms are tested
				// before the plain forms whose text they may begin with.
				if (pattern.StartsWith(Operator.NOT_EQUAL))
				{
					operatorType = LogicType.NOT_EQUAL;
				}
				else if (pattern.StartsWith(Operator.GRATER_THEN_OR_EQ))
				{
					operatorType = LogicType.GRATER_THEN_OR_EQ;
				}
				else if (pattern.StartsWith(Operator.LESS_THEN_OR_EQ))
				{
					operatorType = LogicType.LESS_THEN_OR_EQ;
				}
				else if (pattern.StartsWith(Operator.GRATER_THEN))
				{
					operatorType = LogicType.GRATER_THEN;
				}
				else if (pattern.StartsWith(Operator.LESS_THEN))
				{
					operatorType = LogicType.LESS_THEN;
				}
				else if (pattern.StartsWith(Operator.EQUAL))
				{
					operatorType = LogicType.EQUAL;
				}
			}
			catch
			{
				operatorType = LogicType.NONE;
			}
			return operatorType;
		}

		/// <summary>
		/// Checks if patter if numeric
		/// </summary>
		public static bool IsNumeric(string val, System.Globalization.NumberStyles nbStyle)
		{
			double result;
			// Uses the thread's current culture, so the accepted decimal and group separators
			// change with it; the parsed value itself is discarded.
			return double.TryParse(val, nbStyle, System.Globalization.CultureInfo.CurrentCulture, out result);
		}

		/// <summary>
		/// Checks if expression starts with '@', are sample of "@... = 'M'", internal sql query
		/// </summary>
		public static bool IsAttribute(string statement)
		{
			// Marks a field reference rather than a literal; ParseComparison and
			// parseFunction_Contains later cut this prefix with Substring(1).
			if (!statement.StartsWith(Prefix.Attribute))
			{
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Checks if statement was proper setup function nams in parameter: type
		/// </summary>
		public static bool IsFunction(string statement, FunctionType type)
		{
			bool ret = false;

			// CONTAINS and START_WITH require the name plus "(" and a trailing ")". The math and
			// string functions reuse GetFunctionTypeOnStart, which does not check the opening
			// bracket. Any other type, such as DATE or SUM, gives false.
			switch (type)
			{
				case FunctionType.CONTAINS:
					if (statement.StartsWith(FunctionName.CONTAINS + "(") && statement.EndsWith(")"))
						ret = true;
					break;
				case FunctionType.START_WITH:
					if (statement.StartsWith(FunctionName.START_WITH + "(") && statement.EndsWith(")"))
						ret = true;
					break;
				case FunctionType.CEL:
				case FunctionType.FLOOR:
				case FunctionType.ROUND:
				case FunctionType.CONCAT:
				case FunctionType.SUB_BEFORE:
				case FunctionType.SUB_AFTER:
					ret = GetFunctionTypeOnStart(statement) == type && statement.EndsWith(")");
					break;
			}

			return ret;
		}

		/// <summary>
		/// Checks if expression between "'" ' ' "'" starts and eds with Prefix.Comma '
		/// </summary>
		public static bool IsStringVariable(string variable)
		{
			// A literal is recognised only by the Comma marker at both ends; the text between is
			// not checked for further markers.
			if (!variable.StartsWith(Prefix.Comma) || !variable.EndsWith(Prefix.Comma))
			{
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Cuts one trailing character and begLength leading ones, so "f(x)" with begLength 2 gives
		/// "x". Callers pass the function name length plus one to drop the name, "(" and ")", or 1
		/// to strip quote or group markers. Text shorter than begLength + 1 makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string RemoveStatementEnds(string statement, int begLength)
		{
			statement = statement.Substring(0, statement.Length - 1);
			statement = statement.Substring(begLength);

			return statement;
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery WHERE start
		/// </summary>
		public static string GetSPQueryWhere(string content)
		{
			// These wrappers only concatenate and escape nothing, so content must already be CAML;
			// value escaping happens only in GetSPQueryField. Within this class, Where is added
			// only by the outermost ParserXPathToSPQery call.
			return "<Where>" + content + "</Where>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery Equal start
		/// </summary>
		public static string GetSPQueryEqual(string content)
		{
			return "<Eq>" + content + "</Eq>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery NotEqualstart
		/// </summary>
		public static string GetSPQueryNotEqual(string content)
		{
			return "<Neq>" + content + "</Neq>";
		}

		public static string GetSPQueryIsNull(string content)
		{
			return "<IsNull>" + content + "</IsNull>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery Less start
		/// </summary>
		public static string GetSPQueryLess(string content)
		{
			return "<Lt>" + content + "</Lt>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery Grater start
		/// </summary>
		public static string GetSPQueryGrater(string content)
		{
			return "<Gt>" + content + "</Gt>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery GraterOrEqual start
		/// </summary>
		public static string GetSPQueryGraterOrEqual(string content)
		{
			return "<Geq>" + content + "</Geq>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery LessOrEqual start
		/// </summary>
		public static string GetSPQueryLessOrEqual(string content)
		{
			return "<Leq>" + content + "</Leq>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery Contains start
		/// </summary>
		public static string GetSPQueryContains(string content)
		{
			return "<Contains>" + content + "</Contains>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery BeginsWith start
		/// </summary>
		public static string GetSPQueryBeginsWith(string content)
		{
			return "<BeginsWith>" + content + "</BeginsWith>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery OR start
		/// </summary>
		public static string GetSPQueryOR(string content)
		{
			// ParseComparison calls this after each extra value, so three values nest as Or(Or(v1
			// v2) v3); each CAML Or or And holds two children.
			return "<Or>" + content + "</Or>";
		}

		/// <summary>
		/// Returns string content wrapped with SPQuery AND start
		/// </summary>
		public static string GetSPQueryAnd(string content)
		{
			return "<And>" + content + "</And>";
		}

		/// <summary>
		/// Per parameters of SPQUerey returns correct translation of XPath
		/// </summary>
		public static string GetSPQueryField(string fieldName, SPFieldType type, string val)
		{
			// For example, ("Title", Text, "a<b") gives <FieldRef Name='Title'/><Value
			// Type='Text'>a&lt;b</Value>. Only the value goes through SecurityElement.Escape;
			// fieldName is inserted as it is. Any type other than DateTime and Integer is written
			// as Text.
			string retValue = "<FieldRef Name='";

			retValue += fieldName;
			retValue += "'/><Value Type='";

			switch (type)
			{
				case SPFieldType.DateTime:
					retValue += "DateTime'>";
					break;
				case SPFieldType.Integer:
					retValue += "int'>";
					break;
				case SPFieldType.Text:
					retValue += "Text'>";
					break;
				default:
					retValue += "Text'>";
					break;
			}

			retValue += System.Security.SecurityElement.Escape(val);
			retValue += "</Value>";

			return retValue;
		}

		public static int[] GetPropotionOfBracketsEnds(string pattern)
		{
			// Returns {opening count, closing count} for the group markers, comparing each
			// character alone. Callers treat a side as balanced when the two counts match, which
			// says nothing about the order of the markers.
			int[] propotion = new int[2];

			for (int i = 0; i < pattern.Length; i++)
			{
				char check = pattern[i];
				if (check.ToString() == Prefix.InternalLogicBeg)
				{
					propotion[0]++;
				}
				else if (check.ToString() == Prefix.InternalLogicEnd)
				{
					propotion[1]++;
				}
			}

			return propotion;
		}

        public static int GetSumOfCommasEnds(string pattern)
        {
            // Counts the Comma markers that quote string literals. An even count means a cut point
            // lies outside any quoted literal.
            int count = 0;

            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].ToString() == Prefix.Comma)
                {
                    count++;
                }
            }

            return count;
        }

		public static bool ContainsCompareOperators(string pattern)
		{
			bool ret = false;

			// A hit anywhere counts, inside quoted literals too. The CONTAINS name is included so
			// that contains(...) expressions are translated even when they have no operator.
			if (pattern.IndexOf(Operator.EQUAL) > -1 ||
				pattern.IndexOf(Operator.GRATER_THEN) > -1 ||
				pattern.IndexOf(Operator.GRATER_THEN_OR_EQ) > -1 ||
				pattern.IndexOf(Operator.LESS_THEN) > -1 ||
				pattern.IndexOf(Operator.LESS_THEN_OR_EQ) > -1 ||
				pattern.IndexOf(Operator.NOT_EQUAL) > -1 ||
				pattern.IndexOf(FunctionName.CONTAINS) > -1)
			{
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// The four characters become entity-like tokens before HtmlEncode, and HtmlEncode then
		/// turns each token's leading &amp; into &amp;amp;. None of the four characters remains in
		/// the result; the comma matters because parseFunction_StringOperation splits arguments on
		/// ','.
		/// </summary>
		public static string EncodeText(string text)
		{
			text = text.Replace("'", "&apostroff;");
			text = text.Replace("/", "&slasz;");
            text = text.Replace(",", "&przecinek;");
            text = text.Replace("=", "&rownosc;");

			text = HttpUtility.HtmlEncode(text);

			return text;
		}

		public static string DecodeText(string text)
		{
			// Runs in the reverse order: HtmlDecode first turns &amp; back into &, which makes the
			// tokens reappear, and each token is then replaced by its character.
			text = HttpUtility.HtmlDecode(text);
			text = text.Replace("&apostroff;", "'");
			text = text.Replace("&slasz;", "/");
			text = text.Replace("&przecinek;", ",");
			text = text.Replace("&rownosc;", "=");

			return text;
		}

		private static int getExternalLogicalOrAndPosInExpression(string expression)
		{
			// Splits on both logical splitters and tries each cut between piece j and j+1 from the
			// left, joining the pieces without their splitters. The first cut with balanced group
			// markers on both sides is external. With markers written B and E, the pieces "Bx",
			// "yE", "z" fail at j=0 and succeed at j=1. Returns -1 when there is no splitter or no
			// balanced cut.
			int posInList = -1;

			string[] splitted = expression.Split(logicalSplitters, StringSplitOptions.None);

			if (splitted.Length > 1)
			{
				for (int j = 0; j < splitted.Length - 1; j++)
				{
					string part01 = "";
					string part02 = "";

					for (int k = 0; k <= j; k++)
						part01 += splitted[k];

					for (int k = j + 1; k < splitted.Length; k++)
						part02 += splitted[k];

					int[] propPart01 = GetPropotionOfBracketsEnds(part01);
					int[] propPart02 = GetPropotionOfBracketsEnds(part02);

					if (propPart01[0] == propPart01[1] && propPart02[0] == propPart02[1])
					{
						posInList = j;
						break;
					}
				}
			}

			return posInList;
		}

        private static int getExternalComparisonInExpression(string expression)
        {
            int posInList = -1;

            // Same search over comparison operators, but a cut qualifies when both sides hold an
            // even count of Comma markers. For the pieces "'x", "y'", "z", j=0 leaves one marker
            // on the left, and j=1 gives 2 and 0, so it returns 1.
            string[] splitted = expression.Split(booleanSplitters, StringSplitOptions.None);

            if (splitted.Length > 1)
            {
                for (int j = 0; j < splitted.Length - 1; j++)
                {
                    string part01 = "";
                    string part02 = "";

                    for (int k = 0; k <= j; k++)
                        part01 += splitted[k];

                    for (int k = j + 1; k < splitted.Length; k++)
                        part02 += splitted[k];

                    int sumPart01 = GetSumOfCommasEnds(part01);
                    int sumPart02 = GetSumOfCommasEnds(part02);

                    if (sumPart01 % 2 == 0 && sumPart02 % 2 == 0)
                    {
                        posInList = j;
                        break;
                    }
                }
            }

            return posInList;
        }

		/// <summary>
		/// Returns 0 for AND, OR and NONE, so a following Substring(oplen) leaves the text
		/// unchanged when no operator was found.
		/// </summary>
		public static int GetLengthOfOperatorString(LogicType what)
		{
			int ret = 0;

			switch (what)
			{
				case LogicType.EQUAL:
					ret = Operator.EQUAL.Length;
					break;
				case LogicType.GRATER_THEN:
					ret = Operator.GRATER_THEN.Length;
					break;
				case LogicType.GRATER_THEN_OR_EQ:
					ret = Operator.GRATER_THEN_OR_EQ.Length;
					break;
				case LogicType.LESS_THEN:
					ret = Operator.LESS_THEN.Length;
					break;
				case LogicType.LESS_THEN_OR_EQ:
					ret = Operator.LESS_THEN_OR_EQ.Length;
					break;
				case LogicType.NOT_EQUAL:
					ret = Operator.NOT_EQUAL.Length;
					break;
				default:
					break;
			}

			return ret;
		}

		public static string GetSPQueryOperatorion(LogicType what, string content)
		{
			// Empty content comes back as it is, so an empty piece never turns into an empty
			// comparison element; logical and NONE types also leave content unwrapped.
			if (content != "")
			{
				switch (what)
				{
					case LogicType.EQUAL:
						content = GetSPQueryEqual(content);
						break;
					case LogicType.GRATER_THEN:
						content = GetSPQueryGrater(content);
						break;
					case LogicType.GRATER_THEN_OR_EQ:
						content = GetSPQueryGraterOrEqual(content);
						break;
					case LogicType.LESS_THEN:
						content = GetSPQueryLess(content);
						break;
					case LogicType.LESS_THEN_OR_EQ:
						content = GetSPQueryLessOrEqual(content);
						break;
					case LogicType.NOT_EQUAL:
						content = GetSPQueryNotEqual(content);
						break;
					default:
						break;
				}
			}

			return content;
		}

		public static string parseFunction_Contains(string query, string statement)
		{
			// Expects contains(@field<separator>value): the name, "(" and the final ")" are
			// stripped, then the text is cut at the first FunSeparator. A statement without a
			// separator makes Substring throw. Statements not starting with the attribute prefix
			// return query unchanged.
			statement = RemoveStatementEnds(statement, FunctionName.CONTAINS.Length + 1);

			if (statement.StartsWith(Prefix.Attribute))
			{
				int paramPos = statement.IndexOf(Prefix.FunSeparator);
				string attributeName = statement.Substring(0, paramPos);
				// Drops the attribute prefix character from the field name.
				attributeName = attributeName.Substring(1);

				string val = statement.Substring(paramPos + 1);

				// A quoted literal is unquoted and decoded, another recognised function is
				// computed first, and unquoted plain text is used as written.
				FunctionType funcType = GetFunctionTypeOnStart(val);
				if (funcType == FunctionType.NONE)
				{
					if (IsStringVariable(val))
					{
						val = RemoveStatementEnds(val, 1);
						val = DecodeText(val);
					}
				}
				else if (funcType != FunctionType.CONTAINS)
				{
					val = parseFunction("", val, funcType);
				}

				// The field type follows the value text, so a value such as 42 is written with
				// type int.
				SPFieldType fieldType = GetSPVariableType(val);
				query = GetSPQueryField(attributeName, fieldType, val);
				query = GetSPQueryContains(query);
			}

			return query;
		}

		public static string parseFunction_Math(string query, string statement, FunctionType type)
		{
			// Strips the name, "(" and ")" for CEL, ROUND and FLOOR; any other type returns query
			// unchanged at once.
			switch (type)
			{
				case FunctionType.CEL:
					statement = RemoveStatementEnds(statement, FunctionName.CEL.Length + 1);
					break;
				case FunctionType.ROUND:
					statement = RemoveStatementEnds(statement, FunctionName.ROUND.Length + 1);
					break;
				case FunctionType.FLOOR:
					statement = RemoveStatementEnds(statement, FunctionName.FLOOR.Length + 1);
					break;
				default:
					return query;
			}

			FunctionType funcType = GetFunctionTypeOnStart(statement);
			if (funcType == FunctionType.NONE)
			{
				// Only a bare number in the current culture is computed. ROUND(2.5) gives 2
				// because Math.Round rounds halves to even, CEL(2.1) gives 3, and FLOOR(-2.1)
				// gives -3. Quoted values, groups and non-numbers leave query as passed in.
				if (!IsStringVariable(statement) && !IsInternalLogicalPattern(statement) && IsNumeric(statement, NumberStyles.Number))
				{
					double val = double.Parse(statement);

					double result = 0;

					switch (type)
					{
						case FunctionType.CEL:
							result = Math.Ceiling(val);
							break;
						case FunctionType.ROUND:
							result = Math.Round(val);
							break;
						case FunctionType.FLOOR:
							result = Math.Floor(val);
							break;
						default:
							break;
					}

					// Formatted with the current culture, the same culture as the parse, so an
					// outer call can read the text back.
					query = result.ToString();
				}
			}
			else if ((IsFunction(statement, FunctionType.CEL)) ||
					(IsFunction(statement, FunctionType.FLOOR)) ||
					(IsFunction(statement, FunctionType.ROUND)))
			{
				{
					// A nested math function is first computed into query by a recursive call,
					// then this level applies its own operation to that text. FLOOR(CEL(2.1))
					// gives 3 from CEL, then 3 from FLOOR. An inner string function matches
					// neither branch and leaves query unchanged.
					if (IsFunction(statement, FunctionType.CEL))
					{
						query = parseFunction_Math(query, statement, FunctionType.CEL);
					}

					if (IsFunction(statement, FunctionType.FLOOR))
					{
						query = parseFunction_Math(query, statement, FunctionType.FLOOR);
					}

					if (IsFunction(statement, FunctionType.ROUND))
					{
						query = parseFunction_Math(query, statement, FunctionType.ROUND);
					}

					// An empty query means the inner call found no number, so no parse is
					// attempted.
					if (query != "")
					{
						double val = double.Parse(query);

						double result = 0;

						switch (type)
						{
							case FunctionType.CEL:
								result = Math.Ceiling(val);
								break;
							case FunctionType.ROUND:
								result = Math.Round(val);
								break;
							case FunctionType.FLOOR:
								result = Math.Floor(val);
								break;
							default:
								break;
						}

						query = result.ToString();
					}
				}
			}

			return query;
		}

		public static string parseFunction_StringOperation(string query, string statement, FunctionType type)
		{
			// Acts only for CONCAT, SUB_AFTER and SUB_BEFORE; any other type returns query
			// unchanged.
			if (type == FunctionType.CONCAT ||
				type == FunctionType.SUB_AFTER ||
				type == FunctionType.SUB_BEFORE)
			{
				switch (type)
				{
					case FunctionType.CONCAT:
						statement = RemoveStatementEnds(statement, FunctionName.CONCAT.Length + 1);
						break;
					case FunctionType.SUB_AFTER:
						statement = RemoveStatementEnds(statement, FunctionName.SUB_AFTER.Length + 1);
						break;
					case FunctionType.SUB_BEFORE:
						statement = RemoveStatementEnds(statement, FunctionName.SUB_BEFORE.Length + 1);
						break;
					default:
						break;
				}

				// The external comma is the first one whose both sides have balanced group
				// markers, so a comma inside a nested group does not split the arguments.
				int posOfExternalComma = getExternalCommaInExpression(statement);

				if (posOfExternalComma > -1)
				{
					string[] splitted = statement.Split(new string[] { "," }, StringSplitOptions.None);
					string preBeg = splitted[posOfExternalComma];

					// The cut falls at the end of the chosen piece, found where its text first
					// occurs in the statement.
					posOfExternalComma = statement.IndexOf(preBeg) + preBeg.Length;

					string part01 = statement.Substring(0, posOfExternalComma);
					string part02 = statement.Substring(posOfExternalComma + 1);

					// Each argument may be a quoted literal, the TodayDate variable or a nested
					// string function; EvaluateValue gives "" for anything else.
					string val1 = EvaluateValue(part01);
					string val2 = EvaluateValue(part02);

					switch (type)
					{
						case FunctionType.CONCAT:
							query = val1 + val2;
							break;
						case FunctionType.SUB_AFTER:
						case FunctionType.SUB_BEFORE:
							// With val1 "abc-def" and val2 "-", SUB_AFTER gives "def" and
							// SUB_BEFORE gives "abc". Only the first occurrence counts. If val2 is
							// absent the whole of val1 is returned, and an empty val2 matches at
							// 0, giving all of val1 after it and "" before it.
							int pos = val1.IndexOf(val2);
							if (pos > -1)
							{
								switch (type)
								{
									case FunctionType.SUB_AFTER:
										query = val1.Substring(pos + val2.Length);
										break;
									case FunctionType.SUB_BEFORE:
										query = val1.Substring(0, pos);
										break;
									default:
										break;
								}
							}
							else
								query = val1;
							break;
						default:
							break;
					}
				}
			}

			return query;
		}

		/// <summary>
		/// Roueter for parsing methods
		/// </summary>
		public static string parseFunction(string query, string statement, FunctionType type)
		{
			// Dispatches on the function type; types without a case here leave query as passed in.
			switch (type)
			{
				case FunctionType.CONTAINS:
					query = parseFunction_Contains(query, statement);
					break;
				case FunctionType.CEL:
					query = parseFunction_Math(query, statement, FunctionType.CEL);
					break;
				case FunctionType.CONCAT:
					query = parseFunction_StringOperation(query, statement, FunctionType.CONCAT);
					break;
				case FunctionType.FLOOR:
					query = parseFunction_Math(query, statement, FunctionType.FLOOR);
					break;
				case FunctionType.ROUND:
					query = parseFunction_Math(query, statement, FunctionType.ROUND);
					break;
				case FunctionType.SUB_AFTER:
					query = parseFunction_StringOperation(query, statement, FunctionType.SUB_AFTER);
					break;
				case FunctionType.SUB_BEFORE:
					query = parseFunction_StringOperation(query, statement, FunctionType.SUB_BEFORE);
					break;
				default:
					break;
			}

			return query;
		}

		public static bool ComputeComparison(string expression, out int errorCounter)
		{
			// Handles one comparison only: the external operator must be the first in the split,
			// the first piece is the left side, and the text after the operator is the right side.
			// Each failed check adds one to errorCounter and leaves the result false.
			bool comparisonResult = false;

            int posOfExternalComparison = -1;
            errorCounter = 0;

			TraceLog("Checking which boolean operator is the external one in the pattern: " + expression + ".");
			posOfExternalComparison = getExternalBooleanOperatorInExpression(expression);

			if (posOfExternalComparison > -1)
			{
				string[] splitted = expression.Split(booleanSplitters, StringSplitOptions.None);

				string preBeg = splitted[posOfExternalComparison];

				TraceLog("Checking if boolean operator is the first(unique) in the pattern.");
				// A nonzero position means the first operator in the text lies inside a group,
				// which this method does not descend into.
				if (posOfExternalComparison == 0)
				{
					string afterbeg = expression.Substring(preBeg.Length);

					LogicType op = GetOperatorTypeOnStart(afterbeg);
					int oplen = GetLengthOfOperatorString(op);

					afterbeg = afterbeg.Substring(oplen);

					object pre = null;
					object post = null;
					SystemType tPre = GetSystemValueFromPattern(preBeg, out pre);
					SystemType tPost = GetSystemValueFromPattern(afterbeg, out post);

					string preVal = "null";
					string postVal = "null";

					if (pre != null)
						preVal = pre.ToString();

					if (post != null)
						postVal = post.ToString();

					TraceLog("Start to computing comparison for values: 1.left side-> type='" + tPre.ToString() + "' value='" + preVal + "'; 2.right side-> type='" + tPost.ToString() + "' value='" + postVal + "';");

					// Types come from the text, not from the quotes. '10' and 10 both give INT,
					// while 3 against 3.5 gives INT against DOUBLE and counts as an error.
					if (tPre == tPost && pre != null && post != null)
					{

						switch (tPre)
						{
							case SystemType.GUID:
								Guid guidPre = (Guid)pre;
								Guid guidPost = (Guid)post;

								// GUIDs allow only equal and not equal; any other operator is
								// counted as an error.
								if (op == LogicType.EQUAL || op == LogicType.NOT_EQUAL)
								{
									comparisonResult = CheckComaprisonIfProper(guidPre.CompareTo(guidPost), op);
								}
								else
								{
									errorCounter++;
									TraceLog("Guids can only be compared as '=' or '!=' other comparison for guids are forbiden. ");
								}
								break;
							case SystemType.DATE:
								DateTime dateTime = (DateTime)pre;
								DateTime dateTimePost = (DateTime)post;

								comparisonResult = CheckComaprisonIfProper(dateTime.CompareTo(dateTimePost), op);
								break;
							case SystemType.DOUBLE:
								double doubleVal = (double)pre;
								double doubleValPos = (double)post;

								comparisonResult = CheckComaprisonIfProper(doubleVal.CompareTo(doubleValPos), op);
								break;
							case SystemType.INT:
								int intVal = (int)pre;
								int intValPost = (int)post;

								comparisonResult = CheckComaprisonIfProper(intVal.CompareTo(intValPost), op);
								break;
							case SystemType.BOOL:
								bool boolVal = (bool)pre;
								bool boolValPost = (bool)post;

								comparisonResult = CheckComaprisonIfProper(boolVal.CompareTo(boolValPost), op);
								break;
							case SystemType.STRING:
								// String.CompareTo compares with the current culture, so ordering
								// of text follows culture rules rather than character codes.
								string stringVal = (string)pre;
								string stringValPost = (string)post;

								comparisonResult = CheckComaprisonIfProper(stringVal.CompareTo(stringValPost), op);
								break;
							default:
								break;
						}

					}
					else
					{
						errorCounter++;
						TraceLog("Comapared values were not the same system types or one of them was null-> expression was not well formulated.");
					}

					TraceLog("End to computing comparison for values: 1.left side-> type='" + tPre.ToString() + "' value='" + preVal + "'; 2.right side-> type='" + tPost.ToString() + "' value='" + postVal + "';");
					TraceLog("Result: type='" + comparisonResult.GetType().ToString() + "'; value='" + comparisonResult.ToString() + "'");
				}
				else
				{
					errorCounter++;
					TraceLog("Boolean Operator is not unique in the pattern -> expression was not well formulated.");
				}
			}
			else
			{
				errorCounter++;
				TraceLog("Expression doesn't have any boolean operation: <= ,= ,!= ,>= ,< ,> -> expression was not well formulated.");
			}

			return comparisonResult;
		}

		private static bool CheckComaprisonIfProper(int compareResult, LogicType op)
		{
			// Maps the sign from CompareTo to the operator. -1 with LESS_THEN_OR_EQ gives true, 0
			// with NOT_EQUAL gives false, and 1 with GRATER_THEN gives true. Logical or NONE types
			// always give false.
			bool ret = false;

			if (compareResult == 0)
			{
				if (op == LogicType.EQUAL || op == LogicType.GRATER_THEN_OR_EQ || op == LogicType.LESS_THEN_OR_EQ)
				{
					ret = true;
				}
			}

			if (compareResult < 0)
			{
				if (op == LogicType.LESS_THEN || op == LogicType.LESS_THEN_OR_EQ || op == LogicType.NOT_EQUAL)
				{
					ret = true;
				}
			}

			if (compareResult > 0)
			{
				if (op == LogicType.GRATER_THEN || op == LogicType.GRATER_THEN_OR_EQ || op == LogicType.NOT_EQUAL)
				{
					ret = true;
				}
			}

			return ret;
		}

		private static SystemType GetSystemValueFromPattern(string pattern, out object value)
		{
			// Group patterns are not resolved: value stays null with type STRING, and
			// ComputeComparison reports that as an error. Functions go through parseFunction,
			// quoted literals are unquoted and decoded, and TodayDate becomes today's short date
			// in the current culture, which DateTime.TryParse then reads as DATE.
			SystemType type = SystemType.STRING;
			value = null;

			if (!IsInternalLogicalPattern(pattern))
			{
				string val = "";

				FunctionType funcType = GetFunctionTypeOnStart(pattern);
				if (funcType != FunctionType.NONE)
				{
					val = parseFunction("", pattern, funcType);
				}
				else
				{
					val = pattern;

					if (IsStringVariable(val))
					{
						val = RemoveStatementEnds(val, 1);
						val = DecodeText(val);
					}

					if (val == Variable.TodayDate)
					{
						val = DateTime.Today.ToLocalTime().ToShortDateString();
					}
				}

				// The type is inferred from the text, and that same text is parsed again into the
				// inferred type with the same culture, so the parse below matches the inference.
				type = DecodingFunction.GetSystemVariableType(val);

				switch (type)
				{
					case SystemType.GUID:
						Guid guidValue = new Guid(val);
						value = guidValue;
						break;
					case SystemType.DATE:
						DateTime dateValue = DateTime.Parse(val);
						value = dateValue;
						break;
					case SystemType.DOUBLE:
						double doubleValue = double.Parse(val);
						value = doubleValue;
						break;
					case SystemType.INT:
						int intValue = int.Parse(val);
						value = intValue;
						break;
					case SystemType.BOOL:
						bool boolValue = bool.Parse(val);
						value = boolValue;
						break;
					case SystemType.STRING:
					default:
						value = val;
						break;
				}
			}

			return type;
		}

		public static string ParseComparison(string query, string expression)
		{
			// Builds CAML for "@field op values". The left piece must be the first piece and start
			// with the attribute prefix, and the right side may list several values joined by the
			// value splitter. Each value becomes a FieldRef/Value inside the operator element.
			// Text already in query stays in front of the first element and ends up inside the Or,
			// and group patterns on the right add nothing.
			int posOfExternalComparison = -1;

			posOfExternalComparison = getExternalBooleanOperatorInExpression(expression);

			if (posOfExternalComparison > -1)
			{
				string[] splitted = expression.Split(booleanSplitters, StringSplitOptions.None);

				string preBeg = splitted[posOfExternalComparison];

				if (posOfExternalComparison == 0 && preBeg.StartsWith(Prefix.Attribute))
				{
					string afterbeg = expression.Substring(preBeg.Length);

					LogicType op = GetOperatorTypeOnStart(afterbeg);
					int oplen = GetLengthOfOperatorString(op);

					afterbeg = afterbeg.Substring(oplen);

					if (!IsInternalLogicalPattern(afterbeg))
					{
						string[] values = getValuesList(afterbeg);

						// A whole list wrapped in one pair of quotes, as in 'a;b', has its outer
						// quotes removed and is split again so each value stands alone. A list
						// whose values have their own quotes, as in 'a';'b', is kept as it is.
						if (values.Length > 1 && IsStringVariable(afterbeg) && !IsStringVariable(values[0]))
						{
							afterbeg = RemoveStatementEnds(afterbeg, 1);
							values = getValuesList(afterbeg);
						}

						for (int i = 0; i < values.Length; i++)
						{
							string parsedStatement = "";
							string val = "";

							FunctionType funcType = GetFunctionTypeOnStart(values[i]);

                            SPFieldType valSPType = SPFieldType.Text;
                            bool checkStringType = true;

							if (funcType != FunctionType.NONE)
							{
								val = parseFunction("", values[i], funcType);
							}
							else
							{
								val = values[i];

								if (IsStringVariable(val))
								{
									val = RemoveStatementEnds(val, 1);
									val = DecodeText(val);

									// A quoted integer such as '42' keeps the Text type, while a
									// bare 42 is typed Integer by GetSPVariableType; quoted dates
									// are still typed as DateTime.
									if (DecodingFunction.GetSPVariableType(val) == SPFieldType.Integer)
										checkStringType = false;
								}

								if (val == Variable.TodayDate)
								{
									val = DateTime.Today.ToLocalTime().ToShortDateString();
								}
							}

							if (i == 0)
							{
								// preBeg is reused for every value, so the attribute prefix must
								// be cut only on the first pass.
								preBeg = preBeg.Substring(1);
							}

                            if (checkStringType)
                            {
                                valSPType = GetSPVariableType(val);
                            }

                            parsedStatement = GetSPQueryField(preBeg, valSPType, val);

                            parsedStatement = GetSPQueryOperatorion(op, parsedStatement);

							query += parsedStatement;

							if (i > 0)
							{
								query = GetSPQueryOR(query);
							}
						}
					}
				}
			}

			return query;
		}

		public static string ParserXPathToSPQery(string query, string expression, bool internalPattern)
		{
			// With no external and/or, a single contains() call or comparison is translated, after
			// removing group markers that wrap it. With one, the text is cut at the end of the
			// piece before it, located by IndexOf of that piece's text, and each side must be a
			// group or a contains() call; otherwise query returns as passed in. Both sides are
			// translated recursively with internalPattern true and joined in And or Or. A side
			// that yields nothing is dropped, and only the outermost call adds Where.
			int posOfExternalLogic = getExternalLogicalOrAndPosInExpression(expression);

			if (posOfExternalLogic == -1)
			{
				if (ContainsCompareOperators(expression))
				{
					if (IsFunction(expression, FunctionType.CONTAINS))
					{
						query = parseFunction(query, expression, FunctionType.CONTAINS);
					}
					else
					{
						if (DecodingFunction.IsInternalLogicalPattern(expression))
						{
							expression = RemoveStatementEnds(expression, 1);
						}

						query = ParseComparison(query, expression);
					}
				}
			}
			else
			{
				string[] splitted = expression.Split(logicalSplitters, StringSplitOptions.None);

				string preBeg = splitted[posOfExternalLogic];

				int index = expression.IndexOf(preBeg) + preBeg.Length;
				string part01 = expression.Substring(0, index);
				string part02 = expression.Substring(index);

				LogicType type = GetLogicalTypeOnStart(part02);

				int preBegLength = 0;

				// Skips the and/or word plus two characters, counting the separator on each side
				// of the word as one character.
				if (type == LogicType.AND)
					preBegLength = Prefix.AND.Length + 2;
				else
					preBegLength = Prefix.OR.Length + 2;

				part02 = part02.Substring(preBegLength);

				if (DecodingFunction.IsInternalLogicalPattern(part01) || DecodingFunction.IsFunction(part01, FunctionType.CONTAINS))
				{
					if (DecodingFunction.IsInternalLogicalPattern(part02) || DecodingFunction.IsFunction(part02, FunctionType.CONTAINS))
					{
						if (DecodingFunction.IsInternalLogicalPattern(part01))
							part01 = RemoveStatementEnds(part01, 1);

						part01 = ParserXPathToSPQery("", part01, true);

						if (DecodingFunction.IsInternalLogicalPattern(part02))
							part02 = RemoveStatementEnds(part02, 1);

						part02 = ParserXPathToSPQery("", part02, true);

						if (part01 != "" && part02 != "")
						{
							query = part01 + part02;

							if (type == LogicType.AND)
							{
								query = GetSPQueryAnd(query);
							}
							else if (type == LogicType.OR)
							{
								query = GetSPQueryOR(query);
							}
						}
						else if (part01 != "")
						{
							query = part01;
						}
						else if (part02 != "")
						{
							query = part02;
						}
					}
				}
			}

			if (!internalPattern && query != "")
			{
				query = GetSPQueryWhere(query);
			}

			return query;
		}

		/// <summary>
		/// Evaluates to true or false the grammar that ParserXPathToSPQery turns into CAML: groups in
		/// brackets joined by " &amp;and; " or " &amp;or; ", each comparison computed by
		/// ComputeComparison. The errors of all comparisons add up in errorCounter.
		/// </summary>
		public static bool ParseXPathExpressionToLogicValue(string expression, out int errorCounter, bool internalPattern)
		{
			int posOfExternalLogic = getExternalLogicalOrAndPosInExpression(expression);

			// A lone group is unwrapped and evaluated again; a lone comparison goes to
			// ComputeComparison.
			if (posOfExternalLogic == -1)
			{
				if (DecodingFunction.IsInternalLogicalPattern(expression))
				{
					return ParseXPathExpressionToLogicValue(RemoveStatementEnds(expression, 1), out errorCounter, true);
				}

				return ComputeComparison(expression, out errorCounter);
			}

			// The outer splitter follows piece number posOfExternalLogic; the pieces before it and
			// the splitters between them make up the left side.
			string[] splitted = expression.Split(logicalSplitters, StringSplitOptions.None);
			// Rebuilds the cut offset from the lengths of the pieces and of the splitter actually
			// found after each one, because the OR and AND splitters may differ in length. The cut
			// therefore lands on the right splitter even when a piece's text also occurs earlier.
			int index = 0;
			for (int k = 0; k < posOfExternalLogic; k++)
			{
				index += splitted[k].Length;
				index += GetLogicalTypeOnStart(expression.Substring(index)) == LogicType.AND ? logicalSplitters[1].Length : logicalSplitters[0].Length;
			}
			index += splitted[posOfExternalLogic].Length;

			string part01 = expression.Substring(0, index);
			string part02 = expression.Substring(index);
			LogicType type = GetLogicalTypeOnStart(part02);
			part02 = part02.Substring(type == LogicType.AND ? logicalSplitters[1].Length : logicalSplitters[0].Length);

			int errors01, errors02;
			// Both sides are always evaluated, with no short-circuit, so the errors of both are
			// counted.
			bool value01 = ParseXPathExpressionToLogicValue(part01, out errors01, true);
			bool value02 = ParseXPathExpressionToLogicValue(part02, out errors02, true);
			errorCounter = errors01 + errors02;

			return type == LogicType.AND ? value01 && value02 : value01 || value02;
		}

		private static void TraceLog(string message)
		{
            // Fetches the logger on every call, keyed by the class type in t.
            NLog.Logger Logger = WBLogger.GetSharePoinLogger(t);
            Logger.Trace(message);
		}

		private static string[] getValuesList(string values)
		{
			// Text with no value splitter comes back as a one-element array holding the whole
			// text.
			string[] splitted = values.Split(valueSplitters, StringSplitOptions.None);

			return splitted;
		}

		/// <summary>
		/// Searches for an external comma in an expression
		/// </summary>
		/// <param name="expression">the expression [0]</param>
		/// <returns>the index of the supporting comma</returns>
		private static int getExternalCommaInExpression(string expression)
		{
			// Unlike the logical search, j runs up to the last piece, where the right side is
			// empty and counts as balanced.
			int posInList = -1;

			string[] interator = new String[] { "," };

			string[] splitted = expression.Split(interator, StringSplitOptions.None);

			if (splitted.Length > 1)
			{
				for (int j = 0; j < splitted.Length; j++)
				{
					string part01 = "";
					string part02 = "";

					for (int k = 0; k <= j; k++)
						part01 += splitted[k];

					for (int k = j + 1; k < splitted.Length; k++)
						part02 += splitted[k];

					int[] propPart01 = GetPropotionOfBracketsEnds(part01);
					int[] propPart02 = GetPropotionOfBracketsEnds(part02);

					if (propPart01[0] == propPart01[1] && propPart02[0] == propPart02[1])
					{
						posInList = j;
						break;
					}
				}
			}

			return posInList;
		}

		public static int getExternalBooleanOperatorInExpression(string expression)
		{
			// Same balanced-marker search over the comparison operators. Returns the index of the
			// piece after which the external operator follows, or -1; j may reach the last piece,
			// as in getExternalCommaInExpression.
			int posInList = -1;

			string[] splitted = expression.Split(booleanSplitters, StringSplitOptions.None);

			if (splitted.Length > 1)
			{
				for (int j = 0; j < splitted.Length; j++)
				{
					string part01 = "";
					string part02 = "";

					for (int k = 0; k <= j; k++)
						part01 += splitted[k];

					for (int k = j + 1; k < splitted.Length; k++)
						part02 += splitted[k];

					int[] propPart01 = GetPropotionOfBracketsEnds(part01);
					int[] propPart02 = GetPropotionOfBracketsEnds(part02);

					if (propPart01[0] == propPart01[1] && propPart02[0] == propPart02[1])
					{
						posInList = j;
						break;
					}
				}
			}

			return posInList;
		}

		private static string EvaluateValue(string value)
		{
			// Resolves one argument of a string function. A quoted literal is unquoted and
			// decoded, TodayDate, quoted or bare, becomes today's short date in the current
			// culture, and nested CONCAT, SUB_BEFORE or SUB_AFTER calls are computed recursively.
			// Bare numbers, other unquoted text and math functions give "".
			string result = "";
			FunctionType fType = GetFunctionTypeOnStart(value);

			if (fType == FunctionType.NONE)
			{
				if (IsStringVariable(value))
				{
					result = RemoveStatementEnds(value, 1);
					result = DecodeText(result);

					if (result == Variable.TodayDate)
					{
						result = DateTime.Today.ToLocalTime().ToShortDateString();
					}
				}
				else if (value == Variable.TodayDate)
				{
					result = DateTime.Today.ToLocalTime().ToShortDateString();
				}
			}
			else if (IsFunction(value, FunctionType.CONCAT) || IsFunction(value, FunctionType.SUB_BEFORE) || IsFunction(value, FunctionType.SUB_AFTER))
			{
				if (IsFunction(value, FunctionType.CONCAT))
				{
					result = parseFunction_StringOperation(result, value, FunctionType.CONCAT);
				}

				if (IsFunction(value, FunctionType.SUB_BEFORE))
				{
					result = parseFunction_StringOperation(result, value, FunctionType.SUB_BEFORE);
				}

				if (IsFunction(value, FunctionType.SUB_AFTER))
				{
					result = parseFunction_StringOperation(result, value, FunctionType.SUB_AFTER);
				}
			}

			return result;
		}
	}
}
