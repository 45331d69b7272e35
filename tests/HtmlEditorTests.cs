/*
 * Tests drive an HtmlEditorBrowser hosted in a shown form. The page it loads is a temp HTML file
 * whose script replaces the browser's editing, selection, style and find calls with fakes that
 * record what they receive. Host builds the form and control on the Ui thread, then waits first
 * for the browser and then for the editor script's globals. Eval sends scripts through
 * EvaluateJavaScript and polls for the reply; WaitForScript and Calls poll on top of Eval. Answer
 * and MessageBoxCaption find, fill and close the modal windows the editor opens. Each test
 * disposes its form in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using HtmlEditorControl;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class HtmlEditorTests
	{
		/// <summary>
		/// The stand-in's page has no selection editing: the page fakes what the editor asks of
		/// it and records the editing commands it is given.
		/// </summary>
		const string PageFakes = @"<script>
			var calls = [], states = [], values = {}, computed = {}, finds = [], ranges = [];
			function select(node) { var r = document.createRange(); r.selectNodeContents(node); ranges = [r]; }
			document.execCommand = function (c, u, v) { calls.push(v == null ? c : c + ':' + v); return true; };
			document.queryCommandState = function (c) { return states.indexOf(c) >= 0; };
			document.queryCommandValue = function (c) { return values[c] || ''; };
			document.getSelection = function () { var r = ranges[0]; return { rangeCount: ranges.length, anchorNode: r ? r.startContainer : document.body,
				anchorOffset: r ? r.startOffset : 0, collapse: function (n, o) { var c = document.createRange(); c.setStart(n, o); ranges = [c]; }, focusNode: r ? r.startContainer : document.body, isCollapsed: !r || r.collapsed, getRangeAt: function (i) { return ranges[i]; },
				toString: function () { return r ? r.toString() : ''; }, containsNode: function (n) { return !!r && r.intersectsNode(n); },
				removeAllRanges: function () { ranges = []; }, addRange: function (x) { ranges.push(x); }, modify: function () { } }; };
			window.getComputedStyle = function () { return { getPropertyValue: function (p) { return computed[p] || ''; } }; };
			window.find = function (t, c) { finds.push(t + ':' + c); return finds.length < 3; };
			document.caretRangeFromPoint = function () { return null; };
			var create = document.createElement; document.createElement = function (t) { var e = create.call(document, t); e.style = {}; return e; };
			</script>";

		/// <summary>
		/// Exposes the control's protected input handlers so tests can feed key commands, typed
		/// characters, key releases and drops without real input.
		/// </summary>
		internal class TestEditor : HtmlEditorBrowser
		{
			public bool Key(Keys keys)
			{
				// ProcessCmdKey takes the message by reference, so an empty one is passed; the
				// bool returned is whether the editor handled the key.
				var message = new Message();
				return ProcessCmdKey(ref message, keys);
			}

			public void Type(char c) => OnKeyPress(new KeyPressEventArgs(c));

			public void Release(Keys keys) => OnKeyUp(new KeyEventArgs(keys));

			public void Drop(IDataObject data, DragDropEffects effect)
			{
				// DragEventArgs carries screen coordinates, so a point 10 pixels into the control
				// is converted to screen first.
				var point = PointToScreen(new Point(10, 10));
				var args = new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.All, effect);
				OnDragEnter(args);
				OnDragOver(args);
				// One args object goes through enter, over and drop, so the wanted effect is set
				// again in case the enter or over handler changed it.
				args.Effect = effect;
				OnDragDrop(args);
			}
		}

		/// <summary>
		/// An editor filling a form, its document loaded and the editor script in the page.
		/// </summary>
		internal static (Form form, TestEditor editor) Host(string body = "<p id='p'>text</p>", Action<TestEditor> beforeLoad = null)
		{
			CefTestApp.Initialize();
			// A new file name for each host keeps one test's page from overwriting another's; the
			// fakes sit in head so they exist before the body is parsed.
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
			File.WriteAllText(file, "<html><head>" + PageFakes + "</head><body>" + body + "</body></html>");
			// The form and editor are created on the Ui thread because Windows Forms controls
			// belong to the thread that creates them.
			var (form, editor) = Ui.Run(() =>
			{
				var f = new Form { Width = 500, Height = 400 };
				var e = new TestEditor { Dock = DockStyle.Fill, StartUrl = new Uri(file).AbsoluteUri };
				// Runs before the editor is added to the form, so before any browser exists; the
				// first test types a character here.
				beforeLoad?.Invoke(e);
				f.Controls.Add(e);
				f.Show();
				return (f, e);
			});
			Ui.WaitFor(() => editor.Browser != null, "browser");
			// Ready once the editor script has defined isLoaded and set allowModify; commands sent
			// earlier would reach the page before it is set up.
			WaitForScript(editor, "typeof isLoaded != 'undefined' && allowModify");
			return (form, editor);
		}

		/// <summary>
		/// All scripts go in one request; the reply's arguments hold one result per script, in
		/// order, so callers read them by index.
		/// </summary>
		internal static CefListValue Eval(HtmlEditorBrowser editor, params string[] scripts)
		{
			CefProcessMessage answer = null;
			Ui.Run(() => editor.EvaluateJavaScript(scripts, message => answer = message));
			Ui.WaitFor(() => answer != null, "answer");
			return answer.Arguments;
		}

		internal static void WaitForScript(HtmlEditorBrowser editor, string condition)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			// Polls every 20 ms and fails after 10 s; each round is a full Eval round trip.
			while (!Eval(editor, condition).GetBool(0))
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for " + condition);
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>
		/// The editing commands the page was given, once they are there.
		/// </summary>
		internal static string Calls(HtmlEditorBrowser editor, int count)
		{
			// Waits for at least count calls, but more may be recorded, which is why later checks
			// use EndsWith on the joined list.
			WaitForScript(editor, "calls.length >= " + count);
			return Eval(editor, "calls.join('|')").GetString(0);
		}

		internal static void Run(HtmlEditorBrowser editor, string script) => Eval(editor, script);

		/// <summary>
		/// Waits for the dialog of that type, fills it and closes it with the result.
		/// </summary>
		internal static void Answer<T>(Action<T> fill, DialogResult result) where T : Form
		{
			// Setting DialogResult on a modal form closes it, so the test then only waits until no
			// form of that type is open.
			Ui.WaitFor(() => Application.OpenForms.OfType<T>().Any(), typeof(T).Name);
			Ui.Run(() =>
			{
				var form = Application.OpenForms.OfType<T>().First();
				fill(form);
				form.DialogResult = result;
			});
			Ui.WaitFor(() => !Application.OpenForms.OfType<T>().Any(), typeof(T).Name + " closed");
		}

		/// <summary>
		/// The caption of the message box shown, which is then closed.
		/// </summary>
		internal static string MessageBoxCaption()
		{
			// The message box is matched by its runtime type name; the caption is read and the box
			// closed on the Ui thread.
			Func<Form> box = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
			Ui.WaitFor(() => box() != null, "message box");
			return Ui.Run(() => { var f = box(); var caption = f.Text; f.Close(); return caption; });
		}

		/// <summary>
		/// Disposing the form also disposes the editor it contains.
		/// </summary>
		internal static void Close(Form form) => Ui.Run(() => form.Dispose());

		[Fact]
		public void TheFirstLoadPutsTheEditorScriptAndSettingsIntoThePage()
		{
			// The character is typed before the page loads; the test expects it to reach the page
			// as insertText once the page is ready.
			var (form, editor) = Host(beforeLoad: e => e.Type('x'));
			try
			{
				// Seven scripts, answered at indexes 0 to 6 in the order given.
				var state = Eval(editor, "typeof assignEvents + typeof getTable + typeof getImage + typeof setImageSize", "fontUnits", "tableDesignStyleName", "RESIZE_BAR_CLASS", "regex.test('http://example.com/')", "document.getElementById('tableDesign').textContent", "dragDropSelectionId + transparentSelectionStyleName");
				Assert.Equal("functionfunctionfunctionfunction", state.GetString(0));
				Assert.Equal("pt", state.GetString(1));
				Assert.Equal("tableDesign", state.GetString(2));
				Assert.Equal("table_resize_bar", state.GetString(3));
				Assert.True(state.GetBool(4));
				Assert.Contains("dashed", state.GetString(5));
				Assert.Equal("dragDropSelectiontransparentSelection", state.GetString(6));
				Assert.True(editor.Browser.GetHost().GetWebView().Editable);
				Assert.Equal("insertText:x", Calls(editor, 1));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void TextFormatCommandsReachThePage()
		{
			var (form, editor) = Host();
			try
			{
				// Twelve commands are sent, but only six are expected to raise TextFormatChanged.
				int changes = 0;
				editor.TextFormatChanged += (s, e) => changes++;
				Ui.Run(() =>
				{
					editor.FormatBold();
					editor.FormatItalic();
					editor.FormatUnderline();
					editor.FormatStrikeout();
					editor.FormatSubscript();
					editor.FormatSuperscript();
					editor.FormatRemove();
					editor.SetFont("Arial");
					editor.SetFontSize(HtmlFontSize.Large);
					editor.SetFontColor(Color.FromArgb(255, 0, 0));
					editor.SetHighlightColor(Color.Empty);
					editor.SetFontSize(12f, GraphicsUnit.Pixel);
				});
				Assert.Equal(6, changes);
				// The expected list shows HtmlFontSize.Large sent as 5, Color.Empty as transparent
				// and 12 px as fontSize 1.
				Assert.Equal("bold|italic|underline|strikethrough|subscript|superscript|removeFormat|FontName:Arial|FontSize:5|ForeColor:#FF0000|HiliteColor:transparent|fontSize:1", Calls(editor, 12));

				// The size comes from the selection's HTML size, one up.
				Run(editor, "values = { fontName: 'Arial', fontsize: '7' };");
				// With the queried size already 7, the expected command still carries 7.
				Ui.Run(() => editor.ChangeFontSize(1));
				Assert.EndsWith("|FontSize:7", Calls(editor, 13));

				// The font dialog starts from the toggles made at the caret and sends what changed.
				bool shownBold = false;
				// BeginInvoke lets Ui.Run return before the modal dialog opens; Invoke would block
				// until the dialog closed, and Answer could never fill it.
				Ui.Run(() => editor.BeginInvoke(new MethodInvoker(editor.ShowFontDialog)));
				Answer<FormFontAttribute>(f => { shownBold = f.HtmlFont.Bold; f.HtmlFont.Bold = false; f.HtmlFont.Name = "Courier"; }, DialogResult.OK);
				Assert.True(shownBold);
				// Three new calls on top of 13: bold turned off is sent as a bold toggle, and the
				// unchanged size 7 is sent again.
				Assert.EndsWith("|bold|FontName:Courier|FontSize:7", Calls(editor, 16));

				// Paint format: the format read now is applied at the next mouse up, then ends.
				int cancelled = 0;
				editor.PaintFormatCancelled += (s, e) => cancelled++;
				// The fake states and values set here are what PaintFormat reads as the format to
				// copy.
				Run(editor, "onSelectionChange(); states = ['italic']; values = { fontName: 'Arial', fontsize: '3', ForeColor: 'rgb(0, 0, 255)' }; computed = { 'font-size': '16px' };");
				Ui.Run(() => editor.PaintFormat());
				// Lets the work that PaintFormat queued finish before the states are cleared.
				Ui.Settle();
				// Clearing calls makes the five expected commands the only ones counted.
				Run(editor, "states = []; calls = [];");
				// The mouse up applies the copied format and ends paint format, which raises
				// PaintFormatCancelled once.
				Run(editor, "mouseUp()");
				Ui.WaitFor(() => cancelled == 1, "paint format applied");
				Assert.Equal("italic|FontName:Arial|fontSize:3|ForeColor:#0000FF|HiliteColor:transparent", Calls(editor, 5));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ParagraphCommandsReachThePage()
		{
			var (form, editor) = Host();
			try
			{
				Ui.Run(() =>
				{
					editor.JustifyLeft();
					editor.JustifyRight();
					editor.JustifyCenter();
					editor.JustifyBoth();
					editor.InsertOrderedList("upper-roman");
					editor.InsertUnorderedList(null);
					editor.Indent();
					editor.Outdent();
					editor.InsertLine();
					editor.FormatRtL();
				});
				// Ten commands are issued but nine recorded; the direction change is checked
				// through isRtl and isLtr instead.
				Assert.Equal("justifyLeft|justifyRight|justifyCenter|justifyFull|insertOrderedList|insertUnorderedList|indent|outdent|InsertHorizontalRule", Calls(editor, 9));
				// The direction is polled because it reaches the page asynchronously.
				WaitForScript(editor, "isRtl() && !isLtr()");
				Ui.Run(() => editor.FormatLtR());
				WaitForScript(editor, "isLtr()");
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void TheExampleWritesTheEditedHtmlWhenItCloses()
		{
			CefTestApp.Initialize();
			var file = Path.Combine(Path.GetTempPath(), "example.html");
			File.WriteAllText(file, "<html><body><p>from <span>the</span> file</p></body></html>");
			var output = new StringWriter();
			var console = Console.Out;
			// Console output is captured to read what the example writes when its form closes, and
			// it is restored in finally even if the test fails.
			Console.SetOut(output);
			try
			{
				var form = Ui.Run(() => { var f = HtmlEditorExample.Program.CreateEditorForm(file); f.Show(); return f; });
				var editor = (HtmlEditorBrowser)form.Controls[0];
				Ui.WaitFor(() => editor.Browser != null, "browser");
				WaitForScript(editor, "typeof isLoaded != 'undefined'");
				Ui.Run(() => form.Close());
				Ui.WaitFor(() => form.IsDisposed, "closed");
			}
			finally
			{
				Console.SetOut(console);
			}
			// The expected text is the body's HTML with the span's tags removed and its text kept.
			Assert.Equal("<p>from the file</p>", output.ToString().Trim());
		}
	}
}
