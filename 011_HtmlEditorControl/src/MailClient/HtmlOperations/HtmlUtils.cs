using System.Text.RegularExpressions;

namespace MailClient.HtmlOperations
{
	public static class HtmlUtils
	{
		static readonly Regex lineEnd = new Regex(@"(</(?:p|div|table|tr|ul|ol|li|h[1-6]|blockquote|pre)>|<br\s*/?>)\s*", RegexOptions.IgnoreCase);

		/// <summary>
		/// HTML for reading: a line ends after each closing block element and each line break.
		/// </summary>
		public static string FormatHtml(string html)
		{
			return string.IsNullOrEmpty(html) ? html : lineEnd.Replace(html, "$1\r\n").TrimEnd();
		}
	}
}
