using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing a list value. Setting an index past the end grows the list.
    /// </summary>
    public sealed class CefListValue
    {
        private List<CefValue> values = new List<CefValue>();

        public static CefListValue Create()
        {
            return new CefListValue();
        }

        public int Count { get { return values.Count; } }

        public CefValue GetValue(int index)
        {
            return index < values.Count ? values[index] : new CefValue(CefValueType.Invalid, null);
        }

        public CefValueType GetValueType(int index) { return GetValue(index).GetValueType(); }

        public string GetString(int index) { return GetValue(index).GetString(); }

        public bool SetString(int index, string value) { return Set(index, CefValueType.String, value); }

        private bool Set(int index, CefValueType type, object value)
        {
            while (values.Count <= index) values.Add(new CefValue(CefValueType.Null, null));
            values[index] = new CefValue(type, value);
            return true;
        }

        public CefListValue Copy()
        {
            return new CefListValue { values = values.Select(v => v.Copy()).ToList() };
        }
    }
}
