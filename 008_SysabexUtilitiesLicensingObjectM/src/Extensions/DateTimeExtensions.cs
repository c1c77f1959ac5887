using System;
using System.Globalization;
using System.Linq;

namespace Sysabex.Utilities.Licensing.ObjectModel.Extensions
{
    /// <summary>
    /// Extension methods helpful for converting dates to and from strings.
    /// </summary>
    internal static class DateTimeExtensions
    {
        public static string ToInvariantCultureString(this DateTime? date)
        {
            DateTimeFormatInfo dtFormat = CultureInfo.InvariantCulture.DateTimeFormat;
            string dtStr = string.Empty;

            try
            {
                if ((date != null) && date.HasValue)
                {
                    // Uses the invariant general format so the string parses the same on every
                    // culture.
                    dtStr = date.Value.ToString(dtFormat);
                }
            }
            catch (Exception)
            {
                dtStr = string.Empty;
            }

            return dtStr;
        }

        public static DateTime? FromInvariantCultureString(this DateTime? date, string dtStr)
        {
            DateTimeFormatInfo dtFormat = CultureInfo.InvariantCulture.DateTimeFormat;

            DateTime? dt = null;
            try
            {
                if (!string.IsNullOrEmpty(dtStr))
                {
                    // Any parse failure is swallowed and yields null; the date argument itself is
                    // ignored.
                    dt = DateTime.Parse(dtStr, dtFormat);
                }
            }
            catch (Exception)
            {
                dt = null;
            }

            return dt;
        }

		/// <summary>
		/// Calculate the difference in days between the DateTime
		/// and another DateTime, but also taking decimal places into
		/// account and rounding up or down, accordingly.
		/// </summary>
		/// <param name="date">The DateTime to extend</param>
		/// <param name="compareTo">The DateTime to compare to</param>
		/// <returns>The rounded difference in days between the DateTime and the compareTo</returns>
		public static int CalculateDaysDifferenceWithCelling(this DateTime date, DateTime compareTo)
		{
			if (date.Date < compareTo.Date)
			{
				return 0;
			}

			if (date.Date == compareTo.Date)
			{
				return 1;
			}

			// Ceiling counts any part day as a whole one, for example 2.1 days returns 3.
			return (int)Math.Ceiling((date - compareTo).TotalDays);
		}
    }
}
