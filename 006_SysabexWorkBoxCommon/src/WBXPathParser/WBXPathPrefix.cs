/*
 * Holds the literal tokens of an XPath-like expression syntax and builds expression strings from
 * them. FunctionName, Operator and Prefix name the tokens. CodingFunction concatenates operands
 * with these tokens into function calls, comparisons, arithmetic, AND/OR joins and group-by or
 * filter wrappers. Variable supplies the today-date call and string quoting. The builders only
 * concatenate: they do not escape or check operands, so callers pass operands already in
 * expression form, such as quoted literals from Variable.ToString.
 */
using System;

namespace Sysabex.WorkBox.Common.WBXPathParser
{
    public class FunctionName
    {
        /// <summary>
        /// Spelled the same as the name emitted by CodingFunction.Celling, so a parser matching on
        /// this constant recognises what the builder writes.
        /// </summary>
        public static string CEL = "celling";
        public static string FLOOR = "floor";
        public static string ROUND = "round";
        public static string SUM = "sum";
        public static string START_WITH = "starts-with";
        public static string CONTAINS = "contains";
        public static string SUB_BEFORE = "substring-before";
        public static string SUB_AFTER = "substring-after";
        public static string STR_LENGTH = "string-length";
        public static string NORM_SPACE = "normalize-space";
        public static string CONCAT = "concat";
        /// <summary>
        /// Carries the ddwrt: prefix, like CodingFunction.DateTime and Variable.TodayDate.
        /// </summary>
        public static string DATE = "ddwrt:FormatDateTime";
    }


    public class Operator
    {
        public static string EQUAL = "=";
        public static string LESS_THEN = "<";
        public static string LESS_THEN_OR_EQ = "<=";
        public static string GRATER_THEN = ">";
        public static string GRATER_THEN_OR_EQ = ">=";
        public static string NOT_EQUAL = "!=";
        public static string ADD = "+";
        public static string SUB = "-";
        public static string MULT = "*";
        /// <summary>
        /// Division and modulo are words, as in XPath, because '/' separates path steps.
        /// </summary>
        public static string DIV = "div";
        public static string MOD = "mod";
    }

    public class Prefix
    {
        public static string Attribute = "@";
        public static string Self = ".";
        public static string Parent = "..";

        /// <summary>
        /// The child step has no prefix: a bare name selects a child.
        /// </summary>
        public static string Child = "";
        public static string AllElements = "*";
        public static string GroupByBeg = "{";
        public static string GroupByEnd = "}";
        public static string FilterBeg = "[";
        public static string FilterEnd = "]";
        /// <summary>
        /// Single space placed on both sides of AND and OR by AddPatternAND and AddPatternOR.
        /// </summary>
        public static string SinglePattern = " ";

        /// <summary>
        /// AND and OR are custom marker strings rather than the XPath keywords "and" and "or".
        /// </summary>
        public static string AND = "&and;";

        public static string SEMICOLON = "{wb*;*}";

        public static string OR = "&or;";

        public static string InternalLogicBeg = "(";
        public static string InternalLogicEnd = ")";
        /// <summary>
        /// Despite its name, Comma is the single quote that delimits string literals; FunSeparator
        /// is the comma between function arguments.
        /// </summary>
        public static string Comma = "'";
        public static string FunSeparator = ",";

    }

    public class Variable
    {
        public static string TodayDate = "ddwrt:Today()";

        /// <summary>
        /// Wraps s in single quotes, so ToString("abc") gives 'abc'. Quotes inside s pass through
        /// unchanged.
        /// </summary>
        public static string ToString(string s)
        {
            return Prefix.Comma + s + Prefix.Comma;
        }

    }
    //metody endcoduja
    public class CodingFunction
    {

        public static string Celling(string s1)
        {
            return "celling(" + s1 + ")";
        }

        public static string Floor(string nb)
        {
            return "floor(" + nb.ToString() + ")";
        }


        public static string Round(string nb)
        {
            return "round(" + nb.ToString() + ")";
        }


        public static string Sum(string s1)
        {
            return "sum(" + s1 + ")";
        }

        public static string StartsWith(string s1, string s2)
        {
            return "starts-with(" + s1 + Prefix.FunSeparator + s2 + ")";
        }

        public static string Contains(string s1, string s2)
        {
            return "contains(" + s1 + Prefix.FunSeparator + s2 + ")";
        }

        public static string SubstringBefore(string s1, string s2)
        {
            return "substring-before(" + s1 + Prefix.FunSeparator + s2 + ")";
        }

        public static string SubstringAfter(string s1, string s2)
        {
            return "substring-after(" + s1 + Prefix.FunSeparator + s2 + ")";
        }

        public static string SubstringLength(string s1)
        {
            return "string-length(" + s1 + ")";
        }

        public static string NormalizeSpace(string s1)
        {
            return "normalize-space(" + s1 + ")";
        }

        public static string Concat(string s1, string s2)
        {
            return "concat(" + s1 + Prefix.FunSeparator + s2 + ")";
        }

        public static string DateTime(string s1)
        {
            return "ddwrt:FormatDateTime(" + s1 + ")";
        }



        public static string Equals(string s1, string s2)
        {
            return s1 + Operator.EQUAL + s2;
        }

        public static string LessThen(string s1, string s2)
        {
            return s1 + Operator.LESS_THEN + s2;
        }

        public static string LessThenOrEq(string s1, string s2)
        {
            return s1 + Operator.LESS_THEN_OR_EQ + s2;
        }

        public static string GraterThen(string s1, string s2)
        {
            return s1 + Operator.GRATER_THEN + s2;
        }

        public static string GraterThenOrEq(string s1, string s2)
        {
            return s1 + Operator.GRATER_THEN_OR_EQ + s2;
        }

        public static string NotEqual(string s1, string s2)
        {
            return s1 + Operator.NOT_EQUAL + s2;
        }


        public static string Add(string s1, string s2)
        {
            return s1 + Operator.ADD + s2;
        }

        public static string Substract(string s1, string s2)
        {
            return s1 + Operator.SUB + s2;
        }

        /// <summary>
        /// The word operator is inserted verbatim, so spacing must come from the operands.
        /// Divide("4 ", " 2") gives "4 div 2", while Divide("4", "2") fuses into "4div2".
        /// </summary>
        public static string Divide(string s1, string s2)
        {
            return s1 + Operator.DIV + s2;
        }

        public static string Multiply(string s1, string s2)
        {
            return s1 + Operator.MULT + s2;
        }

        public static string Modulo(string s1, string s2)
        {
            return s1 + Operator.MOD + s2;
        }

        //dodawnie & i |
        public static string AddPatternAND(string pContent)
        {
            // Prepends " &and; " to the content. The left operand must come before it.
            return Prefix.SinglePattern + Prefix.AND + Prefix.SinglePattern + pContent;
        }

        /// <summary>
        /// Returns " &amp;or; " followed by the content, for appending after a left operand. For
        /// example, "A" + AddPatternOR("B") gives "A &amp;or; B".
        /// </summary>
        public static string AddPatternOR(string pContent)
        {
            return Prefix.SinglePattern + Prefix.OR + Prefix.SinglePattern + pContent;
        }

        //group by and filter
        public static string GroupBy(string s1)
        {
            // Wraps the content in the GroupByBeg and GroupByEnd braces.
            return Prefix.GroupByBeg + s1 + Prefix.GroupByEnd;
        }

        public static string FilterBy(string s1)
        {
            return Prefix.FilterBeg + s1 + Prefix.FilterEnd;
        }



    }
}
