using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// The application a program that uses CefWebBrowserEx hands to CefRuntime.Initialize.
	/// </summary>
	public class CefWebBrowserExApp : CefApp
	{
		protected override CefRenderProcessHandler GetRenderProcessHandler()
		{
			return new CefWebBrowserExRenderProcessHandler();
		}
	}
}
