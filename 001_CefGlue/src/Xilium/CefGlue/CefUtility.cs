/*
 * Static helpers that connect WebKit's legacy WebView objects to CefGlue types. They map WebKit
 * navigation types to CEF navigation and transition types, and turn CEF values, V8 values, process
 * messages and script arrays into short strings for logging. WriteLine sends those lines to the
 * console and to a per-process temp log file. ValueForKey and ValueTypeForKey read script object
 * properties through injected JavaScript. CefV8WebScriptObjectAccessor uses ValueForKey to serve
 * V8 property reads and writes from a WebScriptObject. The shared static state is the request
 * counter, the log path and the regex that doubles as the log lock.
 */
using Xilium.CefGlue;
using System;
using System.Reflection;
using System.Collections.Generic;
using AppKit;
using System.Linq;
using Foundation;
using WebKit;
using System.Runtime.CompilerServices;
using ObjCRuntime;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Xilium.CefGlue
{
    static class CefUtility
    {
        /// <summary>
        /// Matches any run of whitespace for LeftCondensed, and is also the lock object that
        /// serializes log file writes in WriteLine.
        /// </summary>
        public static readonly Regex trimmer = new Regex(@"\s+", RegexOptions.Compiled);
        /// <summary>
        /// Dictionary key under which WebKit's action information carries the navigation type as an
        /// NSNumber.
        /// </summary>
        public static readonly NSString WebActionNavigationTypeKey = new NSString("WebActionNavigationTypeKey");

        /// <summary>
        /// Both output switches default to false, so WriteLine discards every line until one of
        /// them is turned on.
        /// </summary>
        public static bool ShouldWriteToConsole { get; set; } = false;

        public static bool ShouldWriteToLogFile { get; set; } = false;

        /// <summary>
        /// Process-wide counter starting at 0, so the first identifier handed out is 1.
        /// </summary>
        public static long requestCounter = 0;

        /// <summary>
        /// The request argument is never read, so each call returns a new number even for the same
        /// request.
        /// </summary>
        public static NSObject ToIdentifier(this NSUrlRequest request)
        {
            return new NSNumber(++requestCounter);
        }

        public static WebNavigationType GetNavigationType(this WebNavigationPolicyEventArgs e)
        {
            var value = e.ActionInformation.TryGetValue(WebActionNavigationTypeKey, out NSObject n);
            NSNumber navigationType8;

            // Only an NSNumber is accepted; a missing key or a value of another type yields Other.
            if (n is NSNumber number)
            {
                navigationType8 = number;
            }
            else
            {
                return WebNavigationType.Other;
            }

            // The integer is cast straight to the enum, so an unknown value passes through and the
            // mapping methods below send it to their default case.
            return (WebNavigationType)navigationType8.Int32Value;
        }

        public static CefNavigationType GetCefNavigationType(this WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefNavigationType();
        }

        public static CefTransitionType GetCefTransitionType(this WebNavigationPolicyEventArgs e)
        {
            return GetNavigationType(e).ToCefTransitionType();
        }

        /// <summary>
        /// Maps each known WebKit type to the CEF type of the same name; any other value becomes
        /// Other.
        /// </summary>
        public static CefNavigationType ToCefNavigationType(this WebNavigationType type)
        {
            switch (type)
            {
                case WebNavigationType.LinkClicked:
                    return CefNavigationType.LinkClicked;
                case WebNavigationType.FormSubmitted:
                    return CefNavigationType.FormSubmitted;
                case WebNavigationType.BackForward:
                    return CefNavigationType.BackForward;
                case WebNavigationType.Reload:
                    return CefNavigationType.Reload;
                case WebNavigationType.FormResubmitted:
                    return CefNavigationType.FormResubmitted;
                case WebNavigationType.Other:
                    return CefNavigationType.Other;
                default:
                    return CefNavigationType.Other;
            }
        }

        public static CefTransitionType ToCefTransitionType(this WebNavigationType type)
        {
            // The result always starts from Link and ORs in the case's flags, for example Reload
            // gives Link | Reload and FormResubmitted gives Link | FormSubmit | Reload. An
            // unlisted type returns Link unchanged.
            CefTransitionType transition = CefTransitionType.Link;

            switch (type)
            {
                case WebNavigationType.LinkClicked:
                    transition |= CefTransitionType.Link;
                    break;
                case WebNavigationType.FormSubmitted:
                    transition |= CefTransitionType.FormSubmit;
                    break;
                case WebNavigationType.BackForward:
                    transition |= CefTransitionType.ForwardBackFlag;
                    break;
                case WebNavigationType.Reload:
                    transition |= CefTransitionType.Reload;
                    break;
                case WebNavigationType.FormResubmitted:
                    transition |= CefTransitionType.FormSubmit | CefTransitionType.Reload;
                    break;
                case WebNavigationType.Other:
                    transition |= CefTransitionType.Explicit;
                    break;
            }

            return transition;
        }

        /// <summary>
        /// Key used by PrintValues to read a script array's length property.
        /// </summary>
        private static readonly NSString lengthKey = new NSString("length");

        /// <summary>
        /// Collapses each whitespace run to one space, turns null into "", then cuts to l
        /// characters and adds "..." only when text was cut. For example "a  b\nc" with l = 3
        /// becomes "a b c", then "a b...", so the result can be up to l + 3 characters long.
        /// </summary>
        public static string LeftCondensed(string s, int l = 255)
        {
            s = (s != null) ? trimmer.Replace(s.ToString(), " ") : "";
            return s.Substring(0, Math.Min(s.Length, l)) + ((s.Length > l) ? "..." : "");
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method, including evaluation of their
        /// arguments, are removed from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void NotImplemented(MethodBase method)
        {
        }

        /// <summary>
        /// Produces "{ Name=x, Args=[a, b] }", with each argument formatted by the CefValue
        /// overload and cut to 64 characters.
        /// </summary>
        public static string ToString(CefProcessMessage m)
        {
            var str = new System.Text.StringBuilder();
            str.AppendFormat("{{ Name={0}, Args=[", m.Name);
            for (int i = 0; i < m.Arguments.Count; i++)
            {
                str.Append(CefUtility.LeftCondensed(CefUtility.ToString(m.Arguments.GetValue(i)), 64));
                if (i != m.Arguments.Count - 1) str.Append(", ");
            }
            str.Append("] }");
            return str.ToString();
        }

        /// <summary>
        /// Only Bool, Int, Double and String values show their content; every other type prints its
        /// type name. Numbers use the current culture's formatting.
        /// </summary>
        public static string ToString(CefValue v)
        {
            switch (v.GetValueType())
            {
                case CefValueType.Bool:
                    return v.GetBool().ToString();
                case CefValueType.Int:
                    return v.GetInt().ToString();
                case CefValueType.Double:
                    return v.GetDouble().ToString();
                case CefValueType.String:
                    return v.GetString();
                default:
                    return v.GetValueType().ToString();
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. Strings are quoted, arrays recurse
        /// through PrintArray, and dates use a fixed "yyyy-MM-dd HH:mm:ss" format.
        /// </summary>
        public static string ToString(CefV8Value v)
        {
            if (v.IsBool) return v.GetBoolValue().ToString();
            else if (v.IsArray) return CefUtility.PrintArray(v, 64);
            else if (v.IsDate) return v.GetDateValue().ToString("yyyy-MM-dd HH:mm:ss");
            else if (v.IsDouble) return v.GetDoubleValue().ToString();
            else if (v.IsFunction) return v.GetFunctionName() + "()";
            else if (v.IsInt) return v.GetIntValue().ToString();
            else if (v.IsNull) return "null";
            else if (v.IsUndefined) return "undefined";
            else if (v.IsUInt) return v.GetUIntValue().ToString();
            else if (v.IsUserCreated) return "<user created>";
            else if (v.IsString) return "\"" + v.GetStringValue() + "\"";
            else return "unknown";
        }

        /// <summary>
        /// Reads the object's script length property. If a is null or the length is not an
        /// NSNumber, the result is "[]". Otherwise the elements are joined with ", ", each cut to
        /// maxChars.
        /// </summary>
        public static string PrintValues(WebScriptObject a, int maxChars = 64)
        {
            var str = new System.Text.StringBuilder("[");
            var length = a?.ValueForKey(lengthKey);
            if (length is NSNumber n)
            {
                var l = n.Int32Value;
                for (int i = 0; i < l; i++)
                {
                    var v = a.WebScriptValueAtIndex(i);
                    str.Append(CefUtility.LeftCondensed(v?.ToString() ?? string.Empty, maxChars));
                    if (i != l - 1) str.Append(", ");
                }
            }
            str.Append("]");
            return str.ToString();
        }

        /// <summary>
        /// Iterates the array's keys rather than numeric indices and joins with "," without a
        /// space. Nested arrays recurse through ToString(CefV8Value).
        /// </summary>
        public static string PrintArray(CefV8Value a, int maxChars = 64)
        {
            var sep = "";
            var str = new System.Text.StringBuilder("[");
            var keys = a.GetKeys();
            foreach (var k in keys)
            {
                str.Append(sep);
                sep = ",";
                var v = a.GetValue(k);
                str.Append(CefUtility.LeftCondensed(CefUtility.ToString(v), maxChars));
            }
            str.Append("]");
            return str.ToString();
        }

        public static string ToString(CefV8Value[] a)
        {
            var str = new System.Text.StringBuilder("[");
            for (int i = 0; i < a.Length; i++)
            {
                CefV8Value val = a[i];
                str.Append(CefUtility.LeftCondensed(CefUtility.ToString(val), 64));
                if (i != a.Length - 1) str.Append(", ");
            }
            str.Append("]");
            return str.ToString();
        }

        /// <summary>
        /// ToString is called on every element, so each element must be non-null.
        /// </summary>
        public static string ToString(object[] a)
        {
            var str = new System.Text.StringBuilder("[");
            for (int i = 0; i < a.Length; i++)
            {
                object val = a[i];
                str.Append(CefUtility.LeftCondensed(val.ToString(), 64));
                if (i != a.Length - 1) str.Append(", ");
            }
            str.Append("]");
            return str.ToString();
        }

        /// <summary>
        /// Null until the first log-file write, then fixed for the rest of the process; it is read
        /// and set only under the trimmer lock.
        /// </summary>
        static string logPath;

        /// <summary>
        /// Console and file output are independent switches. The log file is opened, appended to
        /// and closed for each line.
        /// </summary>
        public static void WriteLine(string line)
        {
            if (ShouldWriteToConsole)
                Console.WriteLine(line);
            if (ShouldWriteToLogFile)
            {
                lock (trimmer)
                {
                    if (logPath == null)
                    {
                        // GetTempFileName creates a unique empty file, and its name only seeds the
                        // log path; the log itself goes to a separate file next to it.
                        var f = Path.GetTempFileName();
                        var fn = Path.GetFileName(f);
                        // i is the length of the directory part, including the trailing separator.
                        var i = f.Length - fn.Length;
                        // Inserts a prefix before the temp file's name and appends ".txt". For
                        // example, dir/tmp1A.tmp becomes dir/zaltavik-tmp1A.tmp.txt. The path is
                        // chosen once per process.
                        logPath = f.Substring(0, i) + "zaltavik-" + f.Substring(i) + ".txt";
                        Console.WriteLine("CefUtility - creating log file: \"" + logPath + "\"");
                    }
                    using (StreamWriter w = File.AppendText(logPath))
                    {
                        w.WriteLine(line);
                    }
                }
            }
        }

        public static void WriteLineIf(bool condition, string line)
        {
            if (condition) WriteLine(line);
        }

        /// <summary>
        /// Evaluates a script that installs a getVal__ helper on document and returns document. It
        /// then calls the helper with the object and key, so the read uses JavaScript bracket
        /// lookup. The script is evaluated again on each call. If evaluation gives no
        /// WebScriptObject, it falls back to key-value coding.
        /// </summary>
        public static NSObject ValueForKey(WebScriptObject wso, string key)
        {
            var so = wso.EvaluateWebScript("document.getVal__ = function(instance,key) {{ return instance[key]; }}; document;") as WebScriptObject;
            if (so != null)
                return so.CallWebScriptMethod("getVal__", new NSObject[] { wso, (NSString)key });
            else
                return wso.ValueForKey(new NSString(key));
        }

        /// <summary>
        /// Uses the same injected-helper pattern with typeof, and returns "undefined" when the
        /// script evaluation gives no WebScriptObject.
        /// </summary>
        public static string ValueTypeForKey(WebScriptObject wso, string key)
        {
            var so = wso.EvaluateWebScript("document.typeOf__ = function(instance,key) {{ return typeof instance[key]; }}; document;") as WebScriptObject;
            if (so != null)
                return so.CallWebScriptMethod("typeOf__", new NSObject[] { wso, (NSString)key }).ToString();
            else
                return "undefined";
        }

        /// <summary>
        /// Keeps the model's item order, converting each item through ToNSMenuItem.
        /// </summary>
        public static NSMenuItem[] ToNSMenuItems(this CefMenuModel self)
        {
            var menu = new List<NSMenuItem>(self.items.Count);
            foreach (var item in self.items)
                menu.Add(item.ToNSMenuItem());
            return menu.ToArray();
        }

        /// <summary>
        /// Only the label, as the title, and the represented object are carried over.
        /// </summary>
        public static NSMenuItem ToNSMenuItem(this MenuItem self)
        {
            var item = new NSMenuItem(self.label);
            item.RepresentedObject = self.representedObject;
            return item;
        }

        internal static NSUrlRequest GetRequestSafe(this WebDataSource webDataSource)
        {
            // an NSException when failed to get the handle for the selector currently causes the 
            // app to crash (casting null to NSUrlRequest), thus the re-implementation

            IntPtr selector = ObjCRuntime.Selector.GetHandle("request");
            // Sends the "request" selector directly and resolves the returned pointer itself. The
            // "as" cast then yields null instead of throwing when the result is not an
            // NSUrlRequest.
            IntPtr ptr = Messaging.IntPtr_objc_msgSend(webDataSource.Handle, selector);
            var o = ObjCRuntime.Runtime.GetNSObject(ptr);
            return o as NSUrlRequest;
        }
    }

    /// <summary>
    /// V8 accessor that serves property reads and writes on a V8 object from the wrapped
    /// WebScriptObject.
    /// </summary>
    class CefV8WebScriptObjectAccessor : CefV8Accessor
    {
        internal WebScriptObject webScriptObject;

        internal CefV8WebScriptObjectAccessor(WebScriptObject webScriptObject)
        {
            this.webScriptObject = webScriptObject;
        }

        /// <summary>
        /// Reads the property through the JavaScript path of CefUtility.ValueForKey and wraps the
        /// result as a V8 value. It stores the property name in functionName so a function prints
        /// as name(). Any exception becomes the exception text, with an undefined return value and
        /// false.
        /// </summary>
        protected override bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            try
            {
                NSObject val = CefUtility.ValueForKey(webScriptObject, name);
                returnValue = CefV8Value.FromNSObject(webScriptObject, val);
                returnValue.functionName = name;
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e.ToString();
            }
            returnValue = CefV8Value.CreateUndefined();
            return false;
        }

        /// <summary>
        /// Converts the V8 value to an NSObject and writes it by key-value coding, not by the
        /// injected-script path that Get uses. On an exception it returns false with the exception
        /// text.
        /// </summary>
        protected override bool Set(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            try
            {
                webScriptObject.SetValueForKey(value.ToNSObject(), new NSString(name));
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e.ToString();
            }
            return false;
        }

        public override string ToString()
        {
            // Shows only the wrapped object's runtime type name, not its contents.
            return string.Format("[CefV8WebScriptObjectAccessor objType={0}]", webScriptObject.GetType().Name);
        }
    }
}
