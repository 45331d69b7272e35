using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HtmlEditorControl;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class HtmlEditorTests
	{
		/// <summary>
		/// An editor filling a form, its document loaded and the editor script in the page.
		/// </summary>
		static (Form form, HtmlEditorBrowser editor) Host(string html = "<html><head></head><body><p id='p'>text</p></body></html>")
		{
			CefTestApp.Initialize();
			var (form, editor) = Ui.Run(() =>
			{
				var f = new Form { Width = 500, Height = 400 };
				var e = new HtmlEditorBrowser { Dock = DockStyle.Fill };
				f.Controls.Add(e);
				f.Show();
				return (f, e);
			});
			Ui.WaitFor(() => editor.Browser != null, "browser");
			WaitForScript(editor, "typeof isLoaded != 'undefined' && allowModify");
			Ui.Run(() => editor.Browser.GetMainFrame().LoadString(html, "http://test/doc.html"));
			WaitForScript(editor, "typeof isLoaded != 'undefined' && allowModify && document.getElementById('p') != null");
			return (form, editor);
		}

		static CefListValue Eval(HtmlEditorBrowser editor, params string[] scripts)
		{
			CefProcessMessage answer = null;
			Ui.Run(() => editor.EvaluateJavaScript(scripts, message => answer = message));
			Ui.WaitFor(() => answer != null, "answer");
			return answer.Arguments;
		}

		static void WaitForScript(HtmlEditorBrowser editor, string condition)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!Eval(editor, condition).GetBool(0))
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for " + condition);
				System.Threading.Thread.Sleep(20);
			}
		}

		static void Close(Form form) => Ui.Run(() => form.Dispose());

		[Fact]
		public void TheFirstLoadPutsTheEditorScriptAndSettingsIntoThePage()
		{
			var (form, editor) = Host();
			try
			{
				var state = Eval(editor, "typeof assignEvents + typeof getTable + typeof getImage + typeof setImageSize", "allowModify", "fontUnits", "tableDesignStyleName", "RESIZE_BAR_CLASS", "regex.test('http://example.com/')", "document.getElementById('tableDesign').textContent", "typeof selectionChange");
				Assert.Equal("functionfunctionfunctionfunction", state.GetString(0));
				Assert.Equal("pt", state.GetString(2));
				Assert.Equal("tableDesign", state.GetString(3));
				Assert.Equal("table_resize_bar", state.GetString(4));
				Assert.True(state.GetBool(5));
				Assert.Contains("dashed", state.GetString(6));
				Assert.True(editor.Browser.GetHost().GetWebView().Editable);
			}
			finally
			{
				Close(form);
			}
		}
	}
}
