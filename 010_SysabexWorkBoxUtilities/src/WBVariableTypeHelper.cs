/*
 * Converts workflow variable values between their typed form and the string form they are stored
 * in, choosing the conversion by WBVariableType. Parse and ToString are used in pairs with the
 * same culture so that a value round-trips.
 */
using System;
using System.Globalization;

namespace Sysabex.WorkBox.Utilities
{
	/// <summary>
	/// Helper methods for WBVariableType
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
	internal class WBVariableTypeHelper
	{
		/// <summary>
		/// A malformed value makes the matching Parse or constructor throw; nothing is caught here.
		/// Bool and Guid ignore the culture. Object, Hashtable and String return the text
		/// unchanged.
		/// </summary>
		public static object Parse(WBVariableType variableType, string paramValue, CultureInfo ci)
		{
			switch (variableType)
			{
				case WBVariableType.Bool:
					return bool.Parse(paramValue);
				case WBVariableType.DateTime:
					return DateTime.Parse(paramValue, ci.DateTimeFormat);
				case WBVariableType.Double:
					return double.Parse(paramValue, ci.NumberFormat);
				case WBVariableType.Guid:
					return new Guid(paramValue);
				case WBVariableType.Int:
					return int.Parse(paramValue, ci.NumberFormat);
				case WBVariableType.Object:
					return paramValue;
				case WBVariableType.String:
				default:
					return paramValue;
			}
		}

		/// <summary>
		/// The boxed value must already be the matching type, or the cast throws. Double 1.5 with
		/// the German culture gives "1,5". For Object, a null value throws when ToString is called.
		/// </summary>
		public static string ToString(WBVariableType variableType, object paramValue, CultureInfo ci)
		{
			switch (variableType)
			{
				case WBVariableType.Bool:
					return ((bool)paramValue).ToString();
				case WBVariableType.DateTime:
					return ((DateTime)paramValue).ToString(ci.DateTimeFormat);
				case WBVariableType.Double:
					return ((double)paramValue).ToString(ci.NumberFormat);
				case WBVariableType.Guid:
					return ((Guid)paramValue).ToString();
				case WBVariableType.Int:
					return ((Int32)paramValue).ToString(ci.NumberFormat);
				case WBVariableType.Object:
					return paramValue.ToString();
				case WBVariableType.String:
				default:
					return (string)paramValue;
			}
		}
	}
}
