/*
 * Prefills the two boxes from the constructor; the properties read the boxes' current text when
 * asked.
 */
using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// A link's text and address; OK answers Yes.
	/// </summary>
	public class FormEnterHref : DialogForm
	{
		private readonly TextBox text;
		private readonly TextBox link;

		/// <summary>
		/// OK closes with Yes, so callers must test for Yes, not OK.
		/// </summary>
		public FormEnterHref(string hrefText, string hrefLink) : base("Link", DialogResult.Yes)
		{
			text = AddField("Text:", new TextBox { Text = hrefText });
			link = AddField("Address:", new TextBox { Text = hrefLink });
		}

		public string HrefText
		{
			get { return text.Text; }
		}

		public string HrefLink
		{
			get { return link.Text; }
		}
	}
}
