using System;

using AppKit;
using Foundation;
using WebKit;
using CoreGraphics;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Represent an instance of CEF frame.
    /// </summary>
    public sealed class CefFrame : IDisposable
    {
        /// <summary>
        /// There is one CefFrame per native frame per browser, cached by native handle. Repeated
        /// calls return the same instance, so initialUrl and the script context persist.
        /// </summary>
        public static CefFrame FromNative(WebFrame webFrame, CefBrowser browser)
        {
            // This handle is the same 64-bit value that Identifier returns.
            var handle = ((IntPtr)webFrame.Handle).ToInt64();
            CefFrame frame;
            if (!browser.frames.TryGetValue(handle, out frame))
            {
                frame = new CefFrame(browser, webFrame);
                browser.frames[handle] = frame;
            }
            return frame;
        }

        public static CefFrame FromNativeOrNull(WebFrame frame, CefBrowser browser)
        {
            if (frame == null) return null;
            return FromNative(frame, browser);
        }

        internal string initialUrl = null;

        private CefFrame(CefBrowser browser, WebFrame frame)
        {
            this.browser = browser;
            this.frame = frame;
        }

        internal WebKit.WebFrame frame;

        internal CefBrowser browser;

        /// <summary>
        /// Returns true if this object is valid. Do not call any other methods if this
        /// function returns false.
        /// </summary>
        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Execute undo in this frame.
        /// </summary>
        public void Undo() { frame.WebView.UndoManager?.Undo(); }

        /// <summary>
        /// Execute redo in this frame.
        /// </summary>
        public void Redo() { frame.WebView.UndoManager?.Redo(); }

        /// <summary>
        /// Execute cut in this frame.
        /// </summary>
        public void Cut() { frame.WebView.Cut(frame); }

        /// <summary>
        /// Execute copy in this frame.
        /// </summary>
        public void Copy() { frame.WebView.Copy(frame); }

        /// <summary>
        /// A nested Paste call made while WebView.Paste is still running beeps instead of pasting
        /// again. The finally block clears the flag even when Paste throws.
        /// </summary>
        bool pasting;
        /// <summary>
        /// Execute paste in this frame.
        /// </summary>
        public void Paste()
        {
            if (!pasting)
            {
                pasting = true;
                try { frame.WebView.Paste(frame); } finally { pasting = false; }
            }
            else
            {
                AppKit.AppKitFramework.NSBeep();
            }
        }

        /// <summary>
        /// Execute delete operation.
        /// </summary>
        public void Delete() { frame.WebView.Delete(frame); }

        /// <summary>
        /// Select all.
        /// </summary>
        public void SelectAll()
        {
            var doc = frame?.DomDocument;
            if (doc != null)
            {
                // The range covers the whole document's contents and is selected with downstream
                // affinity.
                var range = doc.CreateRange();
                if (range != null)
                {
                    range.SelectNodeContents(doc);
                    frame.WebView?.SetSelectedDomRange(range, NSSelectionAffinity.Downstream);
                }
            }
        }

        /// <summary>
        /// Open in editor
        /// </summary>
        public void ViewSource() { }

        /// <summary>
        /// gets source of this frame
        /// </summary>
        public void GetSource(CefStringVisitor visitor)
        {
            // Any exception is logged, and the visitor is then not called.
            Action setter = () =>
            {
                try
                {
                    // The cast requires the document element to be an HTML element. Otherwise the
                    // cast fails and the error is logged.
                    visitor.SetValue(((DomHtmlElement)frame.DomDocument.DocumentElement).OuterHTML);
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed getting OuterHTML: " + ex);
                }
            };

            // While loading, the setter waits for this frame's FinishedLoad. The handler is
            // removed on that first call, so the visitor is called once. When not loading, the
            // setter is queued on the main thread.
            if (browser.IsLoading)
                SetterOnFinishedLoad(setter);
            else
                AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() => { setter(); });
        }

        /// <summary>
        /// gets text of this frame
        /// </summary>
        public void GetText(CefStringVisitor visitor)
        {
            Action setter = () =>
            {
                try
                {
                    visitor.SetValue(frame.DomDocument.DocumentElement.InnerText);
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed getting InnerText: " + ex);
                }
            };

            // This uses the same deferral as GetSource: wait for this frame's FinishedLoad while
            // loading, otherwise queue on the main thread.
            if (browser.IsLoading)
                SetterOnFinishedLoad(setter);
            else
                AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() => { setter(); });
        }

        private void SetterOnFinishedLoad(Action setter)
        {
            EventHandler<WebFrameEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (e.ForFrame != frame) return;
                browser.webView.FinishedLoad -= handler;
                setter();
            };
            browser.webView.FinishedLoad += handler;
        }

        public void LoadRequest(CefRequest request)
        {
            frame.LoadRequest(request.request);
        }

        /// <summary>
        /// Load url into frame
        /// </summary>
        public void LoadUrl(string url)
        {
            CefUtility.WriteLine("CefFrame.LoadUrl(" + url + ")");
            // initialUrl is remembered so that Url can report it before the data source has a
            // request.
            this.initialUrl = url;
            // "about:blank" is loaded as the configured BlankUrl. Url maps that back to
            // "about:blank".
            var nsurl = new NSUrl(url == "about:blank" ? CefRuntime.settings.BlankUrl : url);
            if (nsurl == null)
            {
                return;
            }
            else
            {
                var req = new NSUrlRequest(nsurl);
                frame.LoadRequest(req);
            }
        }

        /// <summary>
        /// Load html into frame
        /// </summary>
        public void LoadString(string content, string url)
        {
            CefUtility.WriteLine("CefFrame.LoadString(" + CefUtility.LeftCondensed(content, 255) + "," + url + ")");
            this.initialUrl = url;
            // A null url loads the HTML with no base URL.
            var nsurl = url is null ? null : new NSUrl(url);
            frame.LoadHtmlString(content, nsurl);
        }

        /// <summary>
        /// Execute JavaScript in this frame
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            CefUtility.WriteLine("CefFrame.ExecuteJavaScript: " + CefUtility.LeftCondensed(code, 255));

            // The script always runs later on the main thread, after this method has returned. The
            // result is only logged and never returned to the caller.
            AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (frame.WindowObject != null)
                    {
                        var result = frame.WindowObject.EvaluateWebScript(code);
                        CefUtility.WriteLineIf(result != null, " Result: " + (result != null ? CefUtility.LeftCondensed(result.ToString(), 255) : null));
                    }
                    else
                    {
                        CefUtility.WriteLine(" WARN: frame.WindowObject is NULL!");
                    }
                }
                catch (Exception ex)
                {
                    CefUtility.WriteLine("Failed async call: " + ex);
                }
            });
        }

        /// <summary>
        /// Returns true if this is the main (top-level) frame.
        /// </summary>
        public bool IsMain
        {
            // A frame with no WebView counts as main when it has no parent.
            get { return (frame.WebView != null) ? (frame.WebView.MainFrame == frame) : (frame.ParentFrame == null); }
        }

        /// <summary>
        /// Returns true if this is the focused frame.
        /// </summary>
        public bool IsFocused
        {
            // Without a WebView, focus follows IsMain.
            get { return (frame.WebView != null) ? (frame.WebView.SelectedFrame == frame) : IsMain; }
        }

        /// <summary>
        /// Returns the name for this frame. If the frame has an assigned name (for
        /// example, set via the iframe "name" attribute) then that value will be
        /// returned.
        /// </summary>
        public string Name
        {
            get { return frame.Name; }
        }

        /// <summary>
        /// Returns the globally unique identifier for this frame.
        /// </summary>
        public long Identifier
        {
            get { return ((IntPtr)frame.Handle).ToInt64(); }
        }

        /// <summary>
        /// Returns the parent of this frame or null if this is the main
        /// (top-level) frame.
        /// </summary>
        public CefFrame Parent
        {
            get { return FromNativeOrNull(frame.ParentFrame, browser); }
        }

        internal NSMutableUrlRequest Request
        {
            get { return frame?.DataSource?.Request; }
        }

        /// <summary>
        /// Returns the URL currently loaded in this frame.
        /// </summary>
        public string Url
        {
            get
            {
                var url = Request?.Url?.AbsoluteString;
                if (string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(initialUrl))
                    url = initialUrl;
                // BlankUrl is reported as "about:blank", mirroring the mapping in LoadUrl.
                if (url == CefRuntime.settings.BlankUrl || string.IsNullOrEmpty(url))
                    url = "about:blank";

                if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                    return uri.AbsoluteUri;
                else
                    return url;
            }
        }

        /// <summary>
        /// Returns the browser that this frame belongs to.
        /// </summary>
        public CefBrowser Browser
        {
            get { return browser; }
        }

        internal CefV8Context v8Context;
        public CefV8Context V8Context
        {
            get
            {
                // The context is created lazily from the current window object, and stays null
                // until the frame has one. CreateV8Context never replaces an existing context.
                if (v8Context == null && frame.WindowObject != null)
                    CreateV8Context(frame.WindowObject);
                return v8Context;
            }
        }

        internal CefV8Value v8Global;
        internal CefV8Value GlobalValue
        {
            get
            {
                // This stays null until the frame has a window object, then it is created once per
                // context.
                if (v8Global == null && frame.WindowObject != null)
                    v8Global = CefV8Value.Create(this);
                return v8Global;
            }
        }

        public void VisitDom(CefDomVisitor visitor)
        {
        }

        internal string jsStubName;
        internal JSStub jsStub;

        internal void Cleanup()
        {
            ReleaseContext();
        }

        /// <summary>
        /// The order is: create the context, put the stub on the window object under a fixed name,
        /// notify the handler, then initialise the stub. The handler therefore sees the stub before
        /// Initialize runs.
        /// </summary>
        internal void CreateV8Context(WebScriptObject windowObject)
        {
            if (v8Context == null)
            {
                v8Context = new CefV8Context(this);

                jsStubName = "__cefFrameStub";
                jsStub = new JSStub(this, jsStubName);
                windowObject.SetValueForKey(jsStub, new NSString(jsStubName));

                var proc = browser.GetRenderProcessHandler();
                if (proc != null)
                    proc.onContextCreated(browser, this, v8Context);

                jsStub.Initialize(windowObject);
            }
        }

        internal void ReleaseContext()
        {
            if (v8Context != null)
            {
                var proc = browser.GetRenderProcessHandler();
                if (proc != null)
                    proc.onContextReleased(browser, this, v8Context);

                // The field is cleared only after notifying, so the handler still receives the old
                // context. No notification is sent when there is no context.
                v8Context = null;
            }
            // The global belongs to the released window object.
            v8Global = null;
        }

        internal void WebViewStartedProvisionalLoad(object sender, WebFrameEventArgs e)
        {
        }

        internal void WebViewClearedWindowObject(object sender, WebFrameScriptFrameEventArgs e)
        {
            // A new window object needs a new context. The old one must be released first, because
            // CreateV8Context does nothing while v8Context is set.
            ReleaseContext();
            CreateV8Context(e.WindowObject);
        }

        internal void RegisterFunctionHandler(CefV8Value value)
        {
            // This does nothing until a context, and with it the stub, has been created.
            jsStub?.AddWrapper(value);
        }

        internal void UnregisterFunctionHandler(CefV8Value value)
        {
            jsStub?.RemoveWrapper(value);
        }

        public override bool Equals(object obj)
        {
            // Equality is decided by the native frame. Comparing with a non-CefFrame compares
            // frame against null.
            return frame.Equals((obj as CefFrame)?.frame);
        }

        public override int GetHashCode()
        {
            return frame.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("CefFrame: Identifier={0}, Name={1}, IsMain={2}, Url={3}, IsValid={4}", ((IntPtr)frame.Handle).ToInt64(), Name, IsMain, Url, IsValid);
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Disposal only sets the flag. Nothing is released, and the cache entry in browser.frames
        /// remains.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
