/*
 * Runs script in the page of a CEF browser control and gets values back by sending process
 * messages to the renderer and matching the answers. EvaluateJavaScript files each callback under
 * a fresh id carried in the message name. OnProcessMessageReceived removes and calls that callback
 * when the renderer answers with the same name. The same handler raises JsFunctionCallback for
 * calls of registered page functions, and OnDocumentChange when the main frame's document is
 * ready. The editing helpers build script strings from encoded literals, and GetColorFromString
 * turns CSS colours into Color values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MailClient.Utils.Text;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// A browser control whose page script is run, evaluated and called back through process
	/// messages to the render-process handler of this library (CefWebBrowserExApp).
	/// </summary>
	public class CefWebBrowserEx : CefWebBrowser
	{
		/// <summary>
		/// The id is appended to this prefix, so the seventh evaluation is sent as "evaluate:7" and
		/// is answered under that same name.
		/// </summary>
		internal const string EvaluateMessage = "evaluate:";
		internal const string RegisterFunctionMessage = "registerFunction";
		internal const string FunctionCallbackMessage = "functionCallback";
		internal const string DocumentReadyMessage = "documentReady";

		public delegate void HtmlCallback(string html);
		public delegate void HtmlAndTextCallback(string html, string text);
		public delegate void JsFunctionCallbackHandler(CefProcessMessage message, CefFrame frame);

		/// <summary>
		/// Callbacks wait here under their id until the answer arrives, and are removed only then.
		/// </summary>
		private readonly Dictionary<int, Action<CefProcessMessage>> evaluateCallbacks = new Dictionary<int, Action<CefProcessMessage>>();
		/// <summary>
		/// Pre-incremented before each use, so the first id is 1.
		/// </summary>
		private int lastEvaluateId;

		public event JsFunctionCallbackHandler JsFunctionCallback;

		/// <summary>
		/// A drag that started in this control is under way.
		/// </summary>
		public bool IsDragging { get; private set; }

		/// <summary>
		/// With new, this method hides the base one, so only calls made through this type set
		/// IsDragging. The finally block clears it even when the drag throws.
		/// </summary>
		public new DragDropEffects DoDragDrop(object data, DragDropEffects allowedEffects)
		{
			IsDragging = true;
			try
			{
				return base.DoDragDrop(data, allowedEffects);
			}
			finally
			{
				IsDragging = false;
			}
		}

		public void ExecuteJavaScript(string code)
		{
			// Without a browser, nothing runs.
			Browser?.GetMainFrame().ExecuteJavaScript(code, null, 0);
		}

		public void ExecuteJavaScript(string code, CefFrame frame)
		{
			// Runs the script in the given frame, such as the one a JsFunctionCallback handler
			// receives.
			frame.ExecuteJavaScript(code, null, 0);
		}

		public void ExecuteJavaScript(string code, string url)
		{
			Browser?.GetMainFrame().ExecuteJavaScript(code, url, 0);
		}

		public void EvaluateJavaScript(string script, Action<CefProcessMessage> callback)
		{
			EvaluateJavaScript(new[] { script }, callback);
		}

		/// <summary>
		/// The answer holds one value per script, by index.
		/// </summary>
		public void EvaluateJavaScript(string[] scripts, Action<CefProcessMessage> callback)
		{
			// Without a browser, the callback is neither stored nor ever called.
			if (Browser == null)
				return;
			var id = ++lastEvaluateId;
			evaluateCallbacks[id] = callback;
			var message = CefProcessMessage.Create(EvaluateMessage + id);
			for (int i = 0; i < scripts.Length; i++)
				message.Arguments.SetString(i, scripts[i]);
			// Each script goes at the argument index of its place in the array.
			Browser.SendProcessMessage(CefProcessId.Renderer, message);
		}

		/// <summary>
		/// Defines a page function of that name in every page context. Called with an element, it
		/// raises JsFunctionCallback with the name, the element's properties, its bounding
		/// rectangle and its href.
		/// </summary>
		public void RegisterFunctionCallback(string name, params string[] properties)
		{
			var message = CefProcessMessage.Create(RegisterFunctionMessage);
			// Argument 0 is the function name, and the property names follow from index 1.
			message.Arguments.SetString(0, name);
			for (int i = 0; i < properties.Length; i++)
				message.Arguments.SetString(i + 1, properties[i]);
			Browser?.SendProcessMessage(CefProcessId.Renderer, message);
		}

		protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
		{
			Action<CefProcessMessage> callback;
			int id;
			// An evaluate answer with an unparsable or unknown id is not consumed here and falls
			// through to the base handler.
			if (message.Name.StartsWith(EvaluateMessage) && int.TryParse(message.Name.Substring(EvaluateMessage.Length), out id) && evaluateCallbacks.TryGetValue(id, out callback))
			{
				// The callback is removed before it is called, so it runs at most once.
				evaluateCallbacks.Remove(id);
				callback(message);
				return true;
			}
			if (message.Name == FunctionCallbackMessage)
			{
				JsFunctionCallback?.Invoke(message, browser.GetMainFrame());
				return true;
			}
			if (message.Name == DocumentReadyMessage)
			{
				// Document readiness is reported as a StartLoad change of the main frame.
				OnDocumentChange(new DocumentChangeEventArgs(DocumentChangeType.StartLoad, browser.GetMainFrame()));
				return true;
			}
			return base.OnProcessMessageReceived(browser, sourceProcess, message);
		}

		/// <summary>
		/// Does nothing here; a subclass overrides it to react to document changes.
		/// </summary>
		protected virtual void OnDocumentChange(DocumentChangeEventArgs e)
		{
		}

		public void SetSelectedText(string text)
		{
			// The text is encoded so that quotes, line breaks and angle brackets cannot end the
			// single-quoted literal.
			ExecuteJavaScript("document.execCommand('insertText', false, '" + JsUtils.JavaScriptStringEncode(text) + "');");
		}

		public void SetSelectedHtml(string html)
		{
			ExecuteJavaScript("document.execCommand('insertHTML', false, '" + JsUtils.JavaScriptStringEncode(html) + "');");
		}

		public void SetInnerHtml(string html)
		{
			// Replaces the entire body content.
			ExecuteJavaScript("document.body.innerHTML = '" + JsUtils.JavaScriptStringEncode(html) + "';");
		}

		/// <summary>
		/// A style element with that id in the head, replaced if present.
		/// </summary>
		public void InsertStyle(string css, string id)
		{
			// The id is encoded into both the lookup and the assignment. The css is encoded for
			// the textContent literal.
			ExecuteJavaScript(
				"var style = document.getElementById('" + JsUtils.JavaScriptStringEncode(id) + "'); " +
				"if (!style) { style = document.createElement('style'); style.id = '" + JsUtils.JavaScriptStringEncode(id) + "'; document.head.appendChild(style); } " +
				"style.textContent = '" + JsUtils.JavaScriptStringEncode(css) + "';");
		}

		public void GetSelectedText(HtmlCallback callback)
		{
			EvaluateJavaScript("document.getSelection().toString()", message => callback(message.Arguments.GetString(0)));
		}

		public void GetSelectedHtmlAndText(HtmlAndTextCallback callback)
		{
			// Two scripts are sent, so the HTML arrives at index 0 and the text at index 1. The
			// HTML is not cleaned, because the clean type is null.
			EvaluateJavaScript(new[] { SelectedHtmlScript(null), "document.getSelection().toString()" },
				message => callback(message.Arguments.GetString(0), message.Arguments.GetString(1)));
		}

		public void GetCleanedInnerHtml(HtmlCallback callback, HtmlCleanType cleanType)
		{
			// The body is cloned so the cleaning changes only the copy, never the page being
			// edited; CleanScript works on the variable div.
			EvaluateJavaScript("(function() { var div = document.body.cloneNode(true); " + CleanScript(cleanType) + " return div.innerHTML; })()",
				message => callback(message.Arguments.GetString(0)));
		}

		public void GetCleanedSelectedHtml(HtmlCallback callback, HtmlCleanType cleanType)
		{
			EvaluateJavaScript(SelectedHtmlScript(cleanType), message => callback(message.Arguments.GetString(0)));
		}

		private static string SelectedHtmlScript(HtmlCleanType? cleanType)
		{
			// Each range of the selection is cloned into one detached div, so a multi-range
			// selection joins into one HTML string.
			return "(function() { var selection = document.getSelection(); var div = document.createElement('div'); " +
				"for (var i = 0; i < selection.rangeCount; i++) div.appendChild(selection.getRangeAt(i).cloneContents()); " +
				(cleanType.HasValue ? CleanScript(cleanType.Value) : "") + " return div.innerHTML; })()";
		}

		/// <summary>
		/// SpanNoAttributes: a span without attributes is replaced by its contents.
		/// </summary>
		private static string CleanScript(HtmlCleanType cleanType)
		{
			// The script is the same for any cleanType. querySelectorAll returns spans in document
			// order, so walking backwards unwraps inner spans before the spans that contain them.
			return "var spans = div.querySelectorAll('span'); " +
				"for (var i = spans.length - 1; i >= 0; i--) { var span = spans[i]; if (span.attributes.length == 0) { " +
				"while (span.firstChild) span.parentNode.insertBefore(span.firstChild, span); span.parentNode.removeChild(span); } }";
		}

		/// <summary>
		/// The selection's HTML and text go to the clipboard.
		/// </summary>
		public void Copy()
		{
			// The clipboard is written later, when the renderer's answer arrives.
			GetSelectedHtmlAndText((html, text) => ClipboardHelper.CopyToClipboard(html, text));
		}

		/// <summary>
		/// In HTML made from plain text, each second space of a run is a non-breaking one, so the
		/// run keeps its width.
		/// </summary>
		public static string ReplaceMultipleSpaces(string html)
		{
			// Replace works left to right without overlap: three spaces become " &nbsp; " and four
			// become " &nbsp; &nbsp;". Null gives null.
			return html?.Replace("  ", " &nbsp;");
		}

		/// <summary>
		/// A CSS colour: rgb(), rgba(), #rgb, #rrggbb or a name. An empty, unknown or fully
		/// transparent colour is Color.Empty.
		/// </summary>
		public static Color GetColorFromString(string color)
		{
			if (string.IsNullOrWhiteSpace(color))
				return Color.Empty;
			color = color.Trim();
			var rgb = Regex.Match(color, @"^rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*(?:,\s*([\d.]+)\s*)?\)$", RegexOptions.IgnoreCase);
			if (rgb.Success)
			{
				// A missing alpha counts as opaque.
				double alpha = rgb.Groups[4].Success ? double.Parse(rgb.Groups[4].Value, CultureInfo.InvariantCulture) : 1;
				if (alpha == 0)
					return Color.Empty;
				// Alpha above 1 is clamped before scaling. For example, rgba(10, 20, 30, 0.5)
				// gives alpha Math.Round(127.5), which is 128.
				return Color.FromArgb((int)Math.Round(Math.Min(alpha, 1) * 255), Channel(rgb, 1), Channel(rgb, 2), Channel(rgb, 3));
			}
			var hex = Regex.Match(color, @"^#([0-9a-f]{3}|[0-9a-f]{6})$", RegexOptions.IgnoreCase);
			if (hex.Success)
			{
				var digits = hex.Groups[1].Value;
				if (digits.Length == 3)
					digits = string.Concat(digits[0], digits[0], digits[1], digits[1], digits[2], digits[2]);
				// The parsed integer has no alpha byte, so the outer FromArgb sets alpha to 255.
				return Color.FromArgb(255, Color.FromArgb(int.Parse(digits, NumberStyles.HexNumber)));
			}
			var named = Color.FromName(color);
			return named.IsKnownColor ? named : Color.Empty;
		}

		private static int Channel(Match match, int group)
		{
			// A channel above 255 is clamped, so 300 becomes 255.
			return Math.Min(255, int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture));
		}
	}

	public enum HtmlCleanType
	{
		SpanNoAttributes,
	}

	public enum DocumentChangeType
	{
		StartLoad,
		ObjectElements,
	}

	public class DocumentChangeEventArgs : EventArgs
	{
		public DocumentChangeEventArgs(DocumentChangeType changeType, CefFrame frame)
		{
			ChangeType = changeType;
			Frame = frame;
		}

		public DocumentChangeType ChangeType { get; private set; }

		public CefFrame Frame { get; private set; }
	}
}
