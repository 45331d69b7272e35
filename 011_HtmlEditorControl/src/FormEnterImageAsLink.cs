using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// The address and alternative text of an image shown from the web; OK answers Yes.
	/// </summary>
	public class FormEnterImageAsLink : DialogForm
	{
		private readonly TextBox link;
		private readonly TextBox altText;

		public FormEnterImageAsLink() : base("Image", DialogResult.Yes)
		{
			link = AddField("Address:", new TextBox());
			altText = AddField("Alternative text:", new TextBox());
		}

		public string HrefLink
		{
			get { return link.Text; }
			set { link.Text = value; }
		}

		public string AltText
		{
			get { return altText.Text; }
			set { altText.Text = value; }
		}
	}
}
