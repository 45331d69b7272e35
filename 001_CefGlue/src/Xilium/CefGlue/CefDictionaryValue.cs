using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing a dictionary value.
    /// </summary>
    public sealed class CefDictionaryValue
    {
        private Dictionary<string, CefValue> values = new Dictionary<string, CefValue>();

        public static CefDictionaryValue Create()
        {
            return new CefDictionaryValue();
        }

        public CefDictionaryValue Copy()
        {
            return new CefDictionaryValue { values = values.ToDictionary(p => p.Key, p => p.Value.Copy()) };
        }
    }
}
