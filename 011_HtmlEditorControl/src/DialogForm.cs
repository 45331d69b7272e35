/*
 * Builds a fixed dialog with a two-column table of label and control rows above a right-aligned OK
 * and Cancel pair. Subclasses add their rows with AddField and choose the result the OK button
 * closes with. Enter and Escape press OK and Cancel.
 */
using System.Drawing;
using System.Windows.Forms;
using MailClient.UI;

namespace HtmlEditorControl
{
	/// <summary>
	/// A dialog of labelled fields over OK and Cancel; OK closes with the result given.
	/// </summary>
	public class DialogForm : Form
	{
		/// <summary>
		/// Two columns, so each label and its control added by AddField fill one row.
		/// </summary>
		private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };

		internal DialogForm(string caption, DialogResult okResult)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 240);
			this.SetAppearance();

			var ok = new Button { Text = "OK", DialogResult = okResult };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			// With right-to-left flow, Cancel, added first, sits at the far right and OK to its
			// left.
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			// The table is added before the bottom panel, so the panel is docked first and the
			// table fills the space left.
			Controls.Add(fields);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		internal T AddField<T>(string label, T control) where T : Control
		{
			// Makes the control fill its cell; the label only sizes to its text.
			control.Dock = DockStyle.Fill;
			fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			fields.Controls.Add(control);
			return control;
		}
	}
}
