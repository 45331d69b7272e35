namespace Xilium.CefGlue
{
    /// <summary>
    /// Structure representing PDF print settings. Margins are in points.
    /// </summary>
    public sealed class CefPdfPrintSettings
    {
        public bool Landscape { get; set; }

        public double MarginTop { get; set; }

        public double MarginRight { get; set; }

        public double MarginBottom { get; set; }

        public double MarginLeft { get; set; }
    }
}
