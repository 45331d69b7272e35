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

        internal System.IntPtr ParentHandle { get; private set; }

        internal CefRectangle Bounds { get; private set; }

        /// <summary>
        /// Create the browser as a child view of the parent.
        /// </summary>
        public void SetAsChild(System.IntPtr parentHandle, CefRectangle rect)
        {
            ParentHandle = parentHandle;
            Bounds = rect;
        }
    }
}
