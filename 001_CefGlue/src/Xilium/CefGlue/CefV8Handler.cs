namespace Xilium.CefGlue
{
    /// <summary>
    /// Interface that should be implemented to handle V8 function calls.
    /// </summary>
    public abstract class CefV8Handler
    {
        internal bool execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            return Execute(name, obj, arguments, out returnValue, out exception);
        }

        /// <summary>
        /// Handle execution of the function identified by name. Return true if execution was
        /// handled.
        /// </summary>
        protected abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);
    }
}
