namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to provide handler implementations.
    /// </summary>
    public abstract class CefClient
    {
        internal CefLifeSpanHandler LifeSpanHandler { get { return GetLifeSpanHandler(); } }

        internal CefLoadHandler LoadHandler { get { return GetLoadHandler(); } }

        internal CefRequestHandler RequestHandler { get { return GetRequestHandler(); } }

        internal CefDisplayHandler DisplayHandler { get { return GetDisplayHandler(); } }

        internal CefContextMenuHandler ContextMenuHandler { get { return GetContextMenuHandler(); } }

        internal bool HandleProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return OnProcessMessageReceived(browser, sourceProcess, message);
        }

        /// <summary>
        /// Return the handler for browser life span events.
        /// </summary>
        protected virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        /// <summary>
        /// Return the handler for browser load status events.
        /// </summary>
        protected virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }

        /// <summary>
        /// Return the handler for browser request events.
        /// </summary>
        protected virtual CefRequestHandler GetRequestHandler()
        {
            return null;
        }

        /// <summary>
        /// Return the handler for browser display state events.
        /// </summary>
        protected virtual CefDisplayHandler GetDisplayHandler()
        {
            return null;
        }

        /// <summary>
        /// Return the handler for context menus.
        /// </summary>
        protected virtual CefContextMenuHandler GetContextMenuHandler()
        {
            return null;
        }

        /// <summary>
        /// Called when a new message is received from a different process. Return true if the
        /// message was handled or false otherwise.
        /// </summary>
        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }
    }
}
