namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle the render process's events. One instance is made
    /// per browser, so a subclass needs a public parameterless constructor.
    /// </summary>
    public abstract class CefRenderProcessHandler
    {
        internal bool onProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return OnProcessMessageReceived(browser, sourceProcess, message);
        }

        internal bool onBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigationType, bool isRedirect)
        {
            return OnBeforeNavigation(browser, frame, request, navigationType, isRedirect);
        }

        internal void onContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            OnContextCreated(browser, frame, context);
        }

        internal void onContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            OnContextReleased(browser, frame, context);
        }

        /// <summary>
        /// Called when a new message is received from a different process.
        /// </summary>
        protected virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            return false;
        }

        /// <summary>
        /// Called before browser navigation. Return true to cancel the navigation.
        /// </summary>
        protected virtual bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigationType, bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// Called immediately after the V8 context for a frame has been created.
        /// </summary>
        protected virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }

        /// <summary>
        /// Called immediately before the V8 context for a frame is released.
        /// </summary>
        protected virtual void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
        }
    }
}
