using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	public static class CommonUIUtils
	{
		/// <summary>
		/// The font of the client's windows.
		/// </summary>
		public static Font UIFont
		{
			get { return SystemFonts.MessageBoxFont; }
		}

		public static GraphicsUnit UIFontUnit
		{
			get { return UIFont.Unit; }
		}

		/// <summary>
		/// The language id of the keyboard layout in use.
		/// </summary>
		public static short GetCurrentInputLanguage()
		{
			return (short)InputLanguage.CurrentInputLanguage.Culture.LCID;
		}

		/// <summary>
		/// Brings a form back from the task bar and to the front.
		/// </summary>
		public static void Restore(Form form)
		{
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Activate();
		}

		/// <summary>
		/// The filter of a file dialog that opens images.
		/// </summary>
		public static string ImageFilter(FileDialog dialog, string description)
		{
			return description + "|*.jpg;*.jpeg;*.gif;*.bmp;*.png;*.svg";
		}
	}
}
