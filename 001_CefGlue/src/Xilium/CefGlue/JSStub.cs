using System.Collections.Generic;

using Foundation;
using WebKit;

namespace Xilium.CefGlue
{
    /// <summary>
    /// The object that CefFrame puts on the window object. Each registered function value is a
    /// page function that calls back into this stub, which runs the value's handler.
    /// </summary>
    internal class JSStub : NSObject
    {
        private CefFrame frame;
        private string name;
        private WebScriptObject windowObject;
        private Dictionary<string, CefV8Value> wrappers = new Dictionary<string, CefV8Value>();

        internal JSStub(CefFrame frame, string name)
        {
            this.frame = frame;
            this.name = name;
        }

        /// <summary>
        /// Defines the page functions of the wrappers added so far; later ones are defined as they
        /// come.
        /// </summary>
        internal void Initialize(WebScriptObject windowObject)
        {
            this.windowObject = windowObject;
            foreach (var wrapper in wrappers.Keys)
                Define(wrapper);
        }

        internal void AddWrapper(CefV8Value value)
        {
            wrappers[value.functionName] = value;
            if (windowObject != null)
                Define(value.functionName);
        }

        internal void RemoveWrapper(CefV8Value value)
        {
            if (wrappers.Remove(value.functionName) && windowObject != null)
                windowObject.EvaluateWebScript("delete window['" + value.functionName + "'];");
        }

        private void Define(string function)
        {
            windowObject.EvaluateWebScript("window['" + function + "'] = function() { return window." + name + ".call_arguments_('" + function + "', arguments); };");
        }

        [Export("call:arguments:")]
        public NSObject Call(NSString function, WebScriptObject arguments)
        {
            CefV8Value wrapper;
            if (!wrappers.TryGetValue(function.ToString(), out wrapper))
                return WebUndefined.Undefined;

            var args = new List<CefV8Value>();
            var length = arguments.ValueForKey(new NSString("length")) as NSNumber;
            for (int i = 0; i < (length?.Int32Value ?? 0); i++)
                args.Add(CefV8Value.FromNSObject(windowObject, arguments.WebScriptValueAtIndex(i)));

            CefV8Value returnValue;
            string exception;
            if (!wrapper.handler.execute(wrapper.functionName, frame.GlobalValue, args.ToArray(), out returnValue, out exception) || returnValue == null)
                return WebUndefined.Undefined;
            return returnValue.ToNSObject();
        }
    }
}
