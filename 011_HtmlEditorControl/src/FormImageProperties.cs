/*
 * Edits an image's width and height, each from 0 to 10000, plus two options. Width and height are
 * read and written; the check boxes are only read.
 */
using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// The size of an image.
	/// </summary>
	public class FormImageProperties : DialogForm
	{
		private readonly NumericUpDown width;
		private readonly NumericUpDown height;
		private readonly CheckBox preserveProportions;
		private readonly CheckBox enlargeSmaller;

		public FormImageProperties() : base("Image Properties", DialogResult.OK)
		{
			// Setting ImageWidth or ImageHeight outside 0 to 10000 throws
			// ArgumentOutOfRangeException: 12000 fails, 10000 passes.
			width = AddField("Width:", new NumericUpDown { Maximum = 10000 });
			height = AddField("Height:", new NumericUpDown { Maximum = 10000 });
			// Keeping proportions starts on; enlarging smaller images starts off.
			preserveProportions = AddField(string.Empty, new CheckBox { Text = "Keep proportions", Checked = true });
			enlargeSmaller = AddField(string.Empty, new CheckBox { Text = "Enlarge smaller images" });
		}

		public int ImageWidth
		{
			// The up-down shows no decimal places by default, so the cast keeps the whole entered
			// value.
			get { return (int)width.Value; }
			set { width.Value = value; }
		}

		public int ImageHeight
		{
			get { return (int)height.Value; }
			set { height.Value = value; }
		}

		public bool PreserveProportions
		{
			get { return preserveProportions.Checked; }
		}

		public bool EnlargeSmaller
		{
			get { return enlargeSmaller.Checked; }
		}
	}
}
