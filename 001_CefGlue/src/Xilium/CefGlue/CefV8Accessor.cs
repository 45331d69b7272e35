namespace Xilium.CefGlue
{
    /// <summary>
    /// Interface that should be implemented to handle V8 accessor calls.
    /// </summary>
    public abstract class CefV8Accessor
    {
        internal bool get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            return Get(name, obj, out returnValue, out exception);
        }

        internal bool set(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            return Set(name, obj, value, out exception);
        }

        /// <summary>
        /// Handle retrieval of the accessor value identified by name.
        /// </summary>
        protected abstract bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception);

        /// <summary>
        /// Handle assignment of the accessor value identified by name.
        /// </summary>
        protected abstract bool Set(string name, CefV8Value obj, CefV8Value value, out string exception);
    }
}
