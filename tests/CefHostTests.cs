/*
 * Tests of custom scheme answers, editing keys forwarded to a Windows Forms host, closing a
 * browser, host members that only keep or return values, logging and debug text, whitespace
 * condensing, navigation and transition type mapping, and bookkeeping of resource loads by
 * identifier. Browsers are opened with a start URL through CefTest.Open, which waits for the first
 * load end. The bookkeeping test feeds resource events straight into the web view by reading its
 * private event fields through reflection in Raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class CefHostTests
	{
		static CefTestClient Open(string url) => CefTest.Open(url, null);

		static string Source(CefFrame frame) => CefTest.Source(frame);

		[Fact]
		public void ACustomSchemeIsServedInChunksOrAnswers204WhenDeclined()
		{
			CefTestApp.Initialize();
			CefRuntime.RegisterSchemeHandlerFactory("res", null, new TestSchemeFactory());
			var client = Open("res://host/page");
			Assert.Contains("<p>served</p>", Source(client.Browser.GetMainFrame()));

			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("res://host/declined"));
			// "declined" makes the handler refuse the request, which the test expects to answer
			// 204 with a successful completion of length 0.
			Ui.WaitFor(() => client.Completions.Count == 2, "declined");
			Assert.Equal(204, client.Responses.Last().Status);
			Assert.Equal((CefUrlRequestStatus.Success, 0L), client.Completions.Last());

			// "refused" cancels inside ProcessRequest, which ends as a Failed completion.
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("res://host/refused"));
			Ui.WaitFor(() => client.Completions.Count == 3, "refused");
			Assert.Equal(CefUrlRequestStatus.Failed, client.Completions.Last().status);
		}

		/// <summary>
		/// Records only messages 0x100, 0x101 and 0x300 through 0x302, as the hex code followed by
		/// WParam when it is not zero, e.g. "100 9".
		/// </summary>
		class HostControl : Control
		{
			public readonly List<string> Messages = new List<string>();

			protected override void WndProc(ref Message m)
			{
				if (m.Msg == 0x100 || m.Msg == 0x101 || (m.Msg >= 0x300 && m.Msg <= 0x302))
					Messages.Add(m.Msg.ToString("X") + (m.WParam == IntPtr.Zero ? "" : " " + m.WParam));
				base.WndProc(ref m);
			}
		}

		[Fact]
		public void EditingKeysGoToTheHostControl()
		{
			var client = Open("about:blank");
			var webView = client.Browser.GetHost().GetWebView();
			var host = Ui.Run(() => { var c = new HostControl(); c.CreateControl(); return c; });
			try
			{
				Ui.Run(() => ((AppKit.NSView)ObjCRuntime.Runtime.GetNSObject(host.Handle)).AddSubview(webView));
				// Sends a command selector to the web view as a key binding would.
				void Key(string selector) => Ui.Run(() => webView.DoCommandBySelector(new ObjCRuntime.Selector(selector)));
				Key("insertBacktab:");
				Key("cancelOperation:");
				Key("cut:");
				Key("copy:");
				// The clipboard is emptied before paste.
				Clipboard.Clear();
				Key("paste:");
				Key("insertTab:");
				// Backtab and cancel each give a pair of 100/101 messages with WParam 9 and 27;
				// cut, copy and paste give 300, 301 and 302; insertTab adds nothing.
				Assert.Equal(new[] { "100 9", "101 9", "100 27", "101 27", "300", "301", "302" }, host.Messages);

				var editingDelegate = (Xilium.CefGlue.CefWebViewEditingDelegate)webView.EditingDelegate;
				// The move commands report true while the view is not editable and false once it
				// is.
				Assert.True(Ui.Run(() => editingDelegate.MoveDown()));
				Assert.True(Ui.Run(() => editingDelegate.MoveLeft()));
				webView.Editable = true;
				Assert.False(Ui.Run(() => editingDelegate.MoveUp()));
				Assert.False(Ui.Run(() => editingDelegate.MoveRight()));
				Assert.True(editingDelegate.WebViewShouldChangeSelectedDOMRange(webView, null, null, AppKit.NSSelectionAffinity.Downstream, false));
			}
			finally
			{
				Ui.Run(() => host.Dispose());
			}
		}

		[Fact]
		public void CloseBrowserTellsTheHandlerDetachesAndStops()
		{
			var client = Open("about:blank");
			var host = client.Browser.GetHost();
			var webView = host.GetWebView();
			var form = Ui.Run(() => { var f = new Form(); f.CreateControl(); return f; });
			Ui.Run(() => ((AppKit.NSView)ObjCRuntime.Runtime.GetNSObject(form.Handle)).AddSubview(webView));
			Ui.Run(() => client.Browser.GetMainFrame().LoadUrl("http://test/late"));
			// Closing during a load records "do close" and then "before close" last, removes the
			// view from its parent, stops loading and clears its policy delegate.
			Ui.Run(() => host.CloseBrowser());
			Assert.Equal(new[] { "do close", "before close" }, client.Events.Skip(client.Events.Count - 2));
			Assert.Null(webView.Superview);
			Assert.False(webView.IsLoading);
			Assert.Null(webView.PolicyDelegate);
			// A second CloseBrowser must not throw.
			Ui.Run(() => host.CloseBrowser());
			Ui.Run(() => form.Dispose());
		}

		[Fact]
		public void WindowlessFrameRateIsKeptAndTheOtherMembersDoNothing()
		{
			var client = Open("about:blank");
			var host = client.Browser.GetHost();
			// The default rate is 25, and a new rate is still there when the host is fetched
			// again.
			Assert.Equal(25, host.GetWindowlessFrameRate());
			host.SetWindowlessFrameRate(60);
			Assert.Equal(60, client.Browser.GetHost().GetWindowlessFrameRate());
			Assert.Same(client.Browser, host.GetBrowser());
			Assert.Same(client, host.GetClient());
			Assert.Equal(IntPtr.Zero, host.GetWindowHandle());
			Assert.False(host.IsWindowRenderingDisabled);
			// These members do nothing here, and the counts and handles return their default
			// values.
			host.SetFocus(true);
			host.SendMouseClickEvent(new CefMouseEvent(), CefMouseButtonType.Left, false, 1);
			host.DragTargetDragEnter(new CefDragData(), new CefMouseEvent(), CefDragOperationsMask.None);
			Assert.Equal(0, host.GetMisspelledCount());
			// CreateBrowserSync returns null instead of a browser.
			Assert.Null(CefBrowserHost.CreateBrowserSync(CefWindowInfo.Create(), client, new CefBrowserSettings()));
		}

		[Fact]
		public void LogAndDebugText()
		{
			var console = new StringWriter();
			var previous = Console.Out;
			Console.SetOut(console);
			try
			{
				CefUtility.ShouldWriteToConsole = true;
				CefUtility.ShouldWriteToLogFile = true;
				CefUtility.WriteLine("logged line");
			}
			finally
			{
				// Resetting the flags and the console writer in finally keeps other tests from
				// logging.
				CefUtility.ShouldWriteToConsole = false;
				CefUtility.ShouldWriteToLogFile = false;
				Console.SetOut(previous);
			}
			// The log file path is the first quoted part of the console output.
			var logPath = console.ToString().Split('"')[1];
			Assert.Contains("zaltavik-", logPath);
			Assert.Equal("logged line", File.ReadAllLines(logPath).Last());
			Assert.Contains("logged line" + Environment.NewLine, console.ToString());

			var message = CefProcessMessage.Create("m");
			message.Arguments.SetString(1, "b");
			// Argument 0 was never set, so it shows as Null.
			Assert.Equal("{ Name=m, Args=[Null, b] }", CefUtility.ToString(message));
			Assert.Equal("undefined", CefUtility.ToString(CefV8Value.CreateUndefined()));
			// A V8 value created in code shows as "<user created>" instead of its content.
			Assert.Equal("<user created>", CefUtility.ToString(CefV8Value.CreateString("s")));
			Assert.Equal("[<user created>, undefined]", CefUtility.ToString(new[] { CefV8Value.CreateString("s"), CefV8Value.CreateUndefined() }));
		}

		[Fact]
		public void LeftCondensedFoldsWhitespaceAndCuts()
		{
			// Runs of whitespace fold into one space, null gives an empty string, and text longer
			// than the limit is cut with "..." added; the default limit is 255, so 300 x's give
			// 255 x's plus "...".
			Assert.Equal("a b", CefUtility.LeftCondensed("a \n\t b"));
			Assert.Equal("", CefUtility.LeftCondensed(null));
			Assert.Equal("abc...", CefUtility.LeftCondensed("abcdef", 3));
			Assert.Equal(new string('x', 255) + "...", CefUtility.LeftCondensed(new string('x', 300)));
		}

		[Fact]
		public void NavigationAndTransitionTypesMap()
		{
			Assert.Equal(CefNavigationType.LinkClicked, WebKit.WebNavigationType.LinkClicked.ToCefNavigationType());
			Assert.Equal(CefNavigationType.FormResubmitted, WebKit.WebNavigationType.FormResubmitted.ToCefNavigationType());
			// An undefined enum value maps to Other as a navigation type and to Link as a
			// transition type.
			Assert.Equal(CefNavigationType.Other, ((WebKit.WebNavigationType)42).ToCefNavigationType());
			Assert.Equal(CefTransitionType.Link, WebKit.WebNavigationType.LinkClicked.ToCefTransitionType());
			Assert.Equal(CefTransitionType.Explicit, WebKit.WebNavigationType.Other.ToCefTransitionType());
			Assert.Equal(CefTransitionType.ForwardBackFlag, WebKit.WebNavigationType.BackForward.ToCefTransitionType());
			Assert.Equal(CefTransitionType.FormSubmit | CefTransitionType.Reload, WebKit.WebNavigationType.FormResubmitted.ToCefTransitionType());
			Assert.Equal(CefTransitionType.Link, ((WebKit.WebNavigationType)42).ToCefTransitionType());

			var info = new Foundation.NSDictionary();
			var args = new WebKit.WebNavigationPolicyEventArgs(info, null, null, null);
			// An empty information dictionary reads as Other; the test expects a stored 3 to read
			// as Reload.
			Assert.Equal(WebKit.WebNavigationType.Other, args.GetNavigationType());
			info["WebActionNavigationTypeKey"] = new Foundation.NSNumber(3);
			Assert.Equal(CefNavigationType.Reload, args.GetCefNavigationType());
			Assert.Equal(CefTransitionType.Reload, args.GetCefTransitionType());
		}

		[Fact]
		public void ResourceBookkeepingIsByIdentifier()
		{
			var client = Open("about:blank");
			var webView = client.Browser.GetHost().GetWebView();
			var dataSource = webView.MainFrame.DataSource;
			var request = new Foundation.NSUrlRequest(new Foundation.NSUrl("http://test/r"));
			Ui.Run(() =>
			{
				// Each call for the same request gives a new identifier.
				var first = webView.OnIdentifierForInitialRequest(webView, request, dataSource);
				var second = webView.OnIdentifierForInitialRequest(webView, request, dataSource);
				Assert.NotEqual(first, second);
				var response = new Foundation.NSHttpUrlResponse(request.Url, 201, "HTTP/1.1", new Foundation.NSDictionary());
				// ExpectedContentLength is set through reflection.
				typeof(Foundation.NSUrlResponse).GetProperty("ExpectedContentLength").SetValue(response, 12L);
				// Response 201 and finish for the second identifier give a Success completion of
				// 12; failing the first gives Failed with -1.
				Raise(webView, "OnReceivedResponse", new WebKit.WebResourceReceivedResponseEventArgs(second, response, dataSource));
				Raise(webView, "OnFinishedLoading", new WebKit.WebResourceCompletedEventArgs(second, dataSource));
				Raise(webView, "OnFailedLoading", new WebKit.WebResourceErrorEventArgs(first, null, dataSource));
				// The same identifier again: nothing recorded for it any more.
				Raise(webView, "OnReceivedResponse", new WebKit.WebResourceReceivedResponseEventArgs(second, response, dataSource));
			});
			// The repeated response for the finished identifier is not recorded, so exactly one
			// 201 response is recorded.
			Assert.Equal(201, client.Responses[client.Responses.Count - 1].Status);
			Assert.Equal(1, client.Responses.Count(r => r?.Status == 201));
			Assert.Equal((CefUrlRequestStatus.Success, 12L), client.Completions[client.Completions.Count - 2]);
			Assert.Equal((CefUrlRequestStatus.Failed, -1L), client.Completions.Last());
		}

		static void Raise(WebKit.WebView webView, string name, EventArgs args)
		{
			// Reads the private delegate field named after the event and invokes it with the web
			// view as sender.
			var handler = (MulticastDelegate)typeof(WebKit.WebView).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(webView);
			handler.DynamicInvoke(webView, args);
		}
	}
}
