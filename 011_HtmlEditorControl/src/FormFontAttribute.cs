using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// The attributes of a font, edited in a property grid.
	/// </summary>
	public class FormFontAttribute : DialogForm
	{
		private readonly PropertyGrid grid = new PropertyGrid { Height = 180, ToolbarVisible = false };

		public FormFontAttribute() : base("Font", DialogResult.OK)
		{
			AddField(string.Empty, grid);
		}

		/// <summary>
		/// A copy is edited, so the font given stays as it was.
		/// </summary>
		public HtmlFontProperty HtmlFont
		{
			get { return (HtmlFontProperty)grid.SelectedObject; }
			set { grid.SelectedObject = new HtmlFontProperty(value.Name, value.Size, value.Bold, value.Italic, value.Underline, value.Strikeout, value.Subscript, value.Superscript, value.RealSize, value.RealSizeUnit, value.Alignment, value.Direction); }
		}
	}
}
