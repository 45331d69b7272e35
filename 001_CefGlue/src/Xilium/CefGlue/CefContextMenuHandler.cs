namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to handle context menu events.
    /// </summary>
    public abstract class CefContextMenuHandler
    {
        internal void OnBeforeContextMenuInternal(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            OnBeforeContextMenu(browser, frame, state, model);
        }

        /// <summary>
        /// Called before a context menu is displayed. The model can be changed to show a custom
        /// menu.
        /// </summary>
        protected virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
        }
    }
}
