using Xilium.CefGlue.WindowsForms;

namespace HtmlEditorControl
{
	/// <summary>
	/// The client that an HtmlEditorBrowser hands to its browser.
	/// </summary>
	public class HtmlEditorCefClient : CefWebClient
	{
		public HtmlEditorCefClient(HtmlEditorBrowser editor) : base(editor)
		{
		}
	}
}
