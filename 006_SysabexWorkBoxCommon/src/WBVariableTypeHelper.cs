/*
 * Maps WBVariableType to .NET type names and parses it from text. It converts values into those
 * types and fixes a single text format for dates. Unknown input falls back instead of failing.
 * Both type mappings default to String. The string conversions yield 0, false, DateTime.MinValue
 * or Guid.Empty when parsing fails. The object conversion yields null when a cast fails.
 */
using System;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Globalization;

namespace Sysabex.WorkBox.Common
{
    public class WBVariableTypeHelper
    {
        /// <summary>
        /// Returns full .NET type names; any enum value not listed also maps to "System.String".
        /// </summary>
        public static string GetSharePointTypeString(WBVariableType variableType)
        {
            switch (variableType)
            {
                case WBVariableType.String:
                    return "System.String";
                case WBVariableType.Int:
                    return "System.Int32";
                case WBVariableType.Bool:
                    return "System.Boolean";
                case WBVariableType.DateTime:
                    return "System.DateTime";
                case WBVariableType.Double:
                    return "System.Double";
                case WBVariableType.Guid:
                    return "System.Guid";
                case WBVariableType.Object:
                    return "System.Object";
                default:
                    return "System.String";
            }
        }

        public static WBVariableType ParseFromXaml(string variableTypeString)
        {
            // Lowercasing first makes the match case-insensitive, so "Int32" and "INT" both give
            // Int. A null argument throws NullReferenceException here.
            variableTypeString = variableTypeString.ToLower();
            WBVariableType result = WBVariableType.String;//there we can set default var-type
            switch (variableTypeString)
            {
                case "string":
                    result = WBVariableType.String;
                    break;
                case "int":
                    result = WBVariableType.Int;
                    break;
                case "int32":
                    result = WBVariableType.Int;
                    break;
                case "bool":
                    result = WBVariableType.Bool;
                    break;
                case "boolean":
                    result = WBVariableType.Bool;
                    break;
                case "datetime":
                    result = WBVariableType.DateTime;
                    break;
                case "double":
                    result = WBVariableType.Double;
                    break;
                case "guid":
                    result = WBVariableType.Guid;
                    break;
                case "object":
                    result = WBVariableType.Object;
                    break;
                default:
                    // Anything unrecognised, such as "decimal" or "", becomes String.
                    result = WBVariableType.String;
                    break;
            }
            return result;
        }

        #region Types convertions
        /// <summary>
        /// Tries a direct Convert.ChangeType first and converts via the value's string only if that
        /// throws. For example, a Guid to typeof(string) fails directly, because Guid is not
        /// IConvertible, but succeeds through ToString. A second failure propagates.
        /// </summary>
        public static object ConvertType(Type type, object value)
        {
            object result;

            try
            {
                result = Convert.ChangeType(value, type);
            }
            catch
            {
                result = Convert.ChangeType(value.ToString(), type);
            }

            return result;
        }

        /// <summary>
        /// The casts unbox, so the boxed type must match exactly. A boxed long with Int throws
        /// InvalidCastException, which is caught, and the method returns null. A null paramValue
        /// also gives null, except for Object, which passes it through.
        /// </summary>
        public static object ConvertType(WBVariableType variableType, object paramValue)
        {
            object result = null;
            try
            {
                switch (variableType)
                {
                    case WBVariableType.String:
                        result = paramValue.ToString();
                        break;
                    case WBVariableType.Int:
                        result = (int)paramValue;
                        break;
                    case WBVariableType.Bool:
                        result = (bool)paramValue;
                        break;
                    case WBVariableType.DateTime:
                        result = (DateTime)paramValue;
                        break;
                    case WBVariableType.Double:
                        result = (Double)paramValue;
                        break;
                    case WBVariableType.Guid:
                        result = (Guid)paramValue;
                        break;
                    case WBVariableType.Object:
                        result = paramValue;
                        break;
                    default:
                        result = paramValue.ToString();
                        break;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Parse failures give default values rather than exceptions. Int and Double use the
        /// current culture. Bool accepts only "true" or "false" in any case, so "1" gives false. An
        /// invalid or null Guid gives Guid.Empty.
        /// </summary>
        public static object ConvertType(WBVariableType variableType, string paramValue)
        {
            object result = null;
            switch (variableType)
            {
                case WBVariableType.String:
                    {
                        string tmp = String.Empty;
                        tmp = (string)paramValue;
                        result = tmp;
                    }
                    break;
                case WBVariableType.Int:
                    {
                        int tmp = 0;
                        int.TryParse(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.Bool:
                    {
                        bool tmp = false;
                        bool.TryParse(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.DateTime:
                    {
                        // The DateTime.Now start value is always overwritten: TryParseExact sets
                        // its out value to DateTime.MinValue on failure, so "abc" yields
                        // DateTime.MinValue.
                        DateTime tmp = DateTime.Now;
                        DateTimeFromString(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.Double:
                    {
                        double tmp = 0;
                        double.TryParse(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.Guid:
                    {
                        Guid tmp = Guid.Empty;
                        try
                        {
                            tmp = new Guid(paramValue);
                        }
                        catch
                        {
                        }

                        result = tmp;
                    }
                    break;
                case WBVariableType.Object:
                    {
                        result = paramValue;
                    }
                    break;
                default:
                    {
                        string tmp = String.Empty;
                        tmp = (string)paramValue;
                        result = tmp;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same as the overload without a culture, except that Double is parsed with
        /// ci.NumberFormat. "1,5" gives 1.5 under a culture whose decimal separator is a comma.
        /// Under the invariant culture the comma is a group separator, so the result is 15. Any
        /// parse error gives 0.
        /// </summary>
        public static object ConvertType(WBVariableType variableType, string paramValue, CultureInfo ci)
        {
            object result = null;
            switch (variableType)
            {
                case WBVariableType.String:
                    {
                        string tmp = String.Empty;
                        tmp = (string)paramValue;
                        result = tmp;
                    }
                    break;
                case WBVariableType.Int:
                    {
                        int tmp = 0;
                        int.TryParse(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.Bool:
                    {
                        bool tmp = false;
                        bool.TryParse(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.DateTime:
                    {
                        DateTime tmp = DateTime.Now;
                        DateTimeFromString(paramValue, out tmp);
                        result = tmp;
                    }
                    break;
                case WBVariableType.Double:
                    {
                        double tmp = 0;
                        try
                        {
                            tmp = double.Parse(paramValue, ci.NumberFormat);
                        }
                        catch
                        {
                            tmp = 0;
                        }
                        result = tmp;
                    }
                    break;
                case WBVariableType.Guid:
                    {
                        Guid tmp = Guid.Empty;
                        try
                        {
                            tmp = new Guid(paramValue);
                        }
                        catch
                        {
                        }

                        result = tmp;
                    }
                    break;
                case WBVariableType.Object:
                    {
                        result = paramValue;
                    }
                    break;
                default:
                    {
                        string tmp = String.Empty;
                        tmp = (string)paramValue;
                        result = tmp;
                    }
                    break;
            }
            return result;
        }

        #endregion

        #region DateTime serialization

        /// <summary>
        /// Used both to write and to parse dates, so changing it at runtime affects both
        /// directions.
        /// </summary>
        public static string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static string DateTimeFormatChangeStateExample = "yyyy-MM-dd 00:00:00";

        public static string DateTimeToString(DateTime dt)
        {
            // Formatted with the current culture, whose time separator stands in for ':' in a
            // custom format.
            string formattedDt = dt.ToString(DateTimeFormat);
            return formattedDt;
        }

        public static bool DateTimeFromString(string dtString, out DateTime dt)
        {
            // The format must match exactly, for example "2020-01-31 13:05:00". On failure it
            // returns false and dt is DateTime.MinValue.
            bool result = DateTime.TryParseExact(dtString, DateTimeFormat, null, DateTimeStyles.AdjustToUniversal, out dt);
            return result;
        }

        #endregion
    }
}
