using System;
using System.IO;
using System.Windows.Forms;
using HtmlEditorControl;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using Xilium.CefGlue;

namespace HtmlEditorExample
{
	/// <summary>
	/// Hosts the HTML editor: it loads the HTML file named on the command line, or a short
	/// document, and writes the edited HTML to standard output when the window closes.
	/// </summary>
	public static class Program
	{
		const string DefaultDocument = "<html><head><title>Example</title></head><body><p>Edit <b>this</b> text.</p></body></html>";

		[STAThread]
		public static void Main(string[] args)
		{
			CefRuntime.Initialize(new CefMainArgs(args), new CefSettings(), new CefWebBrowserExApp(), IntPtr.Zero);
			Application.Run(CreateEditorForm(args.Length > 0 ? args[0] : null));
		}

		public static Form CreateEditorForm(string path)
		{
			if (path == null)
			{
				path = Path.Combine(Path.GetTempPath(), "HtmlEditorExample.html");
				File.WriteAllText(path, DefaultDocument);
			}

			var form = new Form { Text = "HTML Editor", Width = 800, Height = 600 };
			var editor = new HtmlEditorBrowser { Dock = DockStyle.Fill, StartUrl = new Uri(Path.GetFullPath(path)).AbsoluteUri };
			form.Controls.Add(editor);

			// The HTML comes back from the page later, so the first close waits for it.
			bool written = false;
			form.FormClosing += (sender, e) =>
			{
				if (written || editor.Browser == null)
					return;
				e.Cancel = true;
				editor.GetCleanedInnerHtml(html =>
				{
					Console.WriteLine(html);
					written = true;
					form.BeginInvoke(new MethodInvoker(form.Close));
				}, HtmlCleanType.SpanNoAttributes);
			};
			return form;
		}
	}
}
