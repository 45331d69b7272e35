/*
 * Shows one multiline box with an empty caption until SetCaption is called. HTML and ReadOnly read
 * and write the box directly.
 */
using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// Text or HTML to enter or edit.
	/// </summary>
	public class FormEditHtml : DialogForm
	{
		private readonly TextBox html = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Height = 160 };

		public FormEditHtml() : base(string.Empty, DialogResult.OK)
		{
			// The empty label keeps the box in the table's second column.
			AddField(string.Empty, html);
		}

		public string HTML
		{
			get { return html.Text; }
			set { html.Text = value; }
		}

		public bool ReadOnly
		{
			get { return html.ReadOnly; }
			set { html.ReadOnly = value; }
		}

		public void SetCaption(string caption)
		{
			Text = caption;
		}
	}
}
