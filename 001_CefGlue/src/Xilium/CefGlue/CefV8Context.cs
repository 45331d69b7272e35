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
        /// Returns the global object for this context.
        /// </summary>
        public CefV8Value GetGlobal()
        {
            return frame.GlobalValue;
        }

        /// <summary>
        /// Evaluates the code in this context. WebKit reports a script error as a null result and
        /// gives no exception.
        /// </summary>
        public bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            var windowObject = frame.frame.WindowObject;
            returnValue = CefV8Value.FromNSObject(windowObject, windowObject.EvaluateWebScript(code));
            exception = null;
            return true;
        }
    }

    public sealed class CefV8Exception
    {
        public string Message { get; internal set; }
    }

    public enum CefV8PropertyAttribute
    {
        None = 0,
    }
}
