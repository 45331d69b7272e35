/*
 * Holds a type tag and an object value side by side, both replaced together by every setter, which
 * always reports success. The getters test the runtime type of the value rather than the tag and
 * return false, 0 or null on a mismatch. Copy duplicates nested lists and dictionaries and shares
 * anything else.
 */
namespace Xilium.CefGlue
{
    /// <summary>
    /// Class that wraps other data value types. A plain in-process value.
    /// </summary>
    public sealed class CefValue
    {
        /// <summary>
        /// Kept in step with value only through the constructor and Set.
        /// </summary>
        internal CefValueType type;
        internal object value;

        internal CefValue(CefValueType type, object value)
        {
            this.type = type;
            this.value = value;
        }

        public CefValueType GetValueType() { return type; }

        /// <summary>
        /// False for any value but a boxed true.
        /// </summary>
        public bool GetBool() { return value is bool b && b; }

        public int GetInt() { return value is int i ? i : 0; }

        /// <summary>
        /// Widens a stored int: a value set with SetInt(5) reads as 5.0 here, while GetInt gives 0
        /// for any double.
        /// </summary>
        public double GetDouble() { return value is double d ? d : value is int i ? i : 0; }

        public string GetString() { return value as string; }

        public CefListValue GetList() { return value as CefListValue; }

        public CefDictionaryValue GetDictionary() { return value as CefDictionaryValue; }

        /// <summary>
        /// A fresh value starts as Null with no content.
        /// </summary>
        public static CefValue Create() { return new CefValue(CefValueType.Null, null); }

        public bool SetNull() { return Set(CefValueType.Null, null); }

        public bool SetBool(bool value) { return Set(CefValueType.Bool, value); }

        public bool SetInt(int value) { return Set(CefValueType.Int, value); }

        public bool SetDouble(double value) { return Set(CefValueType.Double, value); }

        public bool SetString(string value) { return Set(CefValueType.String, value); }

        public bool SetList(CefListValue value) { return Set(CefValueType.List, value); }

        public bool SetDictionary(CefDictionaryValue value) { return Set(CefValueType.Dictionary, value); }

        private bool Set(CefValueType type, object value)
        {
            this.type = type;
            this.value = value;
            // Never fails, so callers may ignore the result.
            return true;
        }

        /// <summary>
        /// Lists and dictionaries are copied with their contents.
        /// </summary>
        internal CefValue Copy()
        {
            // Switches on the stored object, not on type; strings and boxed numbers are immutable,
            // so sharing them is enough.
            switch (value)
            {
                case CefListValue list: return new CefValue(type, list.Copy());
                case CefDictionaryValue dictionary: return new CefValue(type, dictionary.Copy());
                default: return new CefValue(type, value);
            }
        }
    }
}
