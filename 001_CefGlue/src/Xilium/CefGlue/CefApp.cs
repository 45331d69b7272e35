namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this interface to provide handler implementations. The instance handed to
    /// CefRuntime.Initialize is the application.
    /// </summary>
    public abstract class CefApp
    {
        internal static CefApp Instance { get; set; }

        internal CefRenderProcessHandler RenderProcessHandler { get { return GetRenderProcessHandler(); } }

        /// <summary>
        /// Return the handler for functionality specific to the render process.
        /// </summary>
        protected virtual CefRenderProcessHandler GetRenderProcessHandler()
        {
            return null;
        }
    }
}
