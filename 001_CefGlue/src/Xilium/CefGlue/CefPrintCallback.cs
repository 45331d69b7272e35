using System.Collections.Generic;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Callback for printing. Options holds the print options by key (PrintBackgrounds,
    /// PrintHeadersAndFooters and their localized labels).
    /// </summary>
    public abstract class CefPrintCallback
    {
        public Dictionary<string, object> Options { get; set; }

        /// <summary>
        /// Delivers the result later on the main thread.
        /// </summary>
        internal void BeginInvoke(bool success)
        {
            AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() => HandlePrintFinished(success));
        }

        internal void HandlePrintFinished(bool success)
        {
            OnPrintFinished(success);
        }

        /// <summary>
        /// Method that will be executed when the print job has completed.
        /// </summary>
        protected abstract void OnPrintFinished(bool ok);
    }
}
