// Stand-in for WinApi, a binding of the Windows API (a host these machines lack). A message goes to the
// Windows Forms control whose handle it names; key states come from what Windows Forms reports down.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace WinApi
{
	public enum VirtualKeyShort : short
	{
		TAB = 0x09,
		ESCAPE = 0x1B,
	}

	public enum WinMessage
	{
		WM_KEYDOWN = 0x0100,
		WM_KEYUP = 0x0101,
		WM_CUT = 0x0300,
		WM_COPY = 0x0301,
		WM_PASTE = 0x0302,
	}

	public static class Win32
	{
		static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Delivers the message to the control's WndProc and returns its result.
		/// </summary>
		public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			var control = Control.FromHandle(hWnd);
			if (control == null)
				return IntPtr.Zero;
			var args = new object[] { Message.Create(hWnd, msg, wParam, lParam) };
			wndProc.Invoke(control, args);
			return ((Message)args[0]).Result;
		}
	}
}
