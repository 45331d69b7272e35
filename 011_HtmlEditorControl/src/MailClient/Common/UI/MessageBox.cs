/*
 * Shows a standard Windows Forms message box; both overloads pass their arguments straight through
 * and return the button chosen.
 */
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// The client's message box.
	/// </summary>
	public static class MessageBox
	{
		public static DialogResult Show(string text, string caption)
		{
			return System.Windows.Forms.MessageBox.Show(text, caption);
		}

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
		}
	}
}
