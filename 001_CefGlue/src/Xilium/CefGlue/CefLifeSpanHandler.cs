namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser life span.
    /// </summary>
    public abstract class CefLifeSpanHandler
    {
        internal void HandleAfterCreated(CefBrowser browser)
        {
            OnAfterCreated(browser);
        }

        internal void HandleBeforeClose(CefBrowser browser)
        {
            OnBeforeClose(browser);
        }

        internal bool HandleDoClose(CefBrowser browser)
        {
            return DoClose(browser);
        }

        internal bool HandleBeforePopup(CefBrowser browser, WebKit.WebNewWindowPolicyEventArgs e)
        {
            var client = browser.client;
            var noJavascriptAccess = false;
            return OnBeforePopup(browser, browser.GetMainFrame(), e.Request?.Url?.AbsoluteString, e.NewFrameName,
                CefWindowOpenDisposition.NewForegroundTab, true, new CefPopupFeatures(), CefWindowInfo.Create(), ref client,
                new CefBrowserSettings(), ref noJavascriptAccess);
        }

        /// <summary>
        /// Called before a new popup browser is created. Return true to cancel the popup.
        /// </summary>
        protected virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            return false;
        }

        /// <summary>
        /// Called after a new browser is created.
        /// </summary>
        protected virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        /// <summary>
        /// Called when a browser has received a request to close. Return false to go on closing.
        /// </summary>
        protected virtual bool DoClose(CefBrowser browser)
        {
            return false;
        }

        /// <summary>
        /// Called just before a browser is destroyed.
        /// </summary>
        protected virtual void OnBeforeClose(CefBrowser browser)
        {
        }
    }
}
