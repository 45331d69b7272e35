/*
 * Wraps values read from or handed to WebKit's script bridge, each tagged with a Kind that is
 * fixed when the wrapper is built. FromNSObject sorts WebKit objects by their runtime type, and
 * for script objects it asks the page itself. Script objects get an accessor, which GetValue and
 * SetValue go through. The global value from Create also keeps its frame, so that SetValue turns
 * function values into page functions. The typed getters read the wrapped NSObject and fall back
 * to false, 0 or null when it is not of the expected type.
 */
using System;
using System.Collections.Generic;

using Foundation;
using WebKit;

namespace Xilium.CefGlue
{
    /// <summary>
    /// A V8 value over WebKit's script objects.
    /// </summary>
    public sealed class CefV8Value
    {
        /// <summary>
        /// Chosen once at construction; every Is property below reads only this tag.
        /// </summary>
        private enum Kind { Undefined, Null, Bool, Int, Double, Date, String, Array, Function, Object }

        private Kind kind;
        /// <summary>
        /// The object ToNSObject hands back to WebKit; null for Null values and for values made by
        /// CreateFunction.
        /// </summary>
        private NSObject value;
        /// <summary>
        /// Set only for wrapped script objects; without it GetValue yields undefined and SetValue
        /// of a non-function fails.
        /// </summary>
        private CefV8Accessor accessor;
        /// <summary>
        /// Set only on the global value that Create builds, which is what lets SetValue register
        /// function values.
        /// </summary>
        private CefFrame frame;
        /// <summary>
        /// Set by CreateFunction and read by JSStub.Call when the page calls the function.
        /// </summary>
        internal CefV8Handler handler;
        /// <summary>
        /// Overwritten by SetValue with the key the function is stored under.
        /// </summary>
        internal string functionName;

        private CefV8Value(Kind kind, NSObject value)
        {
            this.kind = kind;
            this.value = value;
        }

        /// <summary>
        /// The global (window) object of the frame.
        /// </summary>
        internal static CefV8Value Create(CefFrame frame)
        {
            // The window object is both owner and value, so the kind helper runs in the frame's
            // own page.
            var global = FromNSObject(frame.frame.WindowObject, frame.frame.WindowObject);
            global.frame = frame;
            return global;
        }

        public static CefV8Value CreateUndefined()
        {
            return new CefV8Value(Kind.Undefined, WebUndefined.Undefined);
        }

        public static CefV8Value CreateString(string value)
        {
            return new CefV8Value(Kind.String, (NSString)value) { IsUserCreated = true };
        }

        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            // No NSObject behind it; the page reaches it only after SetValue on a frame's global.
            return new CefV8Value(Kind.Function, null) { functionName = name, handler = handler, IsUserCreated = true };
        }

        /// <summary>
        /// Wraps a value that WebKit gave; owner is the script object it was read from, in whose
        /// page script objects are looked at.
        /// </summary>
        internal static CefV8Value FromNSObject(WebScriptObject owner, NSObject value)
        {
            // Order matters: booleans arrive as NSNumber, so they must be tested before the
            // integer case or true would become Int 1.
            switch (value)
            {
                case null: return new CefV8Value(Kind.Null, null);
                case WebUndefined _: return CreateUndefined();
                case NSString _: return new CefV8Value(Kind.String, value);
                case NSNumber n when n.IsBoolean: return new CefV8Value(Kind.Bool, value);
                // Integral and within int range: 3.0 becomes Int, 2.5 Double, 3e10 Double;
                // int.MinValue also becomes Double, since Math.Abs gives 2147483648, above
                // int.MaxValue.
                case NSNumber n when n.DoubleValue == Math.Floor(n.DoubleValue) && Math.Abs(n.DoubleValue) <= int.MaxValue: return new CefV8Value(Kind.Int, value);
                case NSNumber _: return new CefV8Value(Kind.Double, value);
                case WebScriptObject wso:
                    // Installs kindOf__ on the page's document on each call, and the script's last
                    // expression returns document for the call below. Arrays are tested first
                    // because typeof gives 'object' for them.
                    var helper = owner.EvaluateWebScript("document.kindOf__ = function(o) { return Array.isArray(o) ? 'array' : o instanceof Date ? 'date' : typeof o; }; document;") as WebScriptObject;
                    var kindName = helper?.CallWebScriptMethod("kindOf__", new NSObject[] { wso })?.ToString();
                    // Any other typeof result, or a failed call leaving kindName null, falls to
                    // Object.
                    var kind = kindName == "array" ? Kind.Array : kindName == "date" ? Kind.Date : kindName == "function" ? Kind.Function : Kind.Object;
                    return new CefV8Value(kind, value) { accessor = new CefV8WebScriptObjectAccessor(wso) };
                // Other WebKit objects get no accessor, so their properties cannot be read or set.
                default: return new CefV8Value(Kind.Object, value);
            }
        }

        internal NSObject ToNSObject()
        {
            return value;
        }

        public bool IsUndefined { get { return kind == Kind.Undefined; } }
        public bool IsNull { get { return kind == Kind.Null; } }
        public bool IsBool { get { return kind == Kind.Bool; } }
        public bool IsInt { get { return kind == Kind.Int; } }
        /// <summary>
        /// Only Int-kind values that are zero or above; a whole double outside int range is never
        /// UInt.
        /// </summary>
        public bool IsUInt { get { return kind == Kind.Int && GetIntValue() >= 0; } }
        /// <summary>
        /// True for Int values too, so it holds for every number except booleans.
        /// </summary>
        public bool IsDouble { get { return kind == Kind.Int || kind == Kind.Double; } }
        public bool IsDate { get { return kind == Kind.Date; } }
        public bool IsString { get { return kind == Kind.String; } }
        public bool IsArray { get { return kind == Kind.Array; } }
        public bool IsFunction { get { return kind == Kind.Function; } }
        public bool IsUserCreated { get; private set; }

        public bool GetBoolValue() { return (value as NSNumber)?.BoolValue ?? false; }
        public int GetIntValue() { return (value as NSNumber)?.Int32Value ?? 0; }
        /// <summary>
        /// Unchecked cast: an Int of -1 gives 4294967295, so test IsUInt first.
        /// </summary>
        public uint GetUIntValue() { return (uint)GetIntValue(); }
        public double GetDoubleValue() { return (value as NSNumber)?.DoubleValue ?? 0; }
        /// <summary>
        /// Gives the description of any wrapped object, including numbers; null for Null.
        /// </summary>
        public string GetStringValue() { return value?.ToString(); }
        public string GetFunctionName() { return functionName; }

        public DateTime GetDateValue()
        {
            // getTime returns milliseconds since the Unix epoch; a non-date yields the epoch
            // itself.
            var time = (value as WebScriptObject)?.CallWebScriptMethod("getTime", new NSObject[0]) as NSNumber;
            // Example: a getTime of 86400000 gives 2 January 1970, 00:00 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(time?.DoubleValue ?? 0);
        }

        /// <summary>
        /// The object's own enumerable keys; none for a value that is not a script object.
        /// </summary>
        public string[] GetKeys()
        {
            var keys = new List<string>();
            var wso = value as WebScriptObject;
            // Same pattern as kindOf__; each null-conditional step leaves the length null and the
            // loop empty when there is no script object.
            var helper = wso?.EvaluateWebScript("document.keysOf__ = function(o) { return Object.keys(o); }; document;") as WebScriptObject;
            var array = helper?.CallWebScriptMethod("keysOf__", new NSObject[] { wso }) as WebScriptObject;
            var length = array?.ValueForKey(new NSString("length")) as NSNumber;
            for (int i = 0; i < (length?.Int32Value ?? 0); i++)
                keys.Add(array.WebScriptValueAtIndex(i).ToString());
            return keys.ToArray();
        }

        public CefV8Value GetValue(string key)
        {
            CefV8Value result = null;
            string exception;
            // Both a missing accessor and a failed get give undefined, never null; the exception
            // text is dropped.
            if (accessor == null || !accessor.get(key, this, out result, out exception))
                return CreateUndefined();
            return result;
        }

        /// <summary>
        /// A function set on a frame's global becomes a page function of that name.
        /// </summary>
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute)
        {
            string exception;
            // Only function values stored on a frame's global take this path; any other value or
            // owner uses the accessor.
            if (value.handler != null && frame != null)
            {
                // The key replaces the name given to CreateFunction, so the page function is
                // called by the key.
                value.functionName = key;
                frame.RegisterFunctionHandler(value);
                return true;
            }
            return accessor != null && accessor.set(key, this, value, out exception);
        }
    }
}
