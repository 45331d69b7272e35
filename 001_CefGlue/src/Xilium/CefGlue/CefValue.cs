namespace Xilium.CefGlue
{
    /// <summary>
    /// Class that wraps other data value types. A plain in-process value.
    /// </summary>
    public sealed class CefValue
    {
        internal CefValueType type;
        internal object value;

        internal CefValue(CefValueType type, object value)
        {
            this.type = type;
            this.value = value;
        }

        public CefValueType GetValueType() { return type; }

        public bool GetBool() { return value is bool b && b; }

        public int GetInt() { return value is int i ? i : 0; }

        public double GetDouble() { return value is double d ? d : value is int i ? i : 0; }

        public string GetString() { return value as string; }

        /// <summary>
        /// Lists and dictionaries are copied with their contents.
        /// </summary>
        internal CefValue Copy()
        {
            switch (value)
            {
                case CefListValue list: return new CefValue(type, list.Copy());
                case CefDictionaryValue dictionary: return new CefValue(type, dictionary.Copy());
                default: return new CefValue(type, value);
            }
        }
    }
}
