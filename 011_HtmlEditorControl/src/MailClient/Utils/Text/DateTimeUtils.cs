/*
 * Formats a date or a time with the current culture's long pattern and the same culture's names
 * and separators.
 */
using System;
using System.Globalization;

namespace MailClient.Utils.Text
{
	/// <summary>
	/// Dates as the current culture writes them.
	/// </summary>
	public static class DateTimeUtils
	{
		public static string ToLongDateString(DateTime date)
		{
			return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern, CultureInfo.CurrentCulture);
		}

		public static string ToLongTimeString(DateTime date)
		{
			return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, CultureInfo.CurrentCulture);
		}
	}
}
