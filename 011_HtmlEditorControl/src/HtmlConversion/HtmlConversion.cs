using System.Net;

namespace HtmlConversion
{
	/// <summary>
	/// Text made into HTML.
	/// </summary>
	public static class HtmlConversion
	{
		/// <summary>
		/// A URL alone: a scheme's address or one that starts with www.
		/// </summary>
		public const string LinkOnlyRegularExpression = @"^(?:(?:https?|ftp|file|mailto):[^\s<>""]+|www\.[^\s<>""]+)$";

		/// <summary>
		/// Plain text as HTML: markup characters escaped, line breaks as br.
		/// </summary>
		public static string HtmlEscape(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			return WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>");
		}

		/// <summary>
		/// Text for a quoted attribute value.
		/// </summary>
		public static string HtmlAttributeValueEscape(string value)
		{
			return WebUtility.HtmlEncode(value ?? string.Empty);
		}
	}
}
