/*
 * Puts HTML on the clipboard wrapped in the CF_HTML header, with plain text as a second format,
 * and reads the marked fragment back from such data. ToHtmlFormat writes byte offsets counted from
 * the start of the whole data. GetHtmlFromDataObject uses the same offsets to cut the fragment
 * out.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// HTML on the clipboard in the "HTML Format" (CF_HTML), with its text beside it.
	/// </summary>
	public static class ClipboardHelper
	{
		const string Header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
		const string StartFragment = "<!--StartFragment-->";
		const string EndFragment = "<!--EndFragment-->";

		public static void CopyToClipboard(string html, string text)
		{
			var data = new DataObject();
			data.SetData(DataFormats.Html, ToHtmlFormat(html));
			data.SetData(DataFormats.UnicodeText, text ?? string.Empty);
			// Passing true keeps the data on the clipboard after the program exits.
			Clipboard.SetDataObject(data, true);
		}

		/// <summary>
		/// The fragment of "HTML Format" data, else null.
		/// </summary>
		public static string GetHtmlFromDataObject(IDataObject data)
		{
			var html = data?.GetData(DataFormats.Html) as string;
			if (html == null)
				return null;
			var start = Regex.Match(html, @"StartFragment:(\d+)");
			var end = Regex.Match(html, @"EndFragment:(\d+)");
			if (!start.Success || !end.Success)
				return html;
			// The offsets count the UTF-8 bytes of the data.
			var bytes = Encoding.UTF8.GetBytes(html);
			int from = int.Parse(start.Groups[1].Value), to = int.Parse(end.Groups[1].Value);
			// Reversed offsets, or offsets past the end of the data, give back the whole data.
			return from <= to && to <= bytes.Length ? Encoding.UTF8.GetString(bytes, from, to - from) : html;
		}

		static string ToHtmlFormat(string html)
		{
			var prefix = "<html><body>" + StartFragment;
			var suffix = EndFragment + "</body></html>";
			// D10 pads each offset to ten digits, so the header has the same length whatever the
			// numbers are, and formatting it with zeros measures it. The header is ASCII, so its
			// length in characters equals its length in bytes.
			int headerLength = string.Format(Header, 0, 0, 0, 0).Length;
			int startHtml = headerLength;
			int startFragment = startHtml + Encoding.UTF8.GetByteCount(prefix);
			int endFragment = startFragment + Encoding.UTF8.GetByteCount(html ?? string.Empty);
			int endHtml = endFragment + Encoding.UTF8.GetByteCount(suffix);
			return string.Format(Header, startHtml, endHtml, startFragment, endFragment) + prefix + html + suffix;
		}
	}
}
