using Foundation;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class used to represent a web response.
    /// </summary>
    public sealed class CefResponse
    {
        private CefResponse()
        {
        }

        public static CefResponse Create()
        {
            return new CefResponse();
        }

        internal static CefResponse FromNative(NSHttpUrlResponse response)
        {
            if (response == null) return null;
            return new CefResponse { Status = (int)response.StatusCode, MimeType = response.MimeType };
        }

        /// <summary>
        /// The response status code.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The response mime type.
        /// </summary>
        public string MimeType { get; set; }
    }
}
