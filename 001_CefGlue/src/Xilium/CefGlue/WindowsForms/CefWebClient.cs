/*
 * Bridges the browser's callbacks to the CefWebBrowser that created the client. The life span
 * handler reports creation, so the control can attach the web view. The load handler reports each
 * load start, and process messages are passed to the control's virtual method. Both handlers are
 * built once in the constructor, and the same instances are returned on every request.
 */
namespace Xilium.CefGlue.WindowsForms
{
    /// <summary>
    /// The client a CefWebBrowser hands to its browser: it tells the control of the browser's
    /// creation, of load starts and of messages from the renderer.
    /// </summary>
    public class CefWebClient : CefClient
    {
        /// <summary>
        /// Every callback this client and its handlers receive ends at this control.
        /// </summary>
        private readonly CefWebBrowser core;
        private readonly LifeSpanHandler lifeSpanHandler;
        private readonly LoadHandler loadHandler;

        public CefWebClient(CefWebBrowser core)
        {
            this.core = core;
            lifeSpanHandler = new LifeSpanHandler(core);
            loadHandler = new LoadHandler(core);
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return lifeSpanHandler;
        }

        protected override CefLoadHandler GetLoadHandler()
        {
            return loadHandler;
        }

        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // The control decides; its default of false leaves the message unhandled.
            return core.OnProcessMessageReceived(browser, sourceProcess, message);
        }

        private class LifeSpanHandler : CefLifeSpanHandler
        {
            private readonly CefWebBrowser core;

            public LifeSpanHandler(CefWebBrowser core)
            {
                this.core = core;
            }

            /// <summary>
            /// The control's Browser stays null until this runs, so its Load only stores the start
            /// URL before then.
            /// </summary>
            protected override void OnAfterCreated(CefBrowser browser)
            {
                core.OnBrowserAfterCreated(browser);
            }
        }

        private class LoadHandler : CefLoadHandler
        {
            private readonly CefWebBrowser core;

            public LoadHandler(CefWebBrowser core)
            {
                this.core = core;
            }

            protected override void OnLoadStart(CefBrowser browser, CefFrame frame, CefTransitionType transitionType)
            {
                // Only the frame is passed on; the browser and transition type are dropped.
                core.OnLoadStart(frame);
            }
        }
    }
}
