using System.Windows.Forms;

namespace MailClient.Common.UI
{
	/// <summary>
	/// The editing shortcuts: the command key with a letter, or the Insert and Delete forms.
	/// </summary>
	public static class KeysExtensions
	{
		/// <summary>
		/// The command key, apart from Control.
		/// </summary>
		public const Keys Command = (Keys)0x80000;

		public static bool IsCopy(Keys keys)
		{
			return keys == (Command | Keys.C) || keys == (Keys.Control | Keys.Insert);
		}

		public static bool IsPaste(Keys keys)
		{
			return keys == (Command | Keys.V) || keys == (Keys.Shift | Keys.Insert);
		}

		public static bool IsCut(Keys keys)
		{
			return keys == (Command | Keys.X) || keys == (Keys.Shift | Keys.Delete);
		}

		public static bool IsUndo(Keys keys)
		{
			return keys == (Command | Keys.Z);
		}

		public static bool IsRedo(Keys keys)
		{
			return keys == (Command | Keys.Shift | Keys.Z) || keys == (Command | Keys.Y);
		}

		/// <summary>
		/// Control is held: a modifier apart from the command key.
		/// </summary>
		public static bool HasDisjointModifier(Keys keys)
		{
			return (keys & Keys.Control) == Keys.Control;
		}
	}
}
