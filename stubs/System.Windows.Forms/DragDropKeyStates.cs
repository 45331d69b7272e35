// Stand-in for DragDropKeyStates, which the maker's Windows Forms for macOS adds: the bits of a drag event's
// KeyState.
namespace System.Windows.Forms
{
	[Flags]
	public enum DragDropKeyStates
	{
		ControlKey = 8,
	}
}
