/*
 * Tests of browser creation, page loading, history, frames, request handling, redirects and
 * navigation policy. Each test runs browser calls on the UI thread through Ui.Run, then polls with
 * Ui.WaitFor until CefTestClient has recorded the expected event strings. TestSchemeFactory serves
 * one fixed page for registered schemes, and how its handler answers depends on how the URL ends:
 * "declined", "refused", "pending" or anything else. CefApp.Instance and the static hooks on
 * CefTestApp are process-wide, so tests that change them restore them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class CefBrowserTests
	{
		static CefTestClient Open(string html) => CefTest.Open(null, html);

		static void LoadString(CefTestClient client, string html, string url) => CefTest.LoadString(client, html, url);

		[Fact]
		public void CreateBrowserAppliesSettingsAndLoadsTheStartUrl()
		{
			// Makes sure the static constructor of CefTestApp has run CefRuntime.Initialize before
			// the scheme factory is registered.
			CefTestApp.Initialize();
			CefRuntime.RegisterSchemeHandlerFactory("res", null, new TestSchemeFactory());
			var client = new CefTestClient();
			// A program whose application has no render-process handler.
			var app = CefApp.Instance;
			// CefApp.Instance is shared by every test, so the previous application is put back in
			// the finally block.
			CefApp.Instance = new BareApp();
			try
			{
				// The settings are checked against the web view's preferences afterwards; the %20
				// in the URL stays encoded in every recorded event.
				Ui.Run(() => CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings { DefaultFontSize = 20, StandardFontFamily = "Arial" }, new Uri("res://host/a%20b.html")));
				Ui.WaitFor(() => client.Saw("end res://host/a%20b.html 200"), "load end");
			}
			finally
			{
				CefApp.Instance = app;
			}
			// Expected order: creation, the browse check with userGesture False, load start, then
			// load end with the 200 status from the handler's GetResponseHeaders.
			Assert.Equal(new[] { "created", "browse res://host/a%20b.html False", "start res://host/a%20b.html", "end res://host/a%20b.html 200" }, client.Events.ToArray());
			var preferences = client.Browser.GetHost().GetWebView().Preferences;
			Assert.Equal(20, preferences.DefaultFontSize);
			Assert.Equal("Arial", preferences.StandardFontFamily);

			var blank = new CefTestClient();
			// Without a start URL, creation is the only event; Ui.Settle below lets any pending
			// work run so that a stray load event would be caught.
			Ui.Run(() => CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), blank, new CefBrowserSettings()));
			Ui.WaitFor(() => blank.Browser != null, "blank browser");
			Ui.Settle();
			Assert.Equal(new[] { "created" }, blank.Events);
		}

		class BareApp : CefApp
		{
		}
	
		[Fact]
		public void LoadsStringsFilesAndBlankAndReportsErrors()
		{
			// The "title" event comes from the display handler when the loaded page sets its
			// title.
			var client = Open("<html><head><title>Hello</title></head><body>x</body></html>");
			Assert.Contains("title Hello", client.Events);
			Assert.Equal("http://test/page.html", Ui.Run(() => client.Browser.GetMainFrame().Url));

			// GetTempFileName creates an empty file; appending ".html" gives a second, new path
			// that is then written and loaded from disk.
			var file = Path.GetTempFileName() + ".html";
			File.WriteAllText(file, "<p>from disk</p>");
			Ui.Run(() => client.Browser.GetMainFrame().LoadRequest(new CefRequest(new Foundation.NSUrlRequest(new Foundation.NSUrl(file, false)))));
			// Any load end whose URL starts with "file:" counts, since the exact form of the file
			// URL is not fixed here.
			Ui.WaitFor(() => client.Events.Any(e => e.StartsWith("end file:")), "file load");
			Assert.Contains("from disk", CefTest.Text(client.Browser.GetMainFrame()));

			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("about:blank"));
			Ui.WaitFor(() => client.Saw("end about:blank 200"), "blank load");
			Assert.True(Ui.Run(() => client.Browser.HasDocument));

			// The .invalid host never resolves; the test expects error -1009 and then a load end
			// as the final event.
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("http://network.invalid/"));
			Ui.WaitFor(() => client.Saw("error -1009 http://network.invalid/"), "load error");
			Assert.StartsWith("end ", client.Events.Last());
		}

		[Fact]
		public void HistoryAndLoadingState()
		{
			var client = Open("<p>one</p>");
			LoadString(client, "<p>two</p>", "http://test/two.html");
			Assert.True(Ui.Run(() => client.Browser.CanGoBack));
			Assert.False(Ui.Run(() => client.Browser.CanGoForward));
			Ui.Run(() => client.Browser.GoBack());
			Ui.WaitFor(() => client.Events.Last() == "end http://test/page.html 200", "back");
			Assert.True(Ui.Run(() => client.Browser.CanGoForward));
			Assert.Contains("one", CefTest.Text(client.Browser.GetMainFrame()));
			Ui.Run(() => client.Browser.GoForward());
			Ui.WaitFor(() => client.Events.Last() == "end http://test/two.html 200", "forward");
			// The last event already equals the reload's expected string, so the wait also
			// requires the event count to grow.
			var ends = client.Events.Count;
			Ui.Run(() => client.Browser.ReloadIgnoreCache());
			Ui.WaitFor(() => client.Events.Count > ends && client.Events.Last() == "end http://test/two.html 200", "reload");

			// The "pending" handler never calls its callback, so the load stays in progress until
			// StopLoad.
			CefRuntime.RegisterSchemeHandlerFactory("res", null, new TestSchemeFactory());
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("res://host/pending"));
			Ui.WaitFor(() => client.Browser.IsLoading, "loading");
			Ui.Run(() => client.Browser.StopLoad());
			Assert.False(Ui.Run(() => client.Browser.IsLoading));
			Assert.True(client.Browser.IsSame(client.Browser));
			// Open(null) creates a second, separate browser, which must not compare as the same.
			Assert.False(client.Browser.IsSame(Open(null).Browser));
			Assert.NotEqual(0, client.Browser.Identifier);
		}

		[Fact]
		public void FramesOfAPageWithAnIframe()
		{
			// The srcdoc iframe loads as a child frame, so two load end events are expected: main
			// and child.
			var client = Open("<iframe name='child' srcdoc='<title>inner</title><p>inner</p>'></iframe>");
			Ui.WaitFor(() => client.Events.Count(e => e.StartsWith("end ")) >= 2, "child load");
			var browser = client.Browser;
			Assert.Equal(2, Ui.Run(() => browser.FrameCount));
			// The main frame has an empty name and comes first.
			Assert.Equal(new[] { "", "child" }, Ui.Run(() => browser.GetFrameNames()));
			var child = Ui.Run(() => browser.GetFrame("child"));
			Assert.False(child.IsMain);
			Assert.False(child.IsFocused);
			Assert.True(child.Parent.IsMain);
			Assert.True(Ui.Run(() => browser.GetFocusedFrame()).IsFocused);
			// GetFrame by identifier gives an equal frame, and GetFrame by name gives the same
			// instance on each call.
			Assert.Equal(child, Ui.Run(() => browser.GetFrame(child.Identifier)));
			Assert.Same(child, Ui.Run(() => browser.GetFrame("child")));
			Assert.Equal(Ui.Run(() => browser.GetFrameIdentifiers()).Last(), child.Identifier);
			Assert.Null(Ui.Run(() => browser.GetFrame("none")));
			Assert.StartsWith("CefFrame: Identifier=" + child.Identifier + ", Name=child, IsMain=False", child.ToString());
			// Only the main frame's title is reported, so the child's title produces no event.
			Assert.DoesNotContain("title inner", client.Events);

			// Both pages' contexts are released, the removed iframe's too.
			var released = CefTestApp.Events.Count(e => e == "context released");
			LoadString(client, "<p>no frames</p>", "http://test/plain.html");
			// Replacing the page releases two contexts: the main page's and the removed iframe's.
			Assert.Equal(released + 2, CefTestApp.Events.Count(e => e == "context released"));
		}

		[Fact]
		public void RequestHandlerCancelsAndSeesResponsesAndCompletions()
		{
			CefTestApp.Initialize();
			CefRuntime.RegisterSchemeHandlerFactory("RES", null, new TestSchemeFactory());
			var client = Open(null);
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("Res://host/page"));
			Ui.WaitFor(() => client.Completions.Count == 1, "completion");
			Assert.Equal(200, client.Responses.Single().Status);
			Assert.Equal("text/html", client.Responses.Single().MimeType);
			// Page is ASCII, so its character count equals the bytes streamed by the handler.
			Assert.Equal((CefUrlRequestStatus.Success, (long)TestSchemeFactory.Page.Length), client.Completions.Single());

			// Cancelling before the resource load gives error -999 and a Failed completion with
			// length -1.
			client.BeforeResourceLoad = request => CefReturnValue.Cancel;
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("res://host/cancelled"));
			Ui.WaitFor(() => client.Saw("error -999 res://host/cancelled"), "cancel");
			Assert.Equal((CefUrlRequestStatus.Failed, -1L), client.Completions.Last());
		}

		[Fact]
		public void RedirectGoesToTheNewTargetOrIsDropped()
		{
			var client = Open("<p>x</p>");
			var webView = client.Browser.GetHost().GetWebView();
			var dataSource = webView.MainFrame.DataSource;
			// A 302 response passed to OnSendRequest makes each Send look like a redirect to the
			// web view.
			var redirect = new Foundation.NSHttpUrlResponse(new Foundation.NSUrl("http://a/"), 302, "HTTP/1.1", new Foundation.NSDictionary());
			// Send takes a fresh identifier for the request, then asks the web view to send it
			// with the redirect response attached.
			Foundation.NSUrlRequest Send(string url)
			{
				var request = new Foundation.NSUrlRequest(new Foundation.NSUrl(url));
				var id = webView.OnIdentifierForInitialRequest(webView, request, dataSource);
				return webView.OnSendRequest(webView, id, request, redirect, dataSource);
			}
			client.Redirect = url => url.Replace("old", "new");
			string beforeLoad = null;
			client.BeforeResourceLoad = request => { beforeLoad = request.Url; return CefReturnValue.Continue; };
			Assert.Equal("http://new/", Ui.Run(() => Send("http://old/")).Url.AbsoluteString);
			Assert.Equal("http://new/", beforeLoad);
			// An unchanged URL still comes back as a mutable request.
			Assert.IsType<Foundation.NSMutableUrlRequest>(Ui.Run(() => Send("http://same/")));
			// When Redirect returns null, the request is dropped and OnSendRequest returns null.
			client.Redirect = url => null;
			Assert.Null(Ui.Run(() => Send("http://old/")));
		}

		[Fact]
		public void NavigationPolicyCancels()
		{
			var client = Open("<a id='a' href='other.html'>x</a><a id='b' href='popup.html' target='_blank'>y</a>");
			// Returning true from OnBeforeBrowse cancels the navigation; a scripted click is
			// reported with userGesture True.
			client.BeforeBrowse = request => request.Url.EndsWith("other.html");
			Ui.Run(() => client.Browser.GetMainFrame().ExecuteJavaScript("document.getElementById('a').click()", null, 0));
			Ui.WaitFor(() => client.Saw("browse http://test/other.html True"), "link click");
			Assert.Contains("navigation LinkClicked http://test/other.html", CefTestApp.Events);

			// A veto from the renderer stops the navigation before the client's browse check, so
			// no browse event is recorded for it.
			CefTestApp.BeforeNavigation = request => request.Url.EndsWith("vetoed.html");
			try
			{
				Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("http://test/vetoed.html"));
				Ui.WaitFor(() => CefTestApp.Events.Contains("navigation Other http://test/vetoed.html"), "render veto");
			}
			finally
			{
				CefTestApp.BeforeNavigation = request => false;
			}
			Assert.DoesNotContain("browse http://test/vetoed.html False", client.Events);
			Ui.Run(() => client.Browser.GetMainFrame().ExecuteJavaScript("document.getElementById('b').click()", null, 0));
			// A target of _blank raises the popup event, and the last load end stays page.html, so
			// neither link navigated the main frame.
			Ui.WaitFor(() => client.Saw("popup http://test/popup.html _blank"), "popup");
			Assert.Equal("end http://test/page.html 200", client.Events.Last(e => e.StartsWith("end")));
		}

		[Fact]
		public void AnEditableViewCancelsAPlainLinkClickButNotAShiftClick()
		{
			var client = Open("<p>x</p>");
			var webView = client.Browser.GetHost().GetWebView();
			webView.Editable = true;
			// Builds the action information that WebKit passes for a link click with the given
			// modifier flags, runs the policy delegate and reports whether the token was told
			// "use".
			bool Decide(ulong modifiers)
			{
				var token = new PolicyToken();
				var info = new Foundation.NSDictionary();
				info["WebActionNavigationTypeKey"] = new Foundation.NSNumber(0);
				info["WebActionModifierFlagsKey"] = new Foundation.NSNumber((long)modifiers);
				var request = new Foundation.NSUrlRequest(new Foundation.NSUrl("http://test/link"));
				info["WebActionOriginalURLKey"] = request.Url;
				Ui.Run(() => webView.PolicyDelegate.DecidePolicyForNavigation(webView, info, request, webView.MainFrame, token));
				return token.Used;
			}
			Assert.False(Decide(0));
			// Only this modifier value lets the link through; both 0 and the combined flags below
			// are ignored.
			Assert.True(Decide(0x00020102));
			Assert.False(Decide(0x00020000 | 0x00040000));
			// The final event is left out of the check.
			Assert.DoesNotContain("browse http://test/link True", client.Events.Take(client.Events.Count - 1));
		}

		/// <summary>
		/// Exported as "use" and "ignore" so the policy delegate can answer it through Objective-C;
		/// Used holds the last answer.
		/// </summary>
		class PolicyToken : Foundation.NSObject
		{
			public bool Used;

			[Foundation.Export("use")]
			public void Use() => Used = true;

			[Foundation.Export("ignore")]
			public void Ignore() => Used = false;
		}
	}

	class TestSchemeFactory : CefSchemeHandlerFactory
	{
		public const string Page = "<html><body><p>served</p></body></html>";

		/// <summary>
		/// Each request gets its own Handler, so each read offset starts at zero.
		/// </summary>
		protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request) => new Handler(request.Url);

		class Handler : CefResourceHandler
		{
			readonly string url;
			/// <summary>
			/// Read position in Page, advanced by ReadResponse.
			/// </summary>
			int offset;

			public Handler(string url) { this.url = url; }

			/// <summary>
			/// "declined" returns false, "refused" cancels, "pending" returns true without ever
			/// calling the callback, and any other URL continues at once.
			/// </summary>
			protected override bool ProcessRequest(CefRequest request, CefCallback callback)
			{
				if (url.EndsWith("declined"))
					return false;
				if (url.EndsWith("refused"))
					callback.Cancel();
				// A pending request is answered never.
				else if (!url.EndsWith("pending"))
					callback.Continue();
				return true;
			}

			/// <summary>
			/// Every URL that reaches this point gets status 200, text/html, the full Page length
			/// and no redirect.
			/// </summary>
			protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
			{
				response.Status = 200;
				response.MimeType = "text/html";
				responseLength = Page.Length;
				redirectUrl = null;
			}

			/// <summary>
			/// Page has 39 characters, so successive reads give 10, 10, 10 and 9 bytes; the fifth
			/// read gives 0 and returns false, which ends the response.
			/// </summary>
			protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
			{
				// Chunks of ten bytes.
				bytesRead = Math.Min(10, Page.Length - offset);
				response.Write(System.Text.Encoding.ASCII.GetBytes(Page.Substring(offset, bytesRead)), 0, bytesRead);
				offset += bytesRead;
				// The bytes are there at once, so the callback is not needed.
				return bytesRead > 0;
			}

			/// <summary>
			/// Nothing is held that needs releasing.
			/// </summary>
			protected override void Cancel()
			{
			}
		}
	}
}
