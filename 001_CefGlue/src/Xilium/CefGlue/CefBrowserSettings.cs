namespace Xilium.CefGlue
{
    /// <summary>
    /// Browser initialization settings. A zero size or an empty string keeps WebKit's default.
    /// </summary>
    public sealed class CefBrowserSettings
    {
        public string StandardFontFamily { get; set; }

        public string FixedFontFamily { get; set; }

        public int DefaultFontSize { get; set; }

        public int DefaultFixedFontSize { get; set; }

        public string DefaultEncoding { get; set; }
    }
}
