/*
 * Holds CefValue items in a List that grows on demand: SetValue pads gaps with Null values, reads
 * past the end give a fresh Invalid value, and every typed getter goes through GetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing a list value. Setting an index past the end grows the list.
    /// </summary>
    public sealed class CefListValue : IDisposable
    {
        private List<CefValue> values = new List<CefValue>();

        public static CefListValue Create()
        {
            return new CefListValue();
        }

        public int Count { get { return values.Count; } }

        public CefValue GetValue(int index)
        {
            // Any index at or beyond Count returns a fresh Invalid value, but a negative index
            // passes the test and List throws ArgumentOutOfRangeException.
            return index < values.Count ? values[index] : new CefValue(CefValueType.Invalid, null);
        }

        public CefValueType GetValueType(int index) { return GetValue(index).GetValueType(); }

        public bool GetBool(int index) { return GetValue(index).GetBool(); }

        public int GetInt(int index) { return GetValue(index).GetInt(); }

        public double GetDouble(int index) { return GetValue(index).GetDouble(); }

        public string GetString(int index) { return GetValue(index).GetString(); }

        public CefListValue GetList(int index) { return GetValue(index).GetList(); }

        public CefDictionaryValue GetDictionary(int index) { return GetValue(index).GetDictionary(); }

        public bool SetString(int index, string value) { return Set(index, CefValueType.String, value); }

        private bool Set(int index, CefValueType type, object value)
        {
            return SetValue(index, new CefValue(type, value));
        }

        /// <summary>
        /// On an empty list, SetValue(3, v) adds Null at 0 to 3, then overwrites 3 with v, so Count
        /// is 4; a negative index skips the loop and throws.
        /// </summary>
        public bool SetValue(int index, CefValue value)
        {
            while (values.Count <= index) values.Add(new CefValue(CefValueType.Null, null));
            values[index] = value;
            return true;
        }

        public CefListValue Copy()
        {
            // Each value is copied via its own Copy into a new List, so later SetValue calls on
            // either list leave the other untouched.
            return new CefListValue { values = values.Select(v => v.Copy()).ToList() };
        }

        /// <summary>
        /// A plain in-process value holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
