using System.IO;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class used to implement a custom request handler interface.
    /// </summary>
    public abstract class CefResourceHandler
    {
        internal bool processRequest(CefRequest request, CefCallback callback)
        {
            return ProcessRequest(request, callback);
        }

        internal void getResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            GetResponseHeaders(response, out responseLength, out redirectUrl);
        }

        internal bool readResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            return ReadResponse(response, bytesToRead, out bytesRead, callback);
        }

        internal void cancel()
        {
            Cancel();
        }

        /// <summary>
        /// The load has stopped; nothing is held here to release.
        /// </summary>
        internal void release()
        {
        }

        /// <summary>
        /// Begin processing the request. Return true and call Continue on the callback once the
        /// response header information is available, or return false to cancel the request.
        /// </summary>
        protected abstract bool ProcessRequest(CefRequest request, CefCallback callback);

        /// <summary>
        /// Retrieve response header information.
        /// </summary>
        protected abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);

        /// <summary>
        /// Write up to bytesToRead bytes of response data to the stream and call Continue on the
        /// callback. Return false when the response is complete.
        /// </summary>
        protected abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);

        /// <summary>
        /// Request processing has been canceled.
        /// </summary>
        protected abstract void Cancel();
    }
}
