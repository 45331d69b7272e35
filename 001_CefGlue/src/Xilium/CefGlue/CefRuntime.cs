using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        internal static CefSettings settings = new CefSettings();

        /// <summary>
        /// Scheme handler factories by lower-case scheme name.
        /// </summary>
        internal static Dictionary<string, CefSchemeHandlerFactory> factories = new Dictionary<string, CefSchemeHandlerFactory>();

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, System.IntPtr windowsSandboxInfo)
        {
            CefRuntime.settings = settings;
            CefApp.Instance = application;
        }

        /// <summary>
        /// Register a scheme handler factory for the specified scheme. CefUrlProtocol is
        /// registered with the URL loading system with the first factory.
        /// </summary>
        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            if (factories.Count == 0)
                Foundation.NSUrlProtocol.RegisterClass(typeof(CefUrlProtocol));
            factories[schemeName.ToLowerInvariant()] = factory;
            return true;
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public sealed class CefSettings
    {
        /// <summary>
        /// What "about:blank" loads.
        /// </summary>
        public string BlankUrl { get; set; } = "about:blank";
    }
}
