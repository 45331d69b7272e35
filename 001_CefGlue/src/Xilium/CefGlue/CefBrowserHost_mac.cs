/*
 * Hosts a browser on macOS on top of a WebKit web view and exposes the CefBrowserHost surface over
 * it. CreateBrowser builds the host and its CefBrowser, links them both ways, then queues the
 * after-created notification and the first page load on the main thread. Zoom is read and written
 * as the page's CSS zoom through JavaScript. Printing drives an NSPrintOperation on the main
 * frame's view, with a print panel accessory for headers and backgrounds and a swapped
 * drawPageBorderWithSize: implementation that draws the title and date on each page. PDF output
 * reuses the same print operation with a file destination, and find and spell checking go straight
 * to the web view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using MacApi.PrintCore;
using ObjCRuntime;
using WebKit;
using Selector = ObjCRuntime.Selector;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Helper to send a scroll wheel event
    /// </summary>
    [Register(IsWrapper = false, Name = "ScrollWheelEvent")]
    internal class ScrollWheelEvent : NSEvent
    {
        /// <summary>
        /// Backing values for the exported getters below. The constructor sets only the window, the
        /// deltas and the location, so the rest keep their defaults: zero timestamp, scroll count
        /// and subtype, no modifier flags, both phases None, and both flags false.
        /// </summary>
        internal double timestamp;
        internal NSWindow w;
        internal short subtype;
        internal nfloat scrollCount;
        internal nfloat deltaX;
        internal nfloat deltaY;
        internal nfloat scrollingDeltaX;
        internal nfloat scrollingDeltaY;
        internal CGPoint locationInWindow;
        internal NSEventModifierMask modifierFlags;
        internal bool hasPreciseScrollingDeltas;
        internal bool isDirectionInvertedFromDevice;
        internal NSEventPhase phase = NSEventPhase.None;
        internal NSEventPhase momentumPhase = NSEventPhase.None;

        /// <summary>
        /// Uses dx and dy as both the raw and the scrolling deltas. The event location is the
        /// centre of the view's bounds, converted to window coordinates because the target view is
        /// null; bounds of 0,0,200,100 give the view point (100,50) before conversion.
        /// </summary>
        public ScrollWheelEvent(NSView v, nfloat dx, nfloat dy)
        {
            w = v.Window;
            deltaX = dx;
            deltaY = dy;
            scrollingDeltaX = dx;
            scrollingDeltaY = dy;
            locationInWindow = v.ConvertPointToView(new CGPoint(v.Bounds.GetMidX(), v.Bounds.GetMidY()), null);
        }

        /// <summary>
        /// Each Export registers the override under the Objective-C selector, so code that reads
        /// this event through the runtime gets these stored values instead of NSEvent's own.
        /// </summary>
        [Export("timestamp")]
        public override double Timestamp { get { return timestamp; } }

        [Export("window")]
        public override NSWindow Window { get { return w; } }

        /// <summary>
        /// Read live from the stored window rather than from a field.
        /// </summary>
        [Export("windowNumber")]
        public override nint WindowNumber { get { return w.WindowNumber; } }

        [Export("type")]
        public override NSEventType Type { get { return NSEventType.ScrollWheel; } }

        [Export("subtype")]
        public override short Subtype { get { return subtype; } }

        [Export("locationInWindow")]
        public override CGPoint LocationInWindow { get { return locationInWindow; } }

        [Export("deltaX")]
        public override nfloat DeltaX { get { return deltaX; } }

        [Export("deltaY")]
        public override nfloat DeltaY { get { return deltaY; } }

        [Export("scrollingDeltaX")]
        public override nfloat ScrollingDeltaX { get { return scrollingDeltaX; } }

        [Export("scrollingDeltaY")]
        public override nfloat ScrollingDeltaY { get { return scrollingDeltaY; } }

        [Export("modifierFlags")]
        public override NSEventModifierMask ModifierFlags { get { return modifierFlags; } }

        [Export("phase")]
        public override NSEventPhase Phase { get { return phase; } }

        [Export("momentumPhase")]
        public override NSEventPhase MomentumPhase { get { return momentumPhase; } }

        [Export("isDirectionInvertedFromDevice")]
        public override bool IsDirectionInvertedFromDevice { get { return isDirectionInvertedFromDevice; } }

        [Export("hasPreciseScrollingDeltas")]
        public override bool HasPreciseScrollingDeltas { get { return hasPreciseScrollingDeltas; } }

        /// <summary>
        /// These underscore selectors are exported as plain methods. Both unaccelerated deltas
        /// return the same values as the scrolling deltas, and resetting acceleration does nothing.
        /// </summary>
        [Export("_scrollCount")]
        public virtual nfloat ScrollCount()
        {
            return scrollCount;
        }

        [Export("_unacceleratedScrollingDeltaX")]
        public virtual nfloat UnacceleratedScrollingDeltaX()
        {
            return scrollingDeltaX;
        }

        [Export("_unacceleratedScrollingDeltaY")]
        public virtual nfloat UnacceleratedScrollingDeltaY()
        {
            return scrollingDeltaY;
        }

        [Export("_resetScrollAcceleration")]
        public virtual void ResetScrollWheelAcceleration()
        {
        }
    }

    /// <summary>
    /// Wraps a single CefBrowser. After CloseBrowser the browser field is null, and members that
    /// dereference it need the host to be open.
    /// </summary>
    public sealed class CefBrowserHost : IDisposable
    {
        internal CefBrowser browser;

        /// <summary>
        /// frameRate is only stored and returned by the windowless frame rate methods.
        /// usePrintDialogInsteadOfSheet makes PrintWithSettings choose between a blocking dialog
        /// and a sheet with a completion delegate.
        /// </summary>
        internal int frameRate = 25;
        internal bool usePrintDialogInsteadOfSheet = true;

        /// <summary>
        /// Header text size in points for the system font. Both paddings are in millimetres, given
        /// as left, top, right and bottom, and are turned into points with the factor 72 / 25.4
        /// when printing.
        /// </summary>
        internal int headerFontSize = 8;
        internal System.Windows.Forms.Padding outerMargin = new System.Windows.Forms.Padding(5, 5, 5, 5);
        internal System.Windows.Forms.Padding contentMargin = new System.Windows.Forms.Padding(10, 15, 10, 15);

        /// <summary>
        /// The first selection RecheckAsync sees in a full spelling pass, used to detect when the
        /// pass has come back around to its start. Recheck resets it to null before each pass.
        /// </summary>
        DomRange firstRange = null;
        bool disposedValue = false;

        public CefBrowserHost()
        {
        }

        internal CefBrowserHost(CefBrowser browser)
        {
            this.browser = browser;
        }

        #region Static create browser

        /// <summary>
        /// A null client is replaced with DummyClient so the rest of the code can read client
        /// members without a null check. The host's browser field is set only after CefBrowser is
        /// constructed with the host, so the two refer to each other. Both follow-up actions are
        /// queued on the main thread, so this method returns before either runs.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext)
        {
            var host = new CefBrowserHost();
            client = client ?? new DummyClient();

            var browser = new CefBrowser(host, client, windowInfo, settings, requestContext);
            host.browser = browser;

            // HandleAfterCreated now that we have CefBrowserHost and CefBrowser instance
            var handler = client.LifeSpanHandler;
            if (handler != null)
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    handler.HandleAfterCreated(browser);
                });
            }

            if (!string.IsNullOrEmpty(url))
            {
                // Queued after HandleAfterCreated, so the handler runs before the first load
                // begins. A null or empty URL skips loading, so the browser starts blank.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    browser.GetMainFrame().LoadUrl(url);
                });
            }
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            CreateBrowser(windowInfo, client, settings, url, null);
        }

        /// <summary>
        /// The Uri overloads pass AbsoluteUri on, so a null Uri throws here instead of skipping the
        /// load.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext)
        {
            CreateBrowser(windowInfo, client, settings, url.AbsoluteUri, requestContext);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url)
        {
            CreateBrowser(windowInfo, client, settings, url, null);
        }

        /// <summary>
        /// The overloads without a URL pass an empty string, so no initial load is queued.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext)
        {
            CreateBrowser(windowInfo, client, settings, string.Empty, requestContext);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings)
        {
            CreateBrowser(windowInfo, client, settings, string.Empty, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext)
        {
            return null;
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext)
        {
            return CreateBrowserSync(windowInfo, client, settings, url.AbsoluteUri, requestContext);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url)
        {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext)
        {
            return CreateBrowserSync(windowInfo, client, settings, string.Empty, requestContext);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings)
        {
            return CreateBrowserSync(windowInfo, client, settings, string.Empty);
        }

        #endregion

        public CefBrowser GetBrowser()
        {
            return browser;
        }

        /// <summary>
        /// The order matters. The handlers are told about the close while the web view is still
        /// attached. The client is then swapped for DummyClient so later web view events reach no
        /// handler, the handlers are unregistered, and the view is detached and stopped. Setting
        /// browser to null makes any repeat call return at the first line.
        /// </summary>
        public void CloseBrowser(bool forceClose = false)
        {
            if (browser == null) return;

            // Must notify client before parentWindow is destroyed.
            var lifeSpanHandler = browser.client.LifeSpanHandler;
            if (lifeSpanHandler != null)
            {
                lifeSpanHandler.HandleDoClose(browser);
                lifeSpanHandler.HandleBeforeClose(browser);
            }

            browser.client = new DummyClient();
            browser.UnregisterWebViewEventHandlers();
            browser.webView?.RemoveFromSuperview();

            browser.StopLoad();
            browser = null;
        }

        /// <summary>
        /// Set whether the browser is focused.
        /// </summary>
        public void SetFocus(bool focus)
        {
        }

        public void SetWindowVisibility(bool visible)
        {
        }

        /// <summary>
        /// Retrieve the window handle for this browser.
        /// </summary> 
        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Retrieve the window handle of the browser that opened this browser.
        /// </summary> 
        public IntPtr GetOpenerWindowHandle()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Needs an open host, since browser is null after CloseBrowser.
        /// </summary>
        public CefClient GetClient()
        {
            return browser.client;
        }

        public CefRequestContext GetRequestContext()
        {
            return browser.requestContext;
        }

        /// <summary>
        /// Turns the page's CSS zoom factor into a level with base 1.2, which is the inverse of
        /// SetZoomLevel. Zoom "1.44" gives log1.2(1.44) = 2, and "1" gives 0. The style string is
        /// parsed with the invariant culture, so only a dot counts as the decimal mark.
        /// </summary>
        public double GetZoomLevel()
        {
            string scriptStr = @"document.body.style.zoom";

            string textSizeAdjust = browser.webView?.StringByEvaluatingJavaScriptFromString(scriptStr);
            if (!string.IsNullOrEmpty(textSizeAdjust))
            {
                if (double.TryParse(textSizeAdjust, NumberStyles.Float, CultureInfo.InvariantCulture, out double zoom) && zoom > 0)
                    return Math.Log(zoom, 1.2);
            }

            // Level 0 (zoom 1) is returned when the style is empty, unparsable or not positive,
            // and when there is no web view.
            return 0.0;
        }

        /// <summary>
        /// Level 2 gives 1.2^2 = 1.44, and level -1 gives about 0.833. The factor is formatted with
        /// the invariant culture so the generated JavaScript always has a dot decimal. Nothing
        /// happens when there is no web view.
        /// </summary>
        public void SetZoomLevel(double value)
        {
            double zoom = Math.Pow(1.2, value);
            string scriptStr = @"document.body.style.zoom = " + zoom.ToString(CultureInfo.InvariantCulture) + ";";

            browser.webView?.StringByEvaluatingJavaScriptFromString(scriptStr);
        }

        public void RunFileDialog(CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefRunFileDialogCallback callback)
        {
        }

        public void StartDownload(string url)
        {
        }

        /// <summary>
        /// Both overloads print with no printer name, no ranges, one copy and no collation, so only
        /// the callback's options shape the result.
        /// </summary>
        public void Print()
        {
            PrintWithSettings(null, null, 1, false, null);
        }

        public void Print(CefPrintCallback callback)
        {
            PrintWithSettings(null, null, 1, false, callback);
        }

        #region Print

        /// <summary>
        /// Takes the print options from the callback, or uses an empty dictionary, and stores the
        /// two flags where the rest of the print path reads them. The backgrounds flag goes in the
        /// web view preferences, and the headers flag goes in the print info dictionary. Builds the
        /// operation from the main frame's view, extends its panel, and runs it as a dialog or a
        /// sheet. Any exception before or during the run reports false through
        /// callback.BeginInvoke.
        /// </summary>
        public void PrintWithSettings(string printerName, CefRange[] ranges, int copes, bool collate, CefPrintCallback callback)
        {
            try
            {
                var options = callback?.GetOptions() ?? new Dictionary<string, object>();

                // Backgrounds default to off and headers and footers default to on. The accessory
                // checkboxes start from these same defaults.
                browser.webView.Preferences.ShouldPrintBackgrounds = options.GetBool(PrintKeys.PrintBackgrounds, false);

                var sharedPrintInfo = NSPrintInfo.SharedPrintInfo;
                // SharedPrintInfo is one shared object, so the orientation, margins and dictionary
                // entries set here remain for later print operations. PrintToPdf sets its own
                // orientation and margins.
                sharedPrintInfo.Orientation = NSPrintingOrientation.Portrait; // portrait is default

                // Storing the preferences object in the print info lets the accessory's
                // PrintBackgrounds property reach it through its represented print info.
                sharedPrintInfo.Dictionary[PrintKeys.WebPreferences] = browser.webView.Preferences;
                sharedPrintInfo.Dictionary.SetBool(PrintKeys.PrintHeadersAndFooters, options.GetBool(PrintKeys.PrintHeadersAndFooters, true));

                // The product is in points, so a 10 margin gives 10 * 72 / 25.4 ≈ 28.35 and a 15
                // margin gives ≈ 42.52. DrawHeaderAndFooter applies the same factor to
                // outerMargin.
                nfloat mmScaleFactor = (nfloat)(72 / 25.4);
                // A 10 mm side margin becomes about 28.35 points, and a 15 mm top or bottom margin
                // about 42.52 points.
                sharedPrintInfo.LeftMargin = contentMargin.Left * mmScaleFactor;
                sharedPrintInfo.TopMargin = contentMargin.Top * mmScaleFactor;
                sharedPrintInfo.RightMargin = contentMargin.Right * mmScaleFactor;
                sharedPrintInfo.BottomMargin = contentMargin.Bottom * mmScaleFactor;

                var webView = browser.GetMainFrame().frame.FrameView;

                var po = webView.GetPrintOperation(sharedPrintInfo);
                var printPanel = po.PrintPanel;
                // Adds the paper size, orientation and scaling controls to the panel's options,
                // keeping any it already has.
                printPanel.Options |= NSPrintPanelOptions.ShowsPaperSize | NSPrintPanelOptions.ShowsOrientation | NSPrintPanelOptions.ShowsScaling;

                var accessoryController = new AccessoryViewController(options);
                printPanel.AddAccessoryController(accessoryController);

                // get required information

                var keyWindow = NSApplication.SharedApplication.KeyWindow;
                if (keyWindow == null)
                    keyWindow = webView.Window;

                // set nsview border drawing closure

                System.Windows.Forms.Swizzle<DrawPageBorderDelegate> drawPageBorder = null;
                var drawPageBorderOverride = new DrawPageBorderDelegate((instance, selector, size) => {
                    
                    // call swizzled default implementation
                    using (var instanceImpl = drawPageBorder.Restore())
                    {
                        instanceImpl.Delegate(instance, selector, size);
                    }

                    // draw header and footer
                    DrawHeaderAndFooter(size);
                });

                // After one second, flips the headers flag twice on the main thread. The value
                // ends unchanged, but the change notifications for a key that
                // KeyPathsForValuesAffectingPreview lists make the panel redraw its preview.
                accessoryController.ForceUpdatePrintedViewAfter(1000);

                if (usePrintDialogInsteadOfSheet)
                {
                    // Dialog path: RunOperation blocks until the user finishes, so scoping the
                    // swizzle with using keeps the border override in place for the whole run. The
                    // swizzle is then disposed after the result is passed to the callback.
                    using (drawPageBorder = new System.Windows.Forms.Swizzle<DrawPageBorderDelegate>(webView.DocumentView, "drawPageBorderWithSize:", drawPageBorderOverride, alwaysInvokeOriginal: false))
                    {
                        var success = po.RunOperation();

                        keyWindow?.BecomeKeyWindow();

                        callback?.BeginInvoke(success);
                    }
                }
                else
                {
                    // Sheet path: RunOperationModal returns before printing ends, so the swizzle
                    // can't be scoped here. The local function disposes it, and PrintDelegate
                    // calls that function after reporting the result.
                    drawPageBorder = new System.Windows.Forms.Swizzle<DrawPageBorderDelegate>(webView.DocumentView, "drawPageBorderWithSize:", drawPageBorderOverride, alwaysInvokeOriginal: false);

                    void drawPageBorderInvoke() {
                        drawPageBorder.Dispose();
                    };

                    var printDelegate = new PrintDelegate(callback, drawPageBorderInvoke);
                    // The selector must match the exported method on PrintDelegate, which AppKit
                    // calls with the operation, the success flag and the null context.
                    po.RunOperationModal(keyWindow, printDelegate, new Selector(PrintDelegate.CallbackSelector), IntPtr.Zero);
                }
            }
            catch
            {
                callback?.BeginInvoke(false);
            }
        }

        /// <summary>
        /// Runs inside the swapped drawPageBorderWithSize: for each printed page. It reads the
        /// headers flag from the current operation's print info, where the accessory writes it; the
        /// flag defaults to on. The title is drawn centred and the date left aligned in one shared
        /// box, so both share the top line of the box.
        /// </summary>
        private void DrawHeaderAndFooter(CGSize size)
        {
            var printOperation = NSPrintOperation.CurrentOperation;
            var printHeadersAndFooters = printOperation.PrintInfo.Dictionary.GetBool(PrintKeys.PrintHeadersAndFooters, true);

            if (printHeadersAndFooters)
            {
                string drawTitle = browser.webView.MainFrameTitle ?? "";

                var boundingBox = printOperation.PrintInfo.ImageablePageBounds;
                nfloat mmScaleFactor = (nfloat)(72 / 25.4);
                var paperSize = printOperation.PrintInfo.PaperSize;
                // The paper is inset by outerMargin in points and then intersected with the
                // imageable area. A 5 mm margin is about 14.17 points, so on paper 595 points wide
                // the box runs from about 14.17 to 580.83 unless the imageable area is narrower.
                var clipingBox = CGRect.FromLTRB(outerMargin.Left * mmScaleFactor, outerMargin.Top * mmScaleFactor, paperSize.Width - outerMargin.Right * mmScaleFactor, paperSize.Height - outerMargin.Bottom * mmScaleFactor);
                boundingBox.Intersect(clipingBox);

                var mutableParagraphStyle = (NSParagraphStyle)NSParagraphStyle.Default.MutableCopy();
                mutableParagraphStyle.Alignment = NSTextAlignment.Center;

                var attributes = new NSDictionary(
                    NSStringAttributeKey.ParagraphStyle, mutableParagraphStyle,
                    NSStringAttributeKey.Font, NSFont.SystemFontOfSize(headerFontSize)
                );

                var drawingPlace = new CGRect(boundingBox.Location, boundingBox.Size);
                drawTitle.DrawInRect(drawingPlace, attributes);

                // Uses the short date pattern "d" with the time at drawing, so each page shows the
                // moment it was drawn.
                var dateString = System.Windows.Forms.DateTimeUtility.ToString(DateTime.Now, "d");
                // The date is drawn with the same attributes after this alignment change on the
                // style object they hold, so it lands on the left while the title stays centred.
                mutableParagraphStyle.Alignment = NSTextAlignment.Left;
                dateString.DrawInRect(drawingPlace, attributes);
            }
        }

        /// <summary>
        /// Runs the default Print and suppresses any exception it throws.
        /// </summary>
        public void PrintWithSettings(string printerName, CefRange[] ranges)
        {
            try
            {
                Print();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion target for the sheet path. The static list holds each instance from
        /// construction until its callback runs, so the managed object stays reachable while AppKit
        /// holds only its native pointer. On completion the order is: report to the callback, drop
        /// the instance from the list, then run the completion action that removes the page border
        /// override.
        /// </summary>
        internal class PrintDelegate : NSObject
        {
            private CefPrintCallback callback;
            private System.Action completionHandler;

            public const string CallbackSelector = "printOperationDidRun:success:contextInfo:";

            public PrintDelegate(CefPrintCallback callback, System.Action completionHandler)
            {
                this.callback = callback;
                this.completionHandler = completionHandler;
                instances.Add(this);
            }

            [Export("printOperationDidRun:success:contextInfo:")]
            public void PrintDidRunWithContext(IntPtr printOperation, bool success, IntPtr contextInfo)
            {
                callback?.HandlePrintFinished(success);
                instances.Remove(this);

                this.completionHandler?.Invoke();
            }

            static List<PrintDelegate> instances = new List<PrintDelegate>();
        }

        #region AccessoryViewController

        /// <summary>
        /// Print panel accessory with two checkboxes. Their initial state comes from the options
        /// dictionary, and changes are written into the print info that the panel gives as
        /// RepresentedObject. If that object is not an NSPrintInfo, d returns a new empty
        /// dictionary, so reads fall back to defaults and writes are lost.
        /// </summary>
        class AccessoryViewController : NSViewController, INSPrintPanelAccessorizing
        {
            private Dictionary<string, object> options;

            private Foundation.NSDictionary d => (RepresentedObject as NSPrintInfo)?.Dictionary ?? new Foundation.NSMutableDictionary();
            private NSButton headers, backgrounds;

            private const string printBackgroundsDidChangeSel = "printBackgroundsDidChange:";
            private const string printHeadersAndFootersDidChangeSel = "printHeadersAndFootersDidChange:";

            private const string printHeadersAndFootersSel = "printHeadersAndFooters";
            private const string printBackgroundsSel = "printBackgrounds";

            /// <summary>
            /// Initial frame of the accessory's stack view, in points.
            /// </summary>
            static readonly CGSize defaultViewSize = new CGSize(200f, 80f);

            public AccessoryViewController(NSCoder coder) : base(coder)
            {
            }

            /// <summary>
            /// Title is the main bundle's name, with a fixed fallback when the bundle or key is
            /// missing.
            /// </summary>
            public AccessoryViewController(Dictionary<string, object> options) : base((string)null, (NSBundle)null)
            {
                Title = (NSBundle.MainBundle?.InfoDictionary["CFBundleName"] as NSString)?.ToString() ?? "Sample Mailer";
                this.options = options;
            }

            /// <summary>
            /// Builds a vertical stack with both switches pinned to the top. Each label can be
            /// replaced through a localized label key in options. Each button targets this
            /// controller with a selector exported below, so a click calls the matching change
            /// method.
            /// </summary>
            public override void LoadView()
            {
                var view = new NSStackView(new CGRect(CGPoint.Empty, defaultViewSize));
                view.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
                view.Alignment = NSLayoutAttribute.Leading;
                view.Distribution = NSStackViewDistribution.GravityAreas;


                var button = new NSButton();
                button.SetButtonType(NSButtonType.Switch);
                button.Title = options.GetString("PrintHeadersAndFootersLocalizedLabel", "Print Headers and Footers");
                button.State = options.GetBool(PrintKeys.PrintHeadersAndFooters, true) ? NSCellStateValue.On : NSCellStateValue.Off;
                button.Action = new Selector(printHeadersAndFootersDidChangeSel);
                button.Target = this;

                view.AddView(headers = button, NSStackViewGravity.Top);


                button = new NSButton();
                button.SetButtonType(NSButtonType.Switch);
                button.Title = options.GetString("PrintBackgroundsLocalizedLabel", "Print Backgrounds");
                button.State = options.GetBool(PrintKeys.PrintBackgrounds, false) ? NSCellStateValue.On : NSCellStateValue.Off;
                button.Action = new Selector(printBackgroundsDidChangeSel);
                button.Target = this;

                view.AddView(backgrounds = button, NSStackViewGravity.Top);


                View = view;
            }

            /// <summary>
            /// The continuation runs on a thread pool thread after the delay, so the property
            /// changes are sent on to the main thread.
            /// </summary>
            public void ForceUpdatePrintedViewAfter(int delay)
            {
                Task.Delay(delay).ContinueWith((task) => {
                    ForceUpdatePrintedViewSafe();
                });
            }

            void ForceUpdatePrintedViewSafe()
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                    PrintHeadersAndFooters = !PrintHeadersAndFooters;
                    PrintHeadersAndFooters = !PrintHeadersAndFooters;
                });
            }

            /// <summary>
            /// An empty array adds no lines to the panel's summary.
            /// </summary>
            public NSDictionary[] LocalizedSummaryItems()
            {
                return new NSDictionary[] { };
            }

            /// <summary>
            /// The panel watches these key paths and refreshes its preview when either changes. The
            /// strings must match the Export names of the two properties.
            /// </summary>
            NSSet INSPrintPanelAccessorizing.KeyPathsForValuesAffectingPreview()
            {
                var keySet = new NSSet<NSString>(
					(NSString) printHeadersAndFootersSel,
					(NSString) printBackgroundsSel);
                
                return keySet;
            }

            /// <summary>
            /// Copies the checkbox state into the property, which updates the print settings and
            /// notifies observers.
            /// </summary>
            [Export(printBackgroundsDidChangeSel)]
            public void PrintBackgroundsDidChange(NSObject sender)
            {
                PrintBackgrounds = backgrounds.State == NSCellStateValue.On;
            }

            [Export(printHeadersAndFootersDidChangeSel)]
            public void PrintHeadersAndFootersDidChange(NSObject sender)
            {
                PrintHeadersAndFooters = headers.State == NSCellStateValue.On;
            }

            /// <summary>
            /// Stored as a bool in the print info dictionary under the same key DrawHeaderAndFooter
            /// reads. The getter falls back to false when the key is missing. WillChangeValue and
            /// DidChangeValue bracket the write so the panel sees the change and redraws its
            /// preview.
            /// </summary>
            [Export(printHeadersAndFootersSel)]
            public virtual bool PrintHeadersAndFooters
            {
                get { return d.GetBool(PrintKeys.PrintHeadersAndFooters, false); }
                set
                {
                    WillChangeValue(printHeadersAndFootersSel);
                    d.SetBool(PrintKeys.PrintHeadersAndFooters, value);
                    DidChangeValue(printHeadersAndFootersSel);
                }
            }

            /// <summary>
            /// Stored in the WebPreferences object the print info dictionary holds, not as its own
            /// entry. If that entry is missing or has another type, reads give false and writes are
            /// dropped, but the change notifications are still sent.
            /// </summary>
            [Export(printBackgroundsSel)]
            public virtual bool PrintBackgrounds
            {
                get { return d.TryGetValue((NSString)PrintKeys.WebPreferences, out var obj) && obj is WebPreferences wp ? wp.ShouldPrintBackgrounds : false; }
                set
                {
                    WillChangeValue(printBackgroundsSel);
                    if (d.TryGetValue((NSString)PrintKeys.WebPreferences, out var obj) && obj is WebPreferences wp)
                        wp.ShouldPrintBackgrounds = value;
                    DidChangeValue(printBackgroundsSel);
                }
            }
        }

        #endregion

        /// <summary>
        /// Matches the native method behind drawPageBorderWithSize:, which takes the receiver, the
        /// selector and the page size.
        /// </summary>
        private delegate void DrawPageBorderDelegate(IntPtr instance, IntPtr selector, CGSize size);

        /// <summary>
        /// Each key is used both in the callback's options dictionary and in the print info
        /// dictionary.
        /// </summary>
        internal static class PrintKeys
        {
            public const string WebPreferences = "WebPreferences";
            public const string PrintBackgrounds = "PrintBackgrounds";
            public const string PrintHeadersAndFooters = "PrintHeadersAndFooters";
        }

        #endregion

        /// <summary>
        /// Prints the main frame to a PDF file with no print panel and with a progress panel. The
        /// margins are taken from the settings unconverted, unlike the millimetre conversion in
        /// PrintWithSettings. A null settings or browser throws inside the try, so it is reported
        /// as failure.
        /// </summary>
        public void PrintToPdf(string path, CefPdfPrintSettings settings, CefPdfPrintCallback callback)
        {
            bool success = true;

            try
            {
                var sharedPrintInfo = NSPrintInfo.SharedPrintInfo;
                sharedPrintInfo.Orientation = settings.Landscape ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait; // portrait is default
                sharedPrintInfo.TopMargin = (float)settings.MarginTop;
                sharedPrintInfo.BottomMargin = (float)settings.MarginBottom;
                sharedPrintInfo.LeftMargin = (float)settings.MarginLeft;
                sharedPrintInfo.RightMargin = (float)settings.MarginRight;

                var webView = browser.GetMainFrame().frame.FrameView;

                var printSession = sharedPrintInfo.GetPrintSession();
                var printSettings = sharedPrintInfo.GetPrintSettings();

                // The false argument makes this a file URL, not a directory URL.
                var pdfFileUrl = new NSUrl(path, false);

                // Redirects the shared print session's output to the file as application/pdf
                // before the operation is created from the same print info.
                var table = printSession.SetDestination(printSettings, PMDestinationType.File, "application/pdf", pdfFileUrl);

                // get required information

                var keyWindow = NSApplication.SharedApplication.KeyWindow;
                if (keyWindow == null)
                    keyWindow = webView.Window;

                var po = webView.GetPrintOperation(sharedPrintInfo);

                po.ShowsPrintPanel = false;
                po.ShowsProgressPanel = true;

                success = po.RunOperation();

                keyWindow?.BecomeKeyWindow();
            }
            catch (Exception)
            {
                success = false;
            }

            // Reported on the main thread. success is false when the operation returned false or
            // an exception was thrown.
            if (callback != null) NSApplication.SharedApplication.BeginInvokeOnMainThread(() => callback.HandlePdfPrintFinished(path, success));
        }

        /// <summary>
        /// A new search (findNext false) clears the selection first, so the search starts afresh
        /// instead of from the previous match. Searches always wrap, and null text is searched as
        /// empty.
        /// </summary>
        public void Find(int identifier, string searchText, bool forward, bool matchCase, bool findNext)
        {
            if (!findNext) ClearSelection();

            browser.webView.Search(searchText ?? string.Empty, forward, matchCase, wrap: true);
        }

        /// <summary>
        /// Leaves the selection in place unless asked to clear it.
        /// </summary>
        public void StopFinding(bool clearSelection)
        {
            if (clearSelection) ClearSelection();
        }

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
        }

        public void CloseDevTools()
        {
        }

        public void GetNavigationEntries(CefNavigationEntryVisitor visitor, bool currentOnly)
        {
        }

        public void SetMouseCursorChangeDisabled(bool disabled)
        {
        }

        public bool IsMouseCursorChangeDisabled
        {
            get { return false; }
        }

        public void ReplaceMisspelling(string word)
        {
        }

        public void AddWordToDictionary(string word)
        {
        }

        /// <summary>
        /// Does nothing without a document or when continuous spell checking is off. With Option
        /// held, it restarts continuous checking and walks every misspelling through RecheckAsync.
        /// Otherwise it makes a single CheckSpelling call on the web view.
        /// </summary>
        public void Recheck()
        {
            var domDocument = browser?.webView?.MainFrameDocument;
            if (domDocument == null) return;

            // CAUTION: This is an undocumented behavior, but works. 
            // We need to reset ContinuousSpellChecking to finish spell checking.

            if (!browser.webView.ContinuousSpellCheckingEnabled) return;

            var flags = NSEvent.CurrentModifierFlags;
            if ((flags & NSEventModifierMask.AlternateKeyMask) != 0)
            {
                browser.webView.ContinuousSpellCheckingEnabled = false;
                browser.webView.ContinuousSpellCheckingEnabled = true;

                firstRange = null;
                RecheckAsync();
            }
            else
            {
                browser.webView.CheckSpelling(browser.webView); // check current paragraph
            }
        }

        /// <summary>
        /// Each step runs on the main thread, calls CheckSpelling and reads the resulting
        /// selection. The first selection is stored in firstRange, and steps repeat until a later
        /// selection starts where the first one did. On the first step the extra call is queued,
        /// then the comparison with itself is equal, so only one step is queued from there.
        /// </summary>
        void RecheckAsync()
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                browser.webView.CheckSpelling(browser.webView);
                var selectedRange = browser.webView.SelectedDomRange;
                // Without a selection there is nothing to advance, so the loop ends.
                if (selectedRange == null) return;
                if (firstRange == null)
                {
                    firstRange = selectedRange;
                    RecheckAsync();
                }

                if (firstRange.StartContainer != selectedRange.StartContainer || firstRange.StartOffset != selectedRange.StartOffset)
                    RecheckAsync();
            });
        }

        public int GetMisspelledCount()
        {
            return 0;
        }

        public bool IsWindowRenderingDisabled
        {
            get { return false; }
        }

        public void WasResized()
        {
        }

        public void WasHidden(bool hidden)
        {
        }

        public void NotifyScreenInfoChanged()
        {
        }

        public void Invalidate(CefPaintElementType type)
        {
        }

        public void SendKeyEvent(CefKeyEvent keyEvent)
        {
        }

        public void SendMouseClickEvent(CefMouseEvent @event, CefMouseButtonType type, bool mouseUp, int clickCount)
        {
        }

        public void SendMouseMoveEvent(CefMouseEvent @event, bool mouseLeave)
        {
        }

        public void SendMouseWheelEvent(CefMouseEvent @event, int deltaX, int deltaY)
        {
        }

        public void SendFocusEvent(bool setFocus)
        {
        }

        public void SendCaptureLostEvent()
        {
        }

        public void NotifyMoveOrResizeStarted()
        {
        }

        /// <summary>
        /// The rate is only stored here and handed back; nothing else in this class reads it.
        /// </summary>
        public int GetWindowlessFrameRate()
        {
            return frameRate;
        }

        public void SetWindowlessFrameRate(int frameRate)
        {
            this.frameRate = frameRate;
        }

        public IntPtr GetNSTextInputContext()
        {
            return IntPtr.Zero;
        }

        public void HandleKeyEventBeforeTextInputClient(IntPtr keyEvent)
        {
        }

        public void HandleKeyEventAfterTextInputClient(IntPtr keyEvent)
        {
        }

        public void DragTargetDragEnter(CefDragData dragData, CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragOver(CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragLeave()
        {
        }

        public void DragTargetDrop(CefMouseEvent mouseEvent)
        {
        }

        public void DragSourceEndedAt(int x, int y, CefDragOperationsMask op)
        {
        }

        public void DragSourceSystemDragEnded()
        {
        }

        public void AddVisitedUrl(string url)
        {
        }

        #region extended api

        /// <summary>
        /// Gives direct access to the underlying web view and needs the host to be open.
        /// </summary>
        public CefWebView GetWebView()
        {
            return browser.webView;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Client with no handlers, used when none is supplied and after CloseBrowser so that late
        /// events find no handler.
        /// </summary>
        class DummyClient : CefClient
        {
            public DummyClient()
            { }
        }

        /// <summary>
        /// Sends setSelectedDOMRange:affinity: straight through objc_msgSend with a nil range and a
        /// zero affinity to drop the web view's selection.
        /// </summary>
        internal void ClearSelection()
        {
            var selector = Selector.GetHandle("setSelectedDOMRange:affinity:");
            Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr(browser.webView.Handle, selector, IntPtr.Zero, IntPtr.Zero);
        }

        #region Dipose

        /// <summary>
        /// Marks the host as disposed once, and repeat calls change nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion

        #endregion
    }
}
