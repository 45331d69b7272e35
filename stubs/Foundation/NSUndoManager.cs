// Stand-in for Xamarin.Mac's Foundation.NSUndoManager (macOS is a host these machines lack).
// Undo is not rebuilt: it can neither undo nor redo, as for an empty editor.
namespace Foundation
{
	public class NSUndoManager : NSObject
	{
		public bool CanUndo => false;

		public bool CanRedo => false;

		public void Undo()
		{
		}

		public void Redo()
		{
		}
	}
}
