using System;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    /// <summary>
    /// A control that hosts a browser: its web view is placed in the view of the control's
    /// handle and kept at the control's size.
    /// </summary>
    public class CefWebBrowser : Control
    {
        private bool editable;

        public CefWebBrowser()
        {
            StartUrl = "about:blank";
        }

        public string StartUrl { get; set; }

        public CefBrowser Browser { get; private set; }

        public event EventHandler<LoadStartEventArgs> LoadStarted;

        /// <summary>
        /// Whether the page can be edited, kept until the browser is there.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                if (Browser != null) Browser.GetHost().GetWebView().Editable = value;
            }
        }

        protected virtual CefWebClient CreateWebClient()
        {
            return new CefWebClient(this);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            var windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsChild(Handle, new CefRectangle(0, 0, Width, Height));
            CefBrowserHost.CreateBrowser(windowInfo, CreateWebClient(), new CefBrowserSettings(), StartUrl);
        }

        internal void OnBrowserAfterCreated(CefBrowser browser)
        {
            Browser = browser;
            var webView = browser.GetHost().GetWebView();
            ((AppKit.NSView)ObjCRuntime.Runtime.GetNSObject(Handle)).AddSubview(webView);
            webView.Editable = editable;
            ResizeWebView();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizeWebView();
        }

        private void ResizeWebView()
        {
            if (Browser != null)
                Browser.GetHost().GetWebView().Frame = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, new CoreGraphics.CGSize(Width, Height));
        }

        internal void OnLoadStart(CefFrame frame)
        {
            LoadStarted?.Invoke(this, new LoadStartEventArgs(frame));
        }

        /// <summary>
        /// Called when a message from the renderer reaches the browser. Return true when handled.
        /// </summary>
        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        /// <summary>
        /// Loads the URL in the main frame; before the browser is there, it becomes the start URL.
        /// </summary>
        public void Load(string url)
        {
            if (Browser != null)
                Browser.GetMainFrame().LoadUrl(url);
            else
                StartUrl = url;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Browser != null)
            {
                Browser.GetHost().CloseBrowser();
                Browser = null;
            }
            base.Dispose(disposing);
        }
    }

    public sealed class LoadStartEventArgs : EventArgs
    {
        public LoadStartEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }
}
