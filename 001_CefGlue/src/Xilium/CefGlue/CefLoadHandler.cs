namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser load status.
    /// </summary>
    public abstract class CefLoadHandler
    {
        internal void HandleLoadStart(CefBrowser browser, WebKit.WebView webView, WebKit.WebFrame webFrame, CefTransitionType transitionType)
        {
            OnLoadStart(browser, CefFrame.FromNative(webFrame, browser), transitionType);
        }

        internal void HandleLoadEnd(CefBrowser browser, WebKit.WebView webView, WebKit.WebFrame webFrame)
        {
            // Loads that have no HTTP response (a string, a file) count as 200.
            var response = webFrame.DataSource?.Response as Foundation.NSHttpUrlResponse;
            OnLoadEnd(browser, CefFrame.FromNative(webFrame, browser), response != null ? (int)response.StatusCode : 200);
        }

        internal void HandleLoadError(CefBrowser browser, WebKit.WebView webView, WebKit.WebFrame webFrame, int errorCode)
        {
            // A load that fails before it commits is still the frame's provisional data source.
            var frame = CefFrame.FromNative(webFrame, browser);
            OnLoadError(browser, frame, (CefErrorCode)errorCode, null, webFrame.ProvisionalDataSource?.Request?.Url?.AbsoluteString ?? frame.Url);
        }

        /// <summary>
        /// Called when the browser begins loading a frame.
        /// </summary>
        protected virtual void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
        {
        }

        /// <summary>
        /// Called when the browser is done loading a frame.
        /// </summary>
        protected virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }

        /// <summary>
        /// Called when a navigation fails or is canceled.
        /// </summary>
        protected virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
        }
    }
}
