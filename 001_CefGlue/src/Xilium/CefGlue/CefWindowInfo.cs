namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing window information.
    /// </summary>
    public sealed class CefWindowInfo
    {
        private CefWindowInfo()
        {
        }

        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }
    }
}
