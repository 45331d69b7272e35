/*
 * Exercises the Chromium-based browser control through a subclass that records every
 * document-change event in order. Host builds a form, waits for the change raised by the initial
 * blank document, then loads the given HTML with LoadString and waits for the second change, so
 * each browser test starts with exactly two recorded changes. Evaluate sends scripts and blocks
 * until the reply message arrives. The browser tests check script execution and evaluation,
 * page-side callbacks and the style and HTML helpers, while the last two tests call static colour
 * and space helpers that need no browser.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class CefWebBrowserExTests
	{
		/// <summary>
		/// Changes is appended from the event override and polled by WaitFor, so tests can use its
		/// Count as a step counter: 1 after the blank document, 2 after the test page, 3 after the
		/// next load.
		/// </summary>
		class Browser : CefWebBrowserEx
		{
			public readonly List<DocumentChangeEventArgs> Changes = new List<DocumentChangeEventArgs>();

			protected override void OnDocumentChange(DocumentChangeEventArgs e)
			{
				Changes.Add(e);
				base.OnDocumentChange(e);
			}
		}

		static (Form form, Browser browser) Host(string html)
		{
			CefTestApp.Initialize();
			var (form, browser) = Ui.Run(() =>
			{
				var f = new Form { Width = 400, Height = 300 };
				var b = new Browser { Dock = DockStyle.Fill };
				f.Controls.Add(b);
				f.Show();
				return (f, b);
			});
			// Waiting for the blank document first keeps the later count of 2 tied to the test
			// page rather than to startup.
			Ui.WaitFor(() => browser.Changes.Count == 1, "blank document");
			Ui.Run(() => browser.Browser.GetMainFrame().LoadString(html, "http://test/page.html"));
			Ui.WaitFor(() => browser.Changes.Count == 2, "document change");
			return (form, browser);
		}

		/// <summary>
		/// The callback stores the reply and the wait polls until it is non-null, so the method
		/// returns only after the page has answered.
		/// </summary>
		static CefProcessMessage Evaluate(Browser browser, params string[] scripts)
		{
			CefProcessMessage answer = null;
			Ui.Run(() => browser.EvaluateJavaScript(scripts, message => answer = message));
			Ui.WaitFor(() => answer != null, "answer");
			return answer;
		}

		[Fact]
		public void HostsAPageAndRunsAndEvaluatesScript()
		{
			var (form, browser) = Host("<body><p id='p'>x</p></body>");
			try
			{
				var webView = browser.Browser.GetHost().GetWebView();
				// The web view is parented to the form's first control; comparing native handles
				// checks that placement.
				Assert.Equal(form.Controls[0].Handle, webView.Superview.Handle);
				// The latest change is the StartLoad of the main frame raised by the LoadString in
				// Host.
				Assert.Equal(DocumentChangeType.StartLoad, browser.Changes.Last().ChangeType);
				Assert.True(browser.Changes.Last().Frame.IsMain);

				Ui.Run(() => browser.Editable = true);
				Assert.True(webView.Editable);
				Ui.Run(() => browser.ExecuteJavaScript("document.getElementById('p').textContent = 'main';"));
				// The target frame can be given as a string or as a frame object; the evaluation
				// below shows that both scripts ran in the page.
				Ui.Run(() => browser.ExecuteJavaScript("document.title = 'by url';", "editor"));
				Ui.Run(() => browser.ExecuteJavaScript("document.body.className = 'framed';", browser.Browser.GetMainFrame()));
				// Nine scripts give nine reply arguments in the same order: an array becomes a
				// list, an object becomes a dictionary, and undefined, null and a script that
				// throws all come back as Null.
				var answer = Evaluate(browser, "[document.getElementById('p').textContent, 2]", "document.title", "document.body.className == 'framed'", "7", "1.5", "({ a: 'b' })", "undefined", "null", "nosuch()");
				Assert.Equal(9, answer.Arguments.Count);
				var list = answer.Arguments.GetList(0);
				Assert.Equal("main", list.GetString(0));
				Assert.Equal(2, list.GetInt(1));
				Assert.Equal("by url", answer.Arguments.GetString(1));
				Assert.True(answer.Arguments.GetBool(2));
				Assert.Equal(7, answer.Arguments.GetInt(3));
				Assert.Equal(1.5, answer.Arguments.GetValue(4).GetDouble());
				Assert.Equal("b", answer.Arguments.GetDictionary(5).GetValue("a").GetString());
				Assert.All(new[] { 6, 7, 8 }, i => Assert.Equal(CefValueType.Null, answer.Arguments.GetValueType(i)));

				// Loading another URL raises a third document change.
				Ui.Run(() => browser.Load("about:blank"));
				Ui.WaitFor(() => browser.Changes.Count == 3, "change after load");
			}
			finally
			{
				Ui.Run(() => form.Dispose());
			}
		}

		[Fact]
		public void ARegisteredCallbackArrivesWithItsArguments()
		{
			var (form, browser) = Host("<body><a id='a' href='http://x/y'>link <b>text</b></a></body>");
			try
			{
				var calls = new List<CefListValue>();
				browser.JsFunctionCallback += (message, frame) => calls.Add(message.Arguments);
				// Named properties are read from the first argument: the reply holds the function
				// name, then innerHTML at index 1, Null at index 3 and the href at index 4.
				Ui.Run(() => browser.RegisterFunctionCallback("linkClick", "innerHTML", "innerText"));
				Ui.Run(() => browser.RegisterFunctionCallback("selectionChange"));
				Ui.Run(() => browser.ExecuteJavaScript("linkClick(document.getElementById('a')); selectionChange();"));
				Ui.WaitFor(() => calls.Count == 2, "callbacks");
				var link = calls[0];
				Assert.Equal("linkClick", link.GetString(0));
				Assert.Equal("link <b>text</b>", link.GetString(1));
				Assert.Equal(CefValueType.Null, link.GetValueType(3));
				Assert.Equal("http://x/y", link.GetString(4));
				Assert.Equal("selectionChange", calls[1].GetString(0));
				// With no named properties, a call still arrives with three items.
				Assert.Equal(3, calls[1].Count);

				// A new page context gets the function too.
				Ui.Run(() => browser.Browser.GetMainFrame().LoadString("<p id='p'>p</p>", "http://test/next.html"));
				Ui.WaitFor(() => browser.Changes.Count == 3, "next page");
				Ui.Run(() => browser.ExecuteJavaScript("selectionChange({ getBoundingClientRect: function() { return { left: 1, top: 2, right: 3, bottom: 4 }; }, href: 'h' });"));
				Ui.WaitFor(() => calls.Count == 3, "callback in the new page");
				// The object's getBoundingClientRect result arrives as a dictionary of doubles, so
				// top is 2; the href follows at index 2.
				Assert.Equal(2, calls[2].GetDictionary(1).GetDouble("top"));
				Assert.Equal("h", calls[2].GetString(2));
			}
			finally
			{
				Ui.Run(() => form.Dispose());
			}
		}

		[Fact]
		public void StylesAndInnerHtmlThroughPageScript()
		{
			var (form, browser) = Host("<html><head></head><body><p>x</p></body></html>");
			try
			{
				Ui.Run(() => browser.InsertStyle("p { color: red; }", "style1"));
				// A second insert under the same id replaces the first style, leaving a single
				// #style1 that holds the blue rule.
				Ui.Run(() => browser.InsertStyle("p { color: blue; }", "style1"));
				var styles = Evaluate(browser, "document.querySelectorAll('#style1').length", "document.getElementById('style1').textContent");
				Assert.Equal(1, styles.Arguments.GetInt(0));
				Assert.Equal("p { color: blue; }", styles.Arguments.GetString(1));

				Ui.Run(() => browser.SetInnerHtml("<span>plain</span> <span class='c'>kept</span> 'quoted'"));
				string html = null;
				// SpanNoAttributes drops spans that have no attributes and keeps those that do;
				// attribute quotes come back as double quotes, while quotes in text stay literal.
				Ui.Run(() => browser.GetCleanedInnerHtml(h => html = h, HtmlCleanType.SpanNoAttributes));
				Ui.WaitFor(() => html != null, "inner html");
				Assert.Equal("plain <span class=\"c\">kept</span> 'quoted'", html);
			}
			finally
			{
				Ui.Run(() => form.Dispose());
			}
		}

		[Fact]
		public void ColorsFromCssStrings()
		{
			// rgb gives full alpha and rgba's 0.5 becomes alpha 128; a fully transparent value, an
			// empty string and an unknown name all give Color.Empty; three-digit hex doubles each
			// digit, so #abc is aa bb cc.
			Assert.Equal(Color.FromArgb(255, 1, 2, 3), CefWebBrowserEx.GetColorFromString("rgb(1, 2, 3)"));
			Assert.Equal(Color.FromArgb(128, 10, 20, 30), CefWebBrowserEx.GetColorFromString("rgba(10,20,30,0.5)"));
			Assert.Equal(Color.Empty, CefWebBrowserEx.GetColorFromString("rgba(0, 0, 0, 0)"));
			Assert.Equal(Color.FromArgb(255, 0xaa, 0xbb, 0xcc), CefWebBrowserEx.GetColorFromString("#abc"));
			Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), CefWebBrowserEx.GetColorFromString("#123456"));
			Assert.Equal(Color.Red, CefWebBrowserEx.GetColorFromString("red"));
			Assert.Equal(Color.Empty, CefWebBrowserEx.GetColorFromString(""));
			Assert.Equal(Color.Empty, CefWebBrowserEx.GetColorFromString("nocolor"));
		}

		[Fact]
		public void RunsOfSpacesKeepTheirWidth()
		{
			// A single space stays as it is; two become a space plus &nbsp;, and three become
			// space, &nbsp;, space, so the rendered width is kept while a breakable space remains.
			Assert.Equal("a b", CefWebBrowserEx.ReplaceMultipleSpaces("a b"));
			Assert.Equal("a &nbsp;b", CefWebBrowserEx.ReplaceMultipleSpaces("a  b"));
			Assert.Equal("a &nbsp; b", CefWebBrowserEx.ReplaceMultipleSpaces("a   b"));
		}
	}
}
