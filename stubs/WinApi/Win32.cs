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
		public const int WM_CUT = 0x0300;
		public const int WM_COPY = 0x0301;
		public const int WM_PASTE = 0x0302;
		public const int EM_SETSEL = 0x00B1;

		public const int VK_SHIFT = 0x10;
		public const int VK_CONTROL = 0x11;
		public const int VK_LSHIFT = 0xA0;
		public const int VK_RSHIFT = 0xA1;
		public const int VK_LCONTROL = 0xA2;
		public const int VK_RCONTROL = 0xA3;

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

		/// <summary>
		/// Negative (bit 0x8000) while the key is down. Mono reports one Shift and one Control, so
		/// the left and right keys follow it.
		/// </summary>
		public static short GetKeyState(int virtualKey)
		{
			return IsDown(virtualKey) ? unchecked((short)0x8000) : (short)0;
		}

		/// <summary>
		/// Bit 0x80 of each key's byte is set while it is down.
		/// </summary>
		public static bool GetKeyboardState(byte[] keyState)
		{
			for (int key = 0; key < keyState.Length; key++)
				keyState[key] = (byte)(IsDown(key) ? 0x80 : 0);
			return true;
		}

		static bool IsDown(int virtualKey)
		{
			switch (virtualKey)
			{
				case VK_SHIFT: case VK_LSHIFT: case VK_RSHIFT: return (Control.ModifierKeys & Keys.Shift) != 0;
				case VK_CONTROL: case VK_LCONTROL: case VK_RCONTROL: return (Control.ModifierKeys & Keys.Control) != 0;
				case 0x12: return (Control.ModifierKeys & Keys.Alt) != 0;
				case 0x01: return (Control.MouseButtons & MouseButtons.Left) != 0;
				case 0x02: return (Control.MouseButtons & MouseButtons.Right) != 0;
				case 0x04: return (Control.MouseButtons & MouseButtons.Middle) != 0;
				default: return false;
			}
		}
	}
}
