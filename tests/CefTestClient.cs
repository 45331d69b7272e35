/*
 * Fixtures shared by the browser tests: CefTest opens browsers, loads strings and reads frame
 * source or text, waiting on the UI thread for each result. CefTestClient records each handler
 * callback as a short string in Events, such as "end URL status", and answers through delegates a
 * test may replace. CefTestApp initializes CefRuntime once, in its static constructor, and records
 * render-process callbacks in static members that tests read and reset. Tests rely on the exact
 * format of these strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xilium.CefGlue;

namespace Tests
{
	static class CefTest
	{
		/// <summary>
		/// A browser with a recording client, told of its creation; with html, that page loaded.
		/// </summary>
		public static CefTestClient Open(string url, string html)
		{
			// Calling it makes the static constructor run CefRuntime.Initialize, once per process.
			CefTestApp.Initialize();
			var client = new CefTestClient();
			Ui.Run(() => CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings(), url));
			// With a start URL, it also waits for the first load end; without one, creation is
			// enough.
			Ui.WaitFor(() => client.Browser != null && (url == null || client.Events.Any(e => e.StartsWith("end "))), "created");
			if (html != null)
				LoadString(client, html, "http://test/page.html");
			return client;
		}

		public static void LoadString(CefTestClient client, string html, string url)
		{
			// Counts earlier load ends so that the wait needs a new one; an earlier event could
			// carry the same text.
			var ends = client.Events.Count(e => e.StartsWith("end "));
			Ui.Run(() => client.Browser.GetMainFrame().LoadString(html, url));
			Ui.WaitFor(() => client.Events.Count(e => e.StartsWith("end ")) > ends, "load end");
		}

		public static string Source(CefFrame frame) => Visit(visitor => frame.GetSource(visitor));

		public static string Text(CefFrame frame) => Visit(visitor => frame.GetText(visitor));

		/// <summary>
		/// Runs the call on the UI thread, then polls until the visitor stores a value; Value is
		/// null until then, so an empty page still ends the wait.
		/// </summary>
		static string Visit(Action<StringVisitor> call)
		{
			var visitor = new StringVisitor();
			Ui.Run(() => call(visitor));
			Ui.WaitFor(() => visitor.Value != null, "visited");
			return visitor.Value;
		}

		public class StringVisitor : CefStringVisitor
		{
			public string Value;

			protected override void Visit(string value) => Value = value;
		}
	}

	/// <summary>
	/// A CEF program's client: records what its handlers are told, answers as set.
	/// </summary>
	class CefTestClient : CefClient
	{
		public readonly List<string> Events = new List<string>();
		public CefBrowser Browser;
		/// <summary>
		/// By default nothing is cancelled, loads continue and redirect targets are kept.
		/// </summary>
		public Func<CefRequest, bool> BeforeBrowse = request => false;
		public Func<CefRequest, CefReturnValue> BeforeResourceLoad = request => CefReturnValue.Continue;
		public Func<string, string> Redirect = url => url;
		public bool CancelPopup;
		public List<CefResponse> Responses = new List<CefResponse>();
		public List<(CefUrlRequestStatus status, long length)> Completions = new List<(CefUrlRequestStatus, long)>();
		public CefContextMenuParams MenuParams;
		public CefProcessMessage Message;

		public bool Saw(string e) => Events.Contains(e);

		/// <summary>
		/// Each call returns a new handler object, and all of them write to this client.
		/// </summary>
		protected override CefLifeSpanHandler GetLifeSpanHandler() => new LifeSpan(this);
		protected override CefLoadHandler GetLoadHandler() => new Load(this);
		protected override CefRequestHandler GetRequestHandler() => new Request(this);
		protected override CefDisplayHandler GetDisplayHandler() => new Display(this);
		protected override CefContextMenuHandler GetContextMenuHandler() => new ContextMenu(this);

		protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
		{
			// "documentReady" messages are left unhandled and not recorded.
			if (message.Name == "documentReady")
				return false;
			// Keeps only the most recent message.
			Message = message;
			Events.Add("message " + sourceProcess + " " + message.Name);
			return true;
		}

		class LifeSpan : CefLifeSpanHandler
		{
			readonly CefTestClient c;
			public LifeSpan(CefTestClient c) { this.c = c; }
			protected override void OnAfterCreated(CefBrowser browser) { c.Browser = browser; c.Events.Add("created"); }
			protected override void OnBeforeClose(CefBrowser browser) => c.Events.Add("before close");
			/// <summary>
			/// Returning false lets the close go on, so "do close" is followed by "before close".
			/// </summary>
			protected override bool DoClose(CefBrowser browser) { c.Events.Add("do close"); return false; }
			protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
			{
				c.Events.Add("popup " + targetUrl + " " + targetFrameName);
				// Popups are allowed unless CancelPopup is set.
				return c.CancelPopup;
			}
		}

		class Load : CefLoadHandler
		{
			readonly CefTestClient c;
			public Load(CefTestClient c) { this.c = c; }
			protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType) => c.Events.Add("start " + frame.Url);
			protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode) => c.Events.Add("end " + frame.Url + " " + httpStatusCode);
			protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) => c.Events.Add("error " + (int)errorCode + " " + failedUrl);
		}

		class Request : CefRequestHandler
		{
			readonly CefTestClient c;
			public Request(CefTestClient c) { this.c = c; }
			protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
			{
				// Format is "browse URL userGesture", with " redirect" added for redirects.
				c.Events.Add("browse " + request.Url + " " + userGesture + (isRedirect ? " redirect" : ""));
				return c.BeforeBrowse(request);
			}
			protected override CefReturnValue OnBeforeResourceLoad(CefBrowser browser, CefFrame frame, CefRequest request, CefRequestCallback callback) => c.BeforeResourceLoad(request);
			/// <summary>
			/// Whatever Redirect returns becomes the new URL, null included.
			/// </summary>
			protected override void OnResourceRedirect(CefBrowser browser, CefFrame frame, CefRequest request, ref string newUrl) => newUrl = c.Redirect(newUrl);
			protected override bool OnResourceResponse(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response)
			{
				c.Responses.Add(response);
				// Returning false leaves the response unchanged.
				return false;
			}
			protected override void OnResourceLoadComplete(CefBrowser browser, CefFrame frame, CefRequest request, CefResponse response, CefUrlRequestStatus status, long receivedContentLength) => c.Completions.Add((status, receivedContentLength));
		}

		class Display : CefDisplayHandler
		{
			readonly CefTestClient c;
			public Display(CefTestClient c) { this.c = c; }
			protected override void OnTitleChange(CefBrowser browser, string title) => c.Events.Add("title " + title);
		}

		class ContextMenu : CefContextMenuHandler
		{
			readonly CefTestClient c;
			public ContextMenu(CefTestClient c) { this.c = c; }
			protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
			{
				c.MenuParams = state;
				// Adds one item, 26500 "Custom", which the context-menu test looks for.
				model.AddItem(26500, "Custom");
			}
		}
	}

	/// <summary>
	/// The application handed to CefRuntime, that of CefWebBrowserEx: its render-process handler
	/// also records into statics, since one is made per browser.
	/// </summary>
	class CefTestApp : MailClient.Common.UI.Controls.CefWebBrowserEx.CefWebBrowserExApp
	{
		public static readonly List<string> Events = new List<string>();
		public static Func<CefRequest, bool> BeforeNavigation = request => false;
		public static Action<CefFrame, CefV8Context> ContextCreated = (frame, context) => { };

		static CefTestApp()
		{
			CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new CefTestApp(), IntPtr.Zero);
		}

		/// <summary>
		/// Empty on purpose: calling it only makes the static constructor run first.
		/// </summary>
		public static void Initialize()
		{
		}

		/// <summary>
		/// Returns a new handler on each call.
		/// </summary>
		protected override CefRenderProcessHandler GetRenderProcessHandler() => new RenderHandler();

		public class RenderHandler : MailClient.Common.UI.Controls.CefWebBrowserEx.CefWebBrowserExRenderProcessHandler
		{
			protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
			{
				Events.Add("render message " + sourceProcess + " " + message.Name + " " + message.Arguments.GetString(0));
				// Records first, then leaves handling to the base handler.
				return base.OnProcessMessageReceived(browser, sourceProcess, message);
			}
			protected override bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigationType, bool isRedirect)
			{
				Events.Add("navigation " + navigationType + " " + request.Url);
				return BeforeNavigation(request);
			}
			protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
			{
				// The base handler runs before the event is recorded and the test hook is called.
				base.OnContextCreated(browser, frame, context);
				Events.Add("context created");
				ContextCreated(frame, context);
			}
			protected override void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context) => Events.Add("context released");
		}
	}
}
