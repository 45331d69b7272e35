/*
 * Wraps an ICefCallback so callers can resume or abort pending asynchronous work, and Continue and
 * Cancel forward straight to the wrapped object.
 */
using System;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Generic callback structure used for asynchronous continuation.
    /// </summary>
    public sealed class CefCallback : IDisposable
    {
        internal CefCallback(ICefCallback imp)
        {
            this.imp = imp;
        }

        /// <summary>
        /// Continue processing.
        /// </summary>
        public void Continue()
        {
            imp.Continue();
        }

        /// <summary>
        /// Cancel processing.
        /// </summary>
        public void Cancel()
        {
            imp.Cancel();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        private ICefCallback imp;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                // Disposing only sets this flag. The imp reference is kept, and nothing else is
                // released.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
