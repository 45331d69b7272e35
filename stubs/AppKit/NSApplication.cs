// Stand-in for Xamarin.Mac's AppKit application, events and views (macOS is a host these machines lack).
// The main thread is the thread that runs the Windows Forms message loop; a view made for a control's handle
// has that handle. Nothing is drawn.
using System;
using System.Windows.Forms;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSApplication : NSObject
	{
		readonly Control mainThread = new Control();
		readonly System.Collections.Concurrent.ConcurrentQueue<Action> actions = new System.Collections.Concurrent.ConcurrentQueue<Action>();

		NSApplication()
		{
			mainThread.CreateControl();
		}

		/// <summary>
		/// Made on the first use, on the thread that then is the main thread.
		/// </summary>
		public static NSApplication SharedApplication { get; } = new NSApplication();

		public NSWindow KeyWindow => Form.ActiveForm == null ? null : new NSWindow(Form.ActiveForm);

		/// <summary>
		/// Each message posted runs the oldest action queued, so actions run in the order given
		/// whatever the order in which the loop delivers the messages.
		/// </summary>
		public new void BeginInvokeOnMainThread(Action action)
		{
			actions.Enqueue(action);
			mainThread.BeginInvoke((Action)(() =>
			{
				if (actions.TryDequeue(out var next))
					next();
			}));
		}
	}

	public static class AppKitFramework
	{
		public static void NSBeep() => Console.Beep();
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
	}

	public enum NSEventType { ScrollWheel = 22 }

	public enum NSEventPhase { None = 0 }

	public enum NSSelectionAffinity { Upstream, Downstream }

	public class NSEvent : NSObject
	{
		public static NSEventModifierMask CurrentModifierFlags =>
			((Control.ModifierKeys & Keys.Shift) != 0 ? NSEventModifierMask.ShiftKeyMask : 0)
			| ((Control.ModifierKeys & Keys.Control) != 0 ? NSEventModifierMask.ControlKeyMask : 0)
			| ((Control.ModifierKeys & Keys.Alt) != 0 ? NSEventModifierMask.AlternateKeyMask : 0);

		/// <summary>
		/// Bit 0 is the left button, bit 1 the right one.
		/// </summary>
		public static nint CurrentPressedMouseButtons =>
			((Control.MouseButtons & MouseButtons.Left) != 0 ? 1 : 0) | ((Control.MouseButtons & MouseButtons.Right) != 0 ? 2 : 0);

		public virtual double Timestamp => 0;
		public virtual NSWindow Window => null;
		public virtual nint WindowNumber => 0;
		public virtual NSEventType Type => 0;
		public virtual short Subtype => 0;
		public virtual CGPoint LocationInWindow => CGPoint.Empty;
		public virtual nfloat DeltaX => 0;
		public virtual nfloat DeltaY => 0;
		public virtual nfloat ScrollingDeltaX => 0;
		public virtual nfloat ScrollingDeltaY => 0;
		public virtual NSEventModifierMask ModifierFlags => 0;
		public virtual NSEventPhase Phase => 0;
		public virtual NSEventPhase MomentumPhase => 0;
		public virtual bool IsDirectionInvertedFromDevice => false;
		public virtual bool HasPreciseScrollingDeltas => false;
	}

	public class NSResponder : NSObject
	{
		internal NSResponder()
		{
		}

		internal NSResponder(IntPtr handle) : base(handle)
		{
		}

		public virtual void ScrollWheel(NSEvent theEvent)
		{
		}

		/// <summary>
		/// Sends the action to this responder; false when it does not respond to it.
		/// </summary>
		public virtual bool TryToPerformwith(Selector anAction, NSObject anObject)
		{
			if (!RespondsToSelector(anAction))
				return false;
			Runtime.Send(this, anAction.Name, false, anObject);
			return true;
		}
	}

	public class NSView : NSResponder
	{
		NSWindow window;

		public NSView()
		{
		}

		public NSView(CGRect frame)
		{
			Frame = frame;
		}

		/// <summary>
		/// The view of a Windows Forms control: it has the control's handle, and its frame is its place in its form.
		/// </summary>
		internal NSView(IntPtr handle) : base(handle)
		{
			var control = Control.FromHandle(handle);
			var form = control.FindForm() ?? control;
			var location = form.PointToClient(control.PointToScreen(System.Drawing.Point.Empty));
			Frame = new CGRect(new CGPoint(location.X, location.Y), new CGSize(control.Width, control.Height));
			window = new NSWindow(form);
		}

		public CGRect Frame { get; set; }

		public CGRect Bounds => new CGRect(CGPoint.Empty, Frame.Size);

		public NSView Superview { get; private set; }

		public NSWindow Window => window ?? Superview?.Window;

		public bool WantsLayer { get; set; }

		public void AddSubview(NSView view)
		{
			view.RemoveFromSuperview();
			view.Superview = this;
		}

		public void RemoveFromSuperview() => Superview = null;

		CGPoint Origin => Superview == null ? Frame.Location : new CGPoint(Frame.Location.X + Superview.Origin.X, Frame.Location.Y + Superview.Origin.Y);

		public CGPoint ConvertPointToView(CGPoint point, NSView view) => view == null
			? new CGPoint(point.X + Origin.X, point.Y + Origin.Y)
			: view.ConvertPointFromView(ConvertPointToView(point, null), null);

		public CGPoint ConvertPointFromView(CGPoint point, NSView view)
		{
			var inWindow = view == null ? point : view.ConvertPointToView(point, null);
			return new CGPoint(inWindow.X - Origin.X, inWindow.Y - Origin.Y);
		}

		[Export("drawPageBorderWithSize:")]
		public virtual void DrawPageBorder(CGSize borderSize)
		{
		}
	}

	public class NSWindow : NSResponder
	{
		readonly Control control;

		internal NSWindow(Control control)
		{
			this.control = control;
		}

		public CGPoint MouseLocationOutsideOfEventStream
		{
			get
			{
				var point = control.PointToClient(Control.MousePosition);
				return new CGPoint(point.X, point.Y);
			}
		}

		public NSResponder FirstResponder => null;

		public nint WindowNumber => control.Handle.ToInt64();

		public void BecomeKeyWindow() => control.FindForm()?.Activate();
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem(string title)
		{
			Title = title;
		}

		public string Title { get; }

		public NSObject RepresentedObject { get; set; }
	}
}
