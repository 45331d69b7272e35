/*
 * Extension helpers that read typed settings from option dictionaries, falling back to a default,
 * and store booleans in native dictionaries. GetOptions reads a print callback's Options property
 * by reflection and returns an empty dictionary when that value is not a Dictionary<string,
 * object>, so the typed getters can be chained on its result.
 */
using System.Collections.Generic;

using Foundation;

namespace Xilium.CefGlue
{
    static class Extension
    {
        public static Dictionary<string, object> GetOptions(this CefPrintCallback callback)
        {
            var noptions = callback.GetType().GetProperty("Options").GetValue(callback, null);
            var options = noptions as Dictionary<string, object>;
            return options ?? new Dictionary<string, object>();
        }

        public static bool GetBool(this Dictionary<string, object> d, string key, bool defaultValue)
        {
            object value;
            // A key holding a value of another type, such as the string "true", yields
            // defaultValue just as a missing key does.
            if (d.TryGetValue(key, out value) && value is bool)
                return (bool)value;
            return defaultValue;
        }

        public static string GetString(this Dictionary<string, object> d, string key, string defaultValue)
        {
            object value;
            if (d.TryGetValue(key, out value))
            {
                var s = value as string;
                if (s != null)
                    return s;
            }
            return defaultValue;
        }

        public static bool GetBool(this NSDictionary d, string key, bool defaultValue)
        {
            NSObject value;
            if (d.TryGetValue((NSString)key, out value))
            {
                // Only NSNumber values are read as booleans, and any other stored object falls
                // back to defaultValue.
                var s = value as NSNumber;
                if (s != null)
                    return s.BoolValue;
            }
            return defaultValue;
        }

        public static void SetBool(this NSDictionary d, string key, bool value)
        {
            d.SetValueForKey(NSNumber.FromBoolean(value), (NSString)key);
        }
    }
}
