/*
 * Keeps named CefValue entries in an in-memory Dictionary; reading an absent key gives a fresh
 * Invalid value rather than throwing, and Copy builds a new map from each value's own Copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing a dictionary value.
    /// </summary>
    public sealed class CefDictionaryValue : IDisposable
    {
        private Dictionary<string, CefValue> values = new Dictionary<string, CefValue>();

        public static CefDictionaryValue Create()
        {
            return new CefDictionaryValue();
        }

        public CefValue GetValue(string key)
        {
            CefValue value;
            return values.TryGetValue(key, out value) ? value : new CefValue(CefValueType.Invalid, null);
        }

        public double GetDouble(string key) { return GetValue(key).GetDouble(); }

        public bool SetValue(string key, CefValue value)
        {
            // The indexer replaces any value already under the key, so a repeated key keeps the
            // last value set; a null key makes Dictionary throw ArgumentNullException.
            values[key] = value;
            return true;
        }

        public CefDictionaryValue Copy()
        {
            return new CefDictionaryValue { values = values.ToDictionary(p => p.Key, p => p.Value.Copy()) };
        }

        /// <summary>
        /// A plain in-process value holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
