namespace Xilium.CefGlue
{
    /// <summary>
    /// The script context of a frame.
    /// </summary>
    public sealed class CefV8Context
    {
        private CefFrame frame;

        internal CefV8Context(CefFrame frame)
        {
            this.frame = frame;
        }

        /// <summary>
        /// Returns the frame for this context.
        /// </summary>
        public CefFrame GetFrame()
        {
            return frame;
        }

        /// <summary>
        /// Returns the global object for this context.
        /// </summary>
        public CefV8Value GetGlobal()
        {
            return frame.GlobalValue;
        }
    }

    public enum CefV8PropertyAttribute
    {
        None = 0,
    }
}
