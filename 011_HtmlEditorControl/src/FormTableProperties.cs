using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// The properties of a table, edited in a property grid.
	/// </summary>
	public class FormTableProperties : DialogForm
	{
		private readonly PropertyGrid grid = new PropertyGrid { Height = 180, ToolbarVisible = false };

		public FormTableProperties() : base("Table Properties", DialogResult.OK)
		{
			AddField(string.Empty, grid);
		}

		public HtmlTableProperty TableProperties
		{
			get { return (HtmlTableProperty)grid.SelectedObject; }
			set { grid.SelectedObject = value; }
		}
	}
}
