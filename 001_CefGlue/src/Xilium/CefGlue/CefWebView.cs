namespace Xilium.CefGlue
{
    /// <summary>
    /// The web view that a CefBrowser creates. The hooks are its own bookkeeping of loads, run
    /// before the handlers hear of them; nothing that a job reads is kept there.
    /// </summary>
    public class CefWebView : WebKit.WebView
    {
        internal void OnCommittedLoadInternal(WebKit.WebFrameEventArgs e)
        {
        }

        internal void OnFinishedLoadInternal(WebKit.WebFrameEventArgs e)
        {
        }

        internal void OnFinishedLoadingInternal(WebKit.WebResourceCompletedEventArgs e)
        {
        }
    }
}
