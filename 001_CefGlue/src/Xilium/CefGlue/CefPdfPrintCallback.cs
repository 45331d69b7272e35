namespace Xilium.CefGlue
{
    /// <summary>
    /// Callback for printing to PDF.
    /// </summary>
    public abstract class CefPdfPrintCallback
    {
        internal void HandlePdfPrintFinished(string path, bool ok)
        {
            OnPdfPrintFinished(path, ok);
        }

        /// <summary>
        /// Method that will be executed when the PDF printing has completed.
        /// </summary>
        protected abstract void OnPdfPrintFinished(string path, bool ok);
    }
}
