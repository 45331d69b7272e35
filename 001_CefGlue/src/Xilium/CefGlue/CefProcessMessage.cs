namespace Xilium.CefGlue
{
    /// <summary>
    /// Class representing a message, delivered in this process.
    /// </summary>
    public sealed class CefProcessMessage
    {
        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public static CefProcessMessage Create(string name)
        {
            return new CefProcessMessage(name, CefListValue.Create());
        }

        public string Name { get; private set; }

        public CefListValue Arguments { get; private set; }

        /// <summary>
        /// A deep copy, since the copy is delivered later.
        /// </summary>
        public CefProcessMessage Copy()
        {
            return new CefProcessMessage(Name, Arguments.Copy());
        }
    }
}
