using Foundation;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class used to represent a web request.
    /// </summary>
    public sealed class CefRequest
    {
        internal NSUrlRequest request;

        internal CefRequest(NSUrlRequest request)
        {
            this.request = request;
        }

        internal static CefRequest FromNative(NSUrlRequest request, CefFrame frame)
        {
            return request == null ? null : new CefRequest(request);
        }

        /// <summary>
        /// The fully qualified URL.
        /// </summary>
        public string Url
        {
            get { return request.Url?.AbsoluteString; }
        }

        /// <summary>
        /// The transition type for this request.
        /// </summary>
        public CefTransitionType TransitionType { get; internal set; }
    }
}
