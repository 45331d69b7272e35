using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class CefFrameTests
	{
		static CefTestClient Open(string html) => CefTest.Open(null, html);

		static string Source(CefFrame frame) => CefTest.Source(frame);

		[Fact]
		public void ProcessMessagesAreCopiedAndDeliveredLater()
		{
			var client = Open("<p>x</p>");
			var message = CefProcessMessage.Create("ping");
			message.Arguments.SetString(0, "first");
			// The renderer records "first" even though the argument is changed right after
			// sending, so the message is copied when it is sent.
			Assert.True(Ui.Run(() => client.Browser.SendProcessMessage(CefProcessId.Renderer, message)));
			message.Arguments.SetString(0, "changed");
			Ui.WaitFor(() => CefTestApp.Events.Contains("render message Browser ping first"), "renderer");

			// Sent to the browser process, the client gets a different object carrying the changed
			// argument.
			Ui.Run(() => client.Browser.SendProcessMessage(CefProcessId.Browser, message));
			Ui.WaitFor(() => client.Saw("message Renderer ping"), "browser");
			Assert.Equal("changed", client.Message.Arguments.GetString(0));
			Assert.NotSame(message, client.Message);
		}

		[Fact]
		public void ScriptRunsAndAV8FunctionHandlerIsCallableFromThePage()
		{
			var blank = Open(null);
			// A browser with no page loaded has no V8 context.
			Assert.Null(Ui.Run(() => blank.Browser.GetMainFrame().V8Context));
			var calls = new List<string>();
			// Every context created while this hook is set gets a global "join" function; the
			// finally block resets it so that later pages lack it.
			CefTestApp.ContextCreated = (frame, context) =>
				context.GetGlobal().SetValue("join", CefV8Value.CreateFunction("join", new JoinHandler(calls)), CefV8PropertyAttribute.None);
			CefTestClient client;
			try
			{
				client = Open("<p id='p'>x</p>");
			}
			finally
			{
				CefTestApp.ContextCreated = (frame, context) => { };
			}
			var main = client.Browser.GetMainFrame();
			// join receives a string, an int and a bool, and its result "a-2-True" becomes the
			// paragraph's text.
			Ui.Run(() => main.ExecuteJavaScript("document.getElementById('p').textContent = join('a', 2, true);", null, 0));
			Assert.Contains("<p id=\"p\">a-2-True</p>", Source(main));
			Assert.Equal(new[] { "join(String,Int,Bool)" }, calls);

			var global = Ui.Run(() => main.V8Context.GetGlobal());
			var document = Ui.Run(() => global.GetValue("document"));
			Assert.False(document.IsFunction || document.IsArray);
			Assert.Equal("document", document.GetFunctionName());
			Assert.True(Ui.Run(() => global.GetValue("join")).IsFunction);
			Assert.True(Ui.Run(() => global.SetValue("answer", CefV8Value.CreateString("42"), CefV8PropertyAttribute.None)));
			Assert.Equal("42", Ui.Run(() => global.GetValue("answer")).GetStringValue());

			// After the new page loads, the old context is released, and the global "answer" set
			// on it is gone.
			Ui.Run(() => main.LoadString("<p>again</p>", "http://test/again.html"));
			Ui.WaitFor(() => CefTestApp.Events.Contains("context released"), "context released");
			Assert.True(Ui.Run(() => main.V8Context.GetGlobal().GetValue("answer")).IsUndefined);
		}

		/// <summary>
		/// Records each call as the name followed by its argument kinds, and returns the arguments'
		/// CefUtility.ToString forms with quotes trimmed, joined by "-".
		/// </summary>
		class JoinHandler : CefV8Handler
		{
			readonly List<string> calls;

			public JoinHandler(List<string> calls) { this.calls = calls; }

			protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
			{
				// Kinds are tested in order string, int, bool; anything else shows as "?".
				calls.Add(name + "(" + string.Join(",", arguments.Select(a => a.IsString ? "String" : a.IsInt ? "Int" : a.IsBool ? "Bool" : "?")) + ")");
				returnValue = CefV8Value.CreateString(string.Join("-", arguments.Select(CefUtility.ToString).Select(s => s.Trim('"'))));
				exception = null;
				return true;
			}
		}

		[Fact]
		public void SourceAndTextWaitForTheLoadToEnd()
		{
			var client = Open("<p>x</p>");
			var main = client.Browser.GetMainFrame();
			var visitor = new CefTest.StringVisitor();
			CefRuntime.RegisterSchemeHandlerFactory("res", null, new TestSchemeFactory());
			Ui.Run(() => main.LoadUrl("res://host/pending"));
			Ui.WaitFor(() => client.Browser.IsLoading, "loading");
			// GetText is issued while the "pending" load is in progress, then the load is stopped.
			Ui.Run(() =>
			{
				main.GetText(visitor);
				client.Browser.StopLoad();
			});
			CefTest.LoadString(client, "<html><body><b>bold</b> text</body></html>", "http://test/later.html");
			// The visitor is answered only after the next load ends, and with that page's text.
			Assert.Equal("bold text", visitor.Value);
			Assert.Equal("<html><head></head><body><b>bold</b> text</body></html>", Source(main));
			CefTest.LoadString(client, "<p>next</p>", "http://test/next.html");
			// A later load does not call the earlier visitor again.
			Assert.Equal("bold text", visitor.Value);
		}

		[Fact]
		public void EditingCommandsAndSelectAll()
		{
			var client = Open("<p>all of it</p>");
			var main = client.Browser.GetMainFrame();
			var webView = client.Browser.GetHost().GetWebView();
			Ui.Run(() =>
			{
				// Each editing command runs on a page that is not editable; SelectAll then selects
				// all of its text.
				main.Undo();
				main.Redo();
				main.Cut();
				main.Copy();
				main.Paste();
				main.Delete();
				main.SelectAll();
			});
			Assert.Equal("all of it", webView.SelectedDomRange.Text);
		}

		[Fact]
		public void ZoomFindAndSpellCheck()
		{
			// The stand-in has no CSS: the page gives its body a style object.
			var client = Open("<body><script>document.body.style = {};</script><p>zoom</p></body>");
			var host = client.Browser.GetHost();
			Assert.Equal(0, Ui.Run(() => host.GetZoomLevel()));
			Ui.Run(() => host.SetZoomLevel(2));
			// Reading under the de-DE culture, which uses a comma as the decimal separator, checks
			// that the zoom level comes back as 2 there too.
			Assert.Equal(2, Ui.Run(() =>
			{
				var culture = System.Globalization.CultureInfo.CurrentCulture;
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				try { return host.GetZoomLevel(); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
			}), 6);

			Ui.Run(() => client.Browser.GetMainFrame().SelectAll());
			// With the last argument true the match stays selected; with it false the selection
			// ends up empty.
			Ui.Run(() => host.Find(0, "zoom", true, false, true));
			Assert.NotNull(host.GetWebView().SelectedDomRange);
			Ui.Run(() => host.Find(0, "zoom", true, false, false));
			Assert.Null(host.GetWebView().SelectedDomRange);
			Ui.Run(() => client.Browser.GetMainFrame().SelectAll());
			// StopFinding(true) clears the selection made by SelectAll.
			Ui.Run(() => host.StopFinding(true));
			Assert.Null(host.GetWebView().SelectedDomRange);

			host.GetWebView().ContinuousSpellCheckingEnabled = true;
			// Recheck with continuous spell checking on only has to run without an exception.
			Ui.Run(() => host.Recheck());
		}

		[Fact]
		public void PrintAndPrintToPdfCallTheirCallbacks()
		{
			var client = Open("<html><head><title>Printed</title></head><body>p</body></html>");
			var host = client.Browser.GetHost();
			// The "PrintBackgrounds" option ends up in the web view's ShouldPrintBackgrounds
			// preference.
			var print = new PrintCallback { Options = new Dictionary<string, object> { { "PrintBackgrounds", true } } };
			Ui.Run(() => host.Print(print));
			Ui.WaitFor(() => print.Result != null, "print");
			Assert.True(print.Result);
			// A 10 mm left margin in points: 10 * 72 / 25.4 is about 28.35.
			Assert.Equal(10 * 72 / 25.4, AppKit.NSPrintInfo.SharedPrintInfo.LeftMargin, 6);
			Assert.True(host.GetWebView().Preferences.ShouldPrintBackgrounds);
			// Printing with no callback must also complete.
			Ui.Run(() => host.Print());

			var pdf = new PdfCallback();
			var path = Path.Combine(Path.GetTempPath(), "page.pdf");
			Ui.Run(() => host.PrintToPdf(path, new CefPdfPrintSettings { Landscape = true, MarginTop = 10 }, pdf));
			Ui.WaitFor(() => pdf.Path != null, "pdf");
			Assert.Equal(path, pdf.Path);
			Assert.True(pdf.Ok);
		}

		class PrintCallback : CefPrintCallback
		{
			/// <summary>
			/// Stays null until printing finishes, so WaitFor can poll for it.
			/// </summary>
			public bool? Result;

			protected override void OnPrintFinished(bool ok) => Result = ok;
		}

		class PdfCallback : CefPdfPrintCallback
		{
			public string Path;
			public bool Ok;

			protected override void OnPdfPrintFinished(string path, bool ok)
			{
				Path = path;
				Ok = ok;
			}
		}

		[Fact]
		public void ContextMenuParamsForALinkAndASelection()
		{
			// The iframe declares windows-1252 while the main page reports utf-8, so the charset
			// shows which frame the menu was raised in.
			var client = Open("<p>plain <a id='a' href='target.html'>link</a></p><iframe srcdoc='<meta charset=windows-1252><input id=i>'></iframe>");
			Ui.WaitFor(() => client.Events.Count(e => e.StartsWith("end ")) >= 2, "child load");
			var webView = client.Browser.GetHost().GetWebView();
			// The form is shown so that the web view sits in a real window and the mouse position
			// can be converted to client coordinates.
			var form = Ui.Run(() => { var f = new Form(); f.Show(); return f; });
			try
			{
				Ui.Run(() => ((AppKit.NSView)ObjCRuntime.Runtime.GetNSObject(form.Handle)).AddSubview(webView));
				// With the web view at (30, 40), a mouse at client point (100, 100) should be
				// reported at (70, 60).
				webView.Frame = new CoreGraphics.CGRect(new CoreGraphics.CGPoint(30, 40), new CoreGraphics.CGSize(200, 100));
				var mouse = Ui.Run(() => form.PointToClient(Control.MousePosition));
				Ui.Run(() =>
				{
					// Selecting the whole document makes the selection text "plain link".
					var range = webView.MainFrameDocument.CreateRange();
					range.SelectNodeContents(webView.MainFrameDocument);
					webView.SetSelectedDomRange(range, AppKit.NSSelectionAffinity.Downstream);
				});
				// MenuForEvent returns the items left in the model; 26500 "Custom" is the one
				// added by the client's context-menu handler.
				var items = Ui.Run(() => webView.MenuForEvent(null));
				Assert.Equal("Custom", items.Single().Title);
				Assert.Equal(26500, ((Foundation.NSNumber)items.Single().RepresentedObject).Int32Value);
				var state = client.MenuParams;
				Assert.Equal(CefContextMenuTypeFlags.Page | CefContextMenuTypeFlags.Selection, state.ContextMenuType);
				Assert.Equal((mouse.X - 30, mouse.Y - 40), (state.X, state.Y));
				Assert.Equal("plain link", state.SelectionText);
				Assert.Equal("http://test/page.html", state.PageUrl);
				Assert.Equal("http://test/page.html", state.FrameUrl);
				Assert.Equal("utf-8", state.FrameCharset);
				Assert.Equal(CefContextMenuMediaType.None, state.MediaType);
				Assert.False(state.IsEditable);
				Assert.Equal(CefContextMenuEditStateFlags.CanCopy | CefContextMenuEditStateFlags.CanSelectAll, state.EditState);

				// Only an accepted menu starts the next 0.3 s.
				Assert.Null(Ui.Run(() => webView.MenuForEvent(null)));
				System.Threading.Thread.Sleep(100);
				Assert.Null(Ui.Run(() => webView.MenuForEvent(null)));
				System.Threading.Thread.Sleep(250);
				// With the view editable and the link focused, the menu gains the Link and
				// Editable flags and may paste.
				webView.Editable = true;
				Ui.Run(() =>
				{
					webView.StringByEvaluatingJavaScriptFromString("document.getElementById('a').focus()");
					webView.MenuForEvent(null);
				});
				state = client.MenuParams;
				Assert.Equal("http://test/target.html", state.LinkUrl);
				Assert.Equal(CefContextMenuTypeFlags.Page | CefContextMenuTypeFlags.Link | CefContextMenuTypeFlags.Selection | CefContextMenuTypeFlags.Editable, state.ContextMenuType);
				Assert.True(state.EditState.HasFlag(CefContextMenuEditStateFlags.CanPaste));

				// Waits out the 0.3 s window again.
				System.Threading.Thread.Sleep(350);
				Ui.Run(() =>
				{
					// Focusing the input inside the child frame makes that frame the one reported.
					webView.MainFrame.ChildFrames[0].WindowObject.EvaluateWebScript("document.getElementById('i').focus()");
					webView.MenuForEvent(null);
				});
				Assert.Equal("windows-1252", client.MenuParams.FrameCharset);
			}
			finally
			{
				Ui.Run(() => form.Dispose());
			}
		}
	}
}
