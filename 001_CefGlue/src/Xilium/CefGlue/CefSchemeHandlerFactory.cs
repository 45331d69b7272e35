namespace Xilium.CefGlue
{
    /// <summary>
    /// Class that creates CefResourceHandler instances for handling scheme requests.
    /// </summary>
    public abstract class CefSchemeHandlerFactory
    {
        internal CefResourceHandler create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return Create(browser, frame, schemeName, request);
        }

        /// <summary>
        /// Return a new resource handler instance to handle the request or null to let the
        /// default handling proceed.
        /// </summary>
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
    }
}
