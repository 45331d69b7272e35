// Stand-in for Xamarin.Mac's AppKit printing and panel classes (macOS is a host these machines lack).
// A print operation shows no panel and prints nothing: it sends drawPageBorderWithSize: to the printed view once
// per page, with CurrentOperation set, so that a replacement put there by Swizzle runs.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	/// <summary>
	/// Derived here from the margins; AppKit takes the imageable bounds from the printer and paper,
	/// whatever the margins.
	/// </summary>
	public enum NSPrintingOrientation { Portrait, Landscape }

	[Flags]
	public enum NSPrintPanelOptions { ShowsPaperSize = 4, ShowsOrientation = 8, ShowsScaling = 16 }

	public class NSPrintInfo : NSObject
	{
		public static NSPrintInfo SharedPrintInfo { get; } = new NSPrintInfo();

		public NSPrintingOrientation Orientation { get; set; }

		public NSMutableDictionary Dictionary { get; } = new NSMutableDictionary();

		public nfloat LeftMargin { get; set; }

		public nfloat TopMargin { get; set; }

		public nfloat RightMargin { get; set; }

		public nfloat BottomMargin { get; set; }

		/// <summary>
		/// A4 in points.
		/// </summary>
		public CGSize PaperSize => Orientation == NSPrintingOrientation.Portrait ? new CGSize(595, 842) : new CGSize(842, 595);

		public CGRect ImageablePageBounds => CGRect.FromLTRB(LeftMargin, TopMargin, PaperSize.Width - RightMargin, PaperSize.Height - BottomMargin);
	}

	public class NSPrintPanel : NSObject
	{
		public NSPrintPanelOptions Options { get; set; }

		public void AddAccessoryController(NSViewController accessoryController)
		{
		}
	}

	public class NSPrintOperation : NSObject
	{
		readonly NSView view;
		readonly int pages;

		internal NSPrintOperation(NSView view, NSPrintInfo printInfo, int pages)
		{
			this.view = view;
			this.pages = pages;
			PrintInfo = printInfo;
		}

		public static NSPrintOperation CurrentOperation { get; private set; }

		public NSPrintInfo PrintInfo { get; }

		public NSPrintPanel PrintPanel { get; } = new NSPrintPanel();

		public bool ShowsPrintPanel { get; set; }

		public bool ShowsProgressPanel { get; set; }

		public bool RunOperation()
		{
			CurrentOperation = this;
			try
			{
				for (int page = 0; page < pages; page++)
					Runtime.Send(view, "drawPageBorderWithSize:", false, PrintInfo.PaperSize);
			}
			finally
			{
				CurrentOperation = null;
			}
			return true;
		}

		/// <summary>
		/// Runs the operation to its end before returning, ignores docWindow and calls the
		/// delegate's selector at once; AppKit runs it as a sheet on that window and calls the
		/// selector later.
		/// </summary>
		public void RunOperationModal(NSWindow docWindow, NSObject del, Selector didRunSelector, IntPtr contextInfo)
		{
			var success = RunOperation();
			Runtime.Send(del, didRunSelector.Name, false, Handle, success, contextInfo);
		}
	}

	public interface INSPrintPanelAccessorizing
	{
		NSDictionary[] LocalizedSummaryItems();

		NSSet KeyPathsForValuesAffectingPreview();
	}

	public class NSViewController : NSResponder
	{
		public NSViewController(NSCoder coder)
		{
		}

		public NSViewController(string nibName, NSBundle bundle)
		{
		}

		public string Title { get; set; }

		public NSObject RepresentedObject { get; set; }

		/// <summary>
		/// A plain property here: reading it never calls LoadView, whereas AppKit loads the view on
		/// the first read when none is set.
		/// </summary>
		public NSView View { get; set; }

		public virtual void LoadView()
		{
		}
	}

	public enum NSUserInterfaceLayoutOrientation { Horizontal, Vertical }

	public enum NSLayoutAttribute { Leading = 5 }

	public enum NSStackViewDistribution { GravityAreas = -1 }

	public enum NSStackViewGravity { Top = 1 }

	public class NSStackView : NSView
	{
		public NSStackView(CGRect frame) : base(frame)
		{
		}

		public NSUserInterfaceLayoutOrientation Orientation { get; set; }

		public NSLayoutAttribute Alignment { get; set; }

		public NSStackViewDistribution Distribution { get; set; }

		public void AddView(NSView view, NSStackViewGravity gravity) => AddSubview(view);
	}

	public enum NSButtonType { Switch = 3 }

	public enum NSCellStateValue { Off = 0, On = 1 }

	public class NSButton : NSView
	{
		public void SetButtonType(NSButtonType type)
		{
		}

		public string Title { get; set; }

		public NSCellStateValue State { get; set; }

		public Selector Action { get; set; }

		public NSObject Target { get; set; }
	}

	public enum NSTextAlignment { Left = 0, Center = 2 }

	public class NSParagraphStyle : NSObject
	{
		public static NSParagraphStyle Default => new NSParagraphStyle();

		public NSTextAlignment Alignment { get; set; }
	}

	public static class NSStringAttributeKey
	{
		public static readonly NSString Font = new NSString("NSFont");
		public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
	}

	public class NSFont : NSObject
	{
		public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont();
	}

	public static class NSStringDrawing
	{
		/// <summary>
		/// Drawing is not rebuilt: the text is not drawn.
		/// </summary>
		public static void DrawInRect(this string text, CGRect rect, NSDictionary attributes)
		{
		}
	}
}
