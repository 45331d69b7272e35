namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle events related to browser display state.
    /// </summary>
    public abstract class CefDisplayHandler
    {
        internal void onTitleChange(CefBrowser browser, string title)
        {
            OnTitleChange(browser, title);
        }

        /// <summary>
        /// Called when the page title changes.
        /// </summary>
        protected virtual void OnTitleChange(CefBrowser browser, string title)
        {
        }
    }
}
