using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MailClient.Common.UI;

namespace MailClient.UI
{
	public static class ControlExtensions
	{
		/// <summary>
		/// The client's look: its common UI font.
		/// </summary>
		public static void SetAppearance(this Control control)
		{
			control.Font = CommonUIUtils.UIFont;
		}

		public static bool IsRunningOnMac(this Control control)
		{
			return Environment.OSVersion.Platform == PlatformID.MacOSX
				|| (Environment.OSVersion.Platform == PlatformID.Unix && Directory.Exists("/System/Library/CoreServices"));
		}

		/// <summary>
		/// The screen's dots per inch against 96.
		/// </summary>
		public static SizeF GetScaleFactor(this Control control)
		{
			using (var graphics = control.CreateGraphics())
				return new SizeF(graphics.DpiX / 96f, graphics.DpiY / 96f);
		}

		/// <summary>
		/// A length in page pixels as control pixels.
		/// </summary>
		public static int Scale(this int value, Control control)
		{
			return (int)Math.Round(value * control.GetScaleFactor().Width);
		}
	}
}
