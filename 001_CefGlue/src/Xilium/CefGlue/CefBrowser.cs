/*
 * Wraps a WebKit WebView in a CEF-style browser object: the constructor creates the view, wires
 * its events and delegates, then applies font and encoding settings. Resource-load callbacks track
 * each load by its WebKit identifier in two dictionaries, from the initial request through sending
 * and the response to finish or failure, and report each step to the client's request handler.
 * Navigation and new-window decisions reach the browser through a nested policy delegate. Frame
 * events are forwarded to CefFrame objects kept in a map keyed by native frame handle. Process
 * messages are posted to the main thread. Two delegate classes route context-menu requests and
 * editing commands back into the browser.
 */
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue {
	public sealed class CefBrowser : IDisposable {

		internal CefWebView webView;
		internal CefBrowserHost host;
		internal CefClient client;
		internal CefWindowInfo windowInfo;
		internal CefBrowserSettings settings;
		internal CefRequestContext requestContext;

		/// <summary>
		/// Maps a native frame handle, as returned by Handle.ToInt64, to its CefFrame. Frame events
		/// only reach frames present here, and a frame is removed when WebKit reports it is
		/// closing.
		/// </summary>
		internal Dictionary<long, CefFrame> frames;

		/// <summary>
		/// Runs once, before the type is first used, and turns off the WebKitDeveloperExtras user
		/// default for the whole process. Synchronize writes the change to the defaults store
		/// straight away.
		/// </summary>
		static CefBrowser() {
		    Foundation.NSUserDefaults.StandardUserDefaults.SetBool(false, "WebKitDeveloperExtras");
			Foundation.NSUserDefaults.StandardUserDefaults.Synchronize();
		}

		/// <summary>
		/// The order matters: the frame map and the web view must exist before handlers are
		/// registered, and ApplySettings reads the view's Preferences, so it runs after the view is
		/// created.
		/// </summary>
		internal CefBrowser(CefBrowserHost host, CefClient client, CefWindowInfo windowInfo, CefBrowserSettings settings, CefRequestContext requestContext) {
			this.host = host;
			this.client = client;
			this.windowInfo = windowInfo;
			this.settings = settings;
			this.requestContext = requestContext;
			
			this.frames = new Dictionary<long, CefFrame>();
			webView = new CefWebView();
			webView.WantsLayer = true;

			RegisterWebViewEventHandlers();
			ApplySettings(webView, settings);
		}

		private CefRenderProcessHandler renderProcessHandler;

		/// <summary>
		/// OnSendRequest is a single delegate assigned with =, unlike the events added with +=, so
		/// registering again replaces it rather than adding a second handler. The policy, UI and
		/// editing delegates each hold a reference back to this browser.
		/// </summary>
		internal void RegisterWebViewEventHandlers() {
		    webView.OnIdentifierForInitialRequest += OnIdentifierForInitialRequest;
		    webView.OnSendRequest = OnSendRequest;
			webView.OnReceivedResponse += OnReceivedResponse;
			webView.OnFailedLoading += OnFailedLoading;
			webView.OnFinishedLoading += OnFinishedLoading;
			webView.OnReceivedContentLength += (sender, e) => { CefUtility.WriteLine(String.Format("OnReceivedContentLength({0})", e.Identifier)); };
			webView.PolicyDelegate = new PolicyDelegate(this);
			webView.StartedProvisionalLoad += WebViewStartedProvisionalLoad;

            webView.UIDelegate = new CefWebViewUIDelegate(this);
            webView.EditingDelegate = new CefWebViewEditingDelegate(this);

			webView.CommitedLoad += WebViewCommitedLoad;
			webView.FinishedLoad += WebViewFinishedLoad;
			webView.FailedLoadWithError += WebViewFailedLoadWithError;
			webView.DidCreateJavaScriptContext += WebViewDidCreateJavaScriptContext;
			webView.WillCloseFrame += WebViewWillCloseFrame;
			webView.ReceivedTitle += WebViewReceivedTitle;
		}

		/// <summary>
		/// Reverses RegisterWebViewEventHandlers event by event. It clears the single OnSendRequest
		/// delegate by setting it to null and drops the delegates by nulling them.
		/// </summary>
		internal void UnregisterWebViewEventHandlers() {
			webView.OnIdentifierForInitialRequest -= OnIdentifierForInitialRequest;
			webView.OnSendRequest = null;
			webView.OnReceivedResponse -= OnReceivedResponse;
			webView.OnFailedLoading -= OnFailedLoading;
			webView.OnFinishedLoading -= OnFinishedLoading;
			webView.PolicyDelegate = null;
			webView.StartedProvisionalLoad -= WebViewStartedProvisionalLoad;

		    webView.UIDelegate = null;
		    webView.DownloadDelegate = null;
		    webView.ResourceLoadDelegate = null;

			webView.CommitedLoad -= WebViewCommitedLoad;
			webView.FinishedLoad -= WebViewFinishedLoad;
			webView.FailedLoadWithError -= WebViewFailedLoadWithError;
			webView.DidCreateJavaScriptContext -= WebViewDidCreateJavaScriptContext;
			webView.WillCloseFrame -= WebViewWillCloseFrame;
			webView.ReceivedTitle -= WebViewReceivedTitle;
		}

		/// <summary>
		/// Zero sizes and null or empty strings mean "not set", so the web view keeps its own
		/// default in those cases. For example, DefaultFontSize 0 leaves the default size, while 14
		/// overrides it.
		/// </summary>
		private void ApplySettings(CefWebView webView, CefBrowserSettings settings) {
			var prefs = webView.Preferences;
			if (settings.DefaultFontSize != 0) prefs.DefaultFontSize = settings.DefaultFontSize;
			if (settings.DefaultFixedFontSize != 0) prefs.DefaultFixedFontSize = settings.DefaultFixedFontSize;
			if (!String.IsNullOrEmpty(settings.StandardFontFamily)) prefs.StandardFontFamily = settings.StandardFontFamily;
			if (!String.IsNullOrEmpty(settings.FixedFontFamily)) prefs.FixedFontFamily = settings.FixedFontFamily;
			if (!String.IsNullOrEmpty(settings.DefaultEncoding)) prefs.DefaultTextEncodingName = settings.DefaultEncoding;
		}

		public CefBrowserHost GetHost() {
			return host;
		}

		public bool CanGoBack { get { return webView.CanGoBack(); } }
		public void GoBack() { webView.GoBack(); }

		public bool CanGoForward { get { return webView.CanGoForward(); } }
		public void GoForward() { webView.GoForward(); }

		public bool IsLoading { get { return webView.IsLoading; } }
		public void Reload() { webView.Reload(null); }
		public void ReloadIgnoreCache() { webView.ReloadFromOrigin(null); }
		public void StopLoad() { webView.StopLoading(webView); }

		/// <summary>
		/// The 64-bit view handle is cut to its low 32 bits without an overflow check. For example,
		/// handle 0x100000005 gives identifier 5, so two views can share an identifier in
		/// principle. IsSame compares the views themselves instead.
		/// </summary>
		public int Identifier { get { return unchecked((int)webView.Handle.ToInt64()); } }
		public bool IsSame(CefBrowser that) {
			if (that == null) return false;
			return (that.webView == this.webView);
		}
		public bool IsPopup { get { return false; } }
		public bool HasDocument { get { return webView.MainFrameDocument != null; } }



		public CefFrame GetMainFrame() {
			return CefFrame.FromNative(webView.MainFrame, this);
		}
		public CefFrame GetFocusedFrame() {
			return CefFrame.FromNative(webView.SelectedFrame ?? webView.MainFrame, this);
		}
		/// <summary>
		/// Walks every frame and keeps the last one whose handle matches. It returns no frame when
		/// none does, because FromNativeOrNull receives null.
		/// </summary>
		public CefFrame GetFrame(long identifier) {
			WebKit.WebFrame frame = null;
			Iterate(webView.MainFrame, (child) => { if (identifier == child.Handle.ToInt64()) frame = child; });
			return CefFrame.FromNativeOrNull(frame, this);
		}
		/// <summary>
		/// When several frames share the name, the last one in depth-first order wins, because each
		/// match overwrites the previous one.
		/// </summary>
		public CefFrame GetFrame(string name) {
			WebKit.WebFrame frame = null;
			Iterate(webView.MainFrame, (child) => { if (name == child.Name) frame = child; });
			return CefFrame.FromNativeOrNull(frame, this);
		}

		/// <summary>
		/// The count includes the main frame, so a page without iframes reports 1.
		/// </summary>
		public int FrameCount {
			get {
				int count = 0;
				Iterate(webView.MainFrame, (child) => { count++; });
				return count;
			}
		}
		public long[] GetFrameIdentifiers() {
			var identifiers = new List<long>();
			Iterate(webView.MainFrame, (child) => identifiers.Add(child.Handle.ToInt64()));
			return identifiers.ToArray();
		}

		/// <summary>
		/// A depth-first, pre-order walk: the callback sees a frame before any of its children, and
		/// the main frame is always first. The recursion depth equals the frame nesting depth.
		/// </summary>
		internal void Iterate(WebKit.WebFrame frame, Action<WebKit.WebFrame> dlg) {
			dlg(frame);
			foreach (var child in frame.ChildFrames) Iterate(child, dlg);
		}

		public string[] GetFrameNames() {
			var names = new List<string>();
			Iterate(webView.MainFrame, (child) => names.Add(child.Name));
			return names.ToArray();
		}

		/// <summary>
		/// An unknown target returns false at once. The two known targets always return true,
		/// because delivery happens later on the main thread.
		/// </summary>
		public bool SendProcessMessage(CefProcessId target, CefProcessMessage message) {
			CefUtility.WriteLine("CefBrowser.SendProcessMessage(" + target + ", " + CefUtility.ToString(message) + ")");

			switch (target) {
				case CefProcessId.Browser:
					return SendMessageToBrowser(message);
				case CefProcessId.Renderer:
					return SendMessageToRenderer(message);
				default: return false;
			}
		}

		/// <summary>
		/// The message is copied before being queued, so later changes by the caller do not reach
		/// the receiver. The render-process handler sees the message as coming from the browser.
		/// Any exception thrown by the handler is swallowed on the main thread, and the true result
		/// only means the message was queued.
		/// </summary>
		private bool SendMessageToRenderer(CefProcessMessage message) {
			message = message.Copy();

			AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
				try {
					var handler = GetRenderProcessHandler();
					if (handler != null) {
						handler.onProcessMessageReceived(this, CefProcessId.Browser, message);
					}
				} catch (Exception) {
				}
			});

			return true;
		}

		/// <summary>
		/// Mirrors SendMessageToRenderer, except that the client receives the message labelled as
		/// coming from the renderer, and nothing is delivered when client is null.
		/// </summary>
		private bool SendMessageToBrowser(CefProcessMessage message) {
			message = message.Copy();

			AppKit.NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
				try {
					if (this.client != null) {
						this.client.HandleProcessMessageReceived(this, CefProcessId.Renderer, message);
					}
				} catch (Exception) {
				}
			});

			return true;
		}

	    /// <summary>
	    /// Holds the current request for each in-flight resource load, keyed by WebKit's load
	    /// identifier. Entries are added in OnIdentifierForInitialRequest, replaced in
	    /// OnSendRequest, read in OnReceivedResponse, and removed when the load finishes or fails.
	    /// </summary>
	    private Dictionary<Foundation.NSObject, Foundation.NSUrlRequest> requestsByIdentifier = new Dictionary<Foundation.NSObject, Foundation.NSUrlRequest>();

		/// <summary>
		/// The identifier built here is both stored as the key and handed back to WebKit. WebKit
		/// then passes that same object to the later callbacks, which use it to find the stored
		/// request.
		/// </summary>
		private Foundation.NSObject OnIdentifierForInitialRequest(Foundation.NSObject sender, Foundation.NSUrlRequest request, WebKit.WebDataSource dataSource) {
		    var identifier = CefUtility.ToIdentifier(request);
		    requestsByIdentifier[identifier] = request;
		    return identifier;
		}

	    /// <summary>
	    /// Gives the request handler two chances to change or drop a request: on a redirect,
	    /// through HandleResourceRedirect, and always through HandleBeforeResourceLoad. Whatever
	    /// request is returned, including null, is what WebKit receives.
	    /// </summary>
	    private Foundation.NSUrlRequest OnSendRequest(WebKit.WebView sender, Foundation.NSObject identifier, Foundation.NSUrlRequest request, Foundation.NSUrlResponse redirectResponse, WebKit.WebDataSource dataSource) {
            CefUtility.WriteLine(String.Format("CefBrowser.OnSendRequest({0}, {1})", FrameIdent(dataSource.WebFrame), request.Url));
		    if (client.RequestHandler != null) {
		        var frame = CefFrame.FromNativeOrNull(dataSource.WebFrame, this);
		        var req = Xilium.CefGlue.CefRequest.FromNative(request, frame);

		        CefRequestCallback callback = null;

		        // redirectResponse is non-null only when WebKit is following a redirect. The
		        // handler gets a copy of the URL by ref and can rewrite it or set it to null.
		        if (redirectResponse != null) {
                    // redirect here
                    var url = request.Url?.AbsoluteString?.ToString();
                    var tmp = (string)url.Clone();
		            client.RequestHandler.HandleResourceRedirect(this, frame, req, ref tmp);

		            // An unchanged URL keeps the request as it is. A new URL is put on a mutable
		            // copy of the request and the CefRequest wrapper is rebuilt, so
		            // HandleBeforeResourceLoad sees the rewritten URL. A null URL drops the
		            // request.
		            if (tmp != url) {
		                if (tmp != null) {
		                    var uri = new Foundation.NSUrl(tmp);
		                    if (uri != null) {
		                        Foundation.NSMutableUrlRequest mutable = (Foundation.NSMutableUrlRequest)request.MutableCopy();
		                        mutable.Url = uri;
		                        request = mutable;
		                        req = Xilium.CefGlue.CefRequest.FromNative(request, frame);
		                    } else {
		                        // Invalid redirect uri
		                    }
		                } else {
		                    request = null;
		                }
		            }
		        }


		        // The callback passed here is always null. A Cancel result drops the request even
		        // when the redirect step kept it.
		        if (client.RequestHandler.HandleBeforeResourceLoad(this, frame, req, callback) == CefReturnValue.Cancel)
		            request = null;
		    }

		    // The stored request is always a mutable copy, so the entry kept for later callbacks
		    // reflects any rewrite made above. A dropped request leaves the entry from the initial
		    // request in place.
		    if (request != null) {
		        if (!(request is Foundation.NSMutableUrlRequest))
		            request = (Foundation.NSMutableUrlRequest) request.MutableCopy();

		        requestsByIdentifier[identifier] = request;
		    }

            return request;
        }

		/// <summary>
		/// Holds the last response for each load identifier, so the finish and failure callbacks
		/// can report it and its expected content length.
		/// </summary>
		private Dictionary<Foundation.NSObject, Foundation.NSUrlResponse> responsesByIdentifier = new Dictionary<Foundation.NSObject, Foundation.NSUrlResponse>();

		/// <summary>
		/// The response is stored before the handler check, so load-complete reporting has it even
		/// without a request handler. When the identifier has no stored request, the handler is not
		/// called. Non-HTTP responses become a null cast before CefResponse.FromNative.
		/// </summary>
		private void OnReceivedResponse(object sender, WebKit.WebResourceReceivedResponseEventArgs e) {
			CefUtility.WriteLine(String.Format("OnReceivedResponse({0}, {1})", e.Identifier, Url(e.DataSource.WebFrame)));
			responsesByIdentifier[e.Identifier] = e.ResponseReceived;

			if (client.RequestHandler != null) {
				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				Foundation.NSUrlRequest req;
				if (!requestsByIdentifier.TryGetValue(e.Identifier, out req)) {
				    return;
				}

				var request = CefRequest.FromNative(req, frame);
				var response = CefResponse.FromNative(e.ResponseReceived as Foundation.NSHttpUrlResponse);

				client.RequestHandler.HandleResourceResponse(this, frame, request, response);
			}
		}

		/// <summary>
		/// Reports the load as Failed with the stored request and response, if any. The content
		/// length is -1 when no response arrived. Both dictionary entries are then removed, so
		/// neither map grows with finished loads.
		/// </summary>
		private void OnFailedLoading(object sender, WebKit.WebResourceErrorEventArgs e) {
			CefUtility.WriteLine(String.Format("OnFailedLoading({0})", e.Identifier));



			if (client.RequestHandler != null) {
				Foundation.NSUrlRequest req; requestsByIdentifier.TryGetValue(e.Identifier, out req);
				Foundation.NSUrlResponse resp; responsesByIdentifier.TryGetValue(e.Identifier, out resp);
				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				var request = CefRequest.FromNative(req, frame);
				var response = CefResponse.FromNative(resp as Foundation.NSHttpUrlResponse);
				client.RequestHandler.HandleResourceLoadComplete(this, frame, request, response, CefUrlRequestStatus.Failed, (resp != null ? resp.ExpectedContentLength : -1));
			}

			responsesByIdentifier.Remove(e.Identifier);
			var removed = requestsByIdentifier.Remove(e.Identifier);

		}

		
		/// <summary>
		/// Same as OnFailedLoading, but the status is Success, and the web view's own finish hook
		/// runs first, before the request handler is told.
		/// </summary>
		private void OnFinishedLoading(object sender, WebKit.WebResourceCompletedEventArgs e) {
			CefUtility.WriteLine(String.Format("OnFinishedLoading({0})", e.Identifier));

			webView.OnFinishedLoadingInternal(e);

			if (client.RequestHandler != null) {
				Foundation.NSUrlRequest req; requestsByIdentifier.TryGetValue(e.Identifier, out req);
				Foundation.NSUrlResponse resp; responsesByIdentifier.TryGetValue(e.Identifier, out resp);
				var frame = CefFrame.FromNativeOrNull(e.DataSource.WebFrame, this);
				var request = CefRequest.FromNative(req, frame);
				var response = CefResponse.FromNative(resp as Foundation.NSHttpUrlResponse);
				client.RequestHandler.HandleResourceLoadComplete(this, frame, request, response, CefUrlRequestStatus.Success, (resp != null ? resp.ExpectedContentLength : -1));
			}

			responsesByIdentifier.Remove(e.Identifier);
			var removed = requestsByIdentifier.Remove(e.Identifier);
		}

		/// <summary>
		/// Cancelling takes three checks in turn, and each later check runs only if nothing has
		/// cancelled yet: the editable-link rule, then the render-process handler, then the
		/// client's request handler. The decision token is then answered exactly once, with either
		/// ignore or use.
		/// </summary>
		private void DecidePolicyForNavigation(object sender, WebKit.WebNavigationPolicyEventArgs e) {
			var frame = CefFrame.FromNative(e.Frame, this);
			var request = new CefRequest(e.Request);
			var navigationType = CefUtility.GetNavigationType(e);
			request.TransitionType = CefUtility.ToCefTransitionType(navigationType);

			// The load counts as a redirect when WebKit's original URL differs from the request
			// URL. Two nulls compare equal and give false.
			var originalUrl = e.ActionInformation["WebActionOriginalURLKey"] as Foundation.NSUrl;
			var isRedirect = !Equals(originalUrl, e.Request?.Url);

			// Keeps only the upper 16, device-independent modifier bits. For example, raw flags
			// 0x20102 become 0x20000, which is the Shift mask, so the device-dependent low bits do
			// not affect the comparison below.
			const ulong EventModifierFlagDeviceIndependentFlagsMask = 0xFFFF0000;

			var modifierFlags = e.ActionInformation["WebActionModifierFlagsKey"] as Foundation.NSNumber;
			var modifiers = (AppKit.NSEventModifierMask) (EventModifierFlagDeviceIndependentFlagsMask & (modifierFlags != null ? modifierFlags.UInt64Value : 0));

			var cancel = false;
			// In an editable view a clicked link is blocked unless Shift alone is held.
			// Shift+Command, for instance, yields a combined mask that is not equal to
			// ShiftKeyMask, so that click is still blocked.
			cancel |= (webView.Editable 
				&& navigationType == WebKit.WebNavigationType.LinkClicked
			    && modifiers != AppKit.NSEventModifierMask.ShiftKeyMask
                );

			    
			var renderHandler = GetRenderProcessHandler();
			if (!cancel && renderHandler != null) {
				cancel |= renderHandler.onBeforeNavigation(this, frame, request, CefUtility.GetCefNavigationType(e), isRedirect);
			}

			if (!cancel && client.RequestHandler != null) {
				cancel |= client.RequestHandler.HandleBeforeBrowse(this, frame, request, (navigationType == WebKit.WebNavigationType.LinkClicked), isRedirect);
			}

			if (cancel) WebKit.WebPolicyDelegate.DecideIgnore(e.DecisionToken);
			else WebKit.WebPolicyDelegate.DecideUse(e.DecisionToken);
		}

		private void DecidePolicyForNewWindow(WebKit.WebView webView, WebKit.WebNewWindowPolicyEventArgs e) {
			bool allow = false;
			if (!allow && client.LifeSpanHandler != null) {
				allow |= client.LifeSpanHandler.HandleBeforePopup(this, e);
			}

			if (allow) WebKit.WebPolicyDelegate.DecideIgnore(e.DecisionToken);
			else WebKit.WebPolicyDelegate.DecideUse(e.DecisionToken);
		}

		/// <summary>
		/// Forwards WebKit's two policy callbacks to the browser, wrapping their arguments in
		/// event-args objects.
		/// </summary>
		class PolicyDelegate : WebKit.WebPolicyDelegate {
			CefBrowser browser;
			public PolicyDelegate(CefBrowser browser) {
				this.browser = browser;
			}

			/// <summary>
			/// Answering true for these two selectors is what makes WebKit call the overrides
			/// below. Any other selector falls back to the base class answer.
			/// </summary>
			public override bool RespondsToSelector(ObjCRuntime.Selector sel) {
				switch (sel.Name) {
					case "webView:decidePolicyForNewWindowAction:request:newFrameName:decisionListener:":
					case "webView:decidePolicyForNavigationAction:request:frame:decisionListener:":
						return true;
					default:
						return base.RespondsToSelector(sel);
				}
			}

			public override void DecidePolicyForNavigation(WebKit.WebView webView, Foundation.NSDictionary actionInformation, Foundation.NSUrlRequest request, WebKit.WebFrame frame, Foundation.NSObject decisionToken) {
				browser.DecidePolicyForNavigation(webView, new WebKit.WebNavigationPolicyEventArgs(actionInformation, request, frame, decisionToken));
			}

			public override void DecidePolicyForNewWindow(WebKit.WebView webView, Foundation.NSDictionary actionInformation, Foundation.NSUrlRequest request, string newFrameName, Foundation.NSObject decisionToken) {
				browser.DecidePolicyForNewWindow(webView, new WebKit.WebNewWindowPolicyEventArgs(actionInformation, request, newFrameName, decisionToken));
			}
		}

		/// <summary>
		/// Only frames already in the frames map receive the event. Other frames are silently
		/// skipped.
		/// </summary>
		private void WebViewClearedWindowObject(object sender, WebKit.WebFrameScriptFrameEventArgs e) {
			CefUtility.WriteLine("CefBrowser.WebViewClearedWindowObject(" + Url(e.ForFrame) + ")");
			var identifier = e.ForFrame.Handle.ToInt64();
			CefFrame frame;
			if (frames.TryGetValue(identifier, out frame)) frame.WebViewClearedWindowObject(sender, e);
		}
		/// <summary>
		/// Treats a newly created JavaScript context like a cleared window object, passing along
		/// the frame's current window object.
		/// </summary>
		internal void WebViewDidCreateJavaScriptContext(object sender, WebKit.WebFrameJavaScriptContextEventArgs e) {
			WebViewClearedWindowObject(sender, new WebKit.WebFrameScriptFrameEventArgs(e.Frame.WindowObject, e.Frame));
		}
		private void WebViewStartedProvisionalLoad(object sender, WebKit.WebFrameEventArgs e) {
			CefUtility.WriteLine("CefBrowser.WebViewStartedProvisionalLoad(" + Url(e.ForFrame) + ")");
			var identifier = e.ForFrame.Handle.ToInt64();
			CefFrame frame;
			if (frames.TryGetValue(identifier, out frame)) frame.WebViewStartedProvisionalLoad(sender, e);
		}

	    /// <summary>
	    /// The web view's own commit hook runs before the load handler is told a load started. The
	    /// transition type is always reported as Explicit.
	    /// </summary>
	    private void WebViewCommitedLoad(object sender, WebKit.WebFrameEventArgs e) {
	        CefUtility.WriteLine("CefBrowser.WebViewCommitedLoad(" + Url(e.ForFrame) + ")");

			webView.OnCommittedLoadInternal(e);

			if (client.LoadHandler != null) client.LoadHandler.HandleLoadStart(this, webView, e.ForFrame, CefTransitionType.Explicit);
		}

		internal void WebViewFinishedLoad(object sender, WebKit.WebFrameEventArgs e) {
			CefUtility.WriteLine("# CefBrowser.WebViewFinishedLoad(" + FrameIdent(e.ForFrame) + "," + Url(e.ForFrame) + ")");

			webView.OnFinishedLoadInternal(e);

			if (client.LoadHandler != null) client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
		}

		/// <summary>
		/// A failed load reports an error and then also an end, so load handlers get a
		/// HandleLoadEnd for failed loads as well as for finished ones.
		/// </summary>
		private void WebViewFailedLoadWithError(object sender, WebKit.WebFrameErrorEventArgs e) {
			CefUtility.WriteLine("# CefBrowser.WebViewFailedLoadWithError(" + FrameIdent(e.ForFrame) + ", " + Url(e.ForFrame) + ")");
			if (client.LoadHandler != null) client.LoadHandler.HandleLoadError(this, webView, e.ForFrame, (int) e.Error.Code);
			if (client.LoadHandler != null) client.LoadHandler.HandleLoadEnd(this, webView, e.ForFrame);
		}

		/// <summary>
		/// The CefFrame is cleaned up before its map entry is removed. Closing a frame that is not
		/// in the map does nothing.
		/// </summary>
		private void WebViewWillCloseFrame(object sender, WebKit.WebFrameEventArgs e) {
			CefUtility.WriteLine("# CefBrowser.WebViewWillCloseFrame(" + FrameIdent(e.ForFrame) + ", Url(" + Url(e.ForFrame) + ")");
			CefFrame frame;
			var identifier = e.ForFrame.Handle.ToInt64();
			if (frames.TryGetValue(identifier, out frame)) {
				frame.Cleanup();
				frames.Remove(identifier);
			}
		}

		/// <summary>
		/// Title changes of sub-frames are ignored. Only the main frame's title reaches the display
		/// handler.
		/// </summary>
		private void WebViewReceivedTitle(object sender, WebKit.WebFrameTitleEventArgs e) {
			if (client.DisplayHandler != null && e.ForFrame == webView.MainFrame) client.DisplayHandler.onTitleChange(this, e.Title);
		}


		/// <summary>
		/// Starts at MinValue so the first context-menu request is always accepted.
		/// </summary>
		DateTime UIGetContextMenuItemsLastInvoked = DateTime.MinValue;

		internal AppKit.NSMenuItem[] WebViewUIGetContextMenuItems(WebKit.WebView sender, Foundation.NSDictionary forElement, AppKit.NSMenuItem[] defaultMenuItems) {
			// A second context-menu request within 0.3 s of the last accepted one returns null. For
			// example, calls at 0.0 s and 0.2 s give a menu and then null.
			if (InvokedTooEarly(ref UIGetContextMenuItemsLastInvoked)) return null;

			var handler = client.ContextMenuHandler;
			if (handler == null) return defaultMenuItems;

			var model = new CefMenuModel();
			// WebKit's element dictionary supplies the frame under "WebElementFrame". The handler
			// fills the empty model, and the model is then turned into native menu items.
			var frame = CefFrame.FromNative((WebKit.WebFrame)forElement["WebElementFrame"], this);
			var menuInfo = new CefContextMenuParams(sender, frame, forElement);
			handler.OnBeforeContextMenuInternal(this, frame, menuInfo, model);
			return CefUtility.ToNSMenuItems(model);
		}

		/// <summary>
		/// Only an accepted call updates the timestamp, so a rejected call does not move the
		/// window on.
		/// </summary>
		private bool InvokedTooEarly(ref DateTime lastInvoked, double minimumDelay = 0.3d) {
			var now = DateTime.Now;
			bool invokedTooEarly = now - lastInvoked < TimeSpan.FromSeconds(minimumDelay);
			if (!invokedTooEarly) lastInvoked = now;
			return invokedTooEarly;
		}

		/// <summary>
		/// The handler is created lazily, one per browser, as a fresh instance of the application
		/// handler's type. That type needs a public parameterless constructor. Without an
		/// application handler there is none.
		/// </summary>
		internal CefRenderProcessHandler GetRenderProcessHandler() {
			if (renderProcessHandler == null) {
				var type = CefApp.Instance.RenderProcessHandler?.GetType();
				if (type == null) return null;
				renderProcessHandler = (CefRenderProcessHandler) Activator.CreateInstance(type);
			}
			return renderProcessHandler;
		}

		/// <summary>
		/// Used only in log lines. The string is the same number as the frame's key in the frames
		/// map.
		/// </summary>
		private static string FrameIdent(WebKit.WebFrame f) {
			return f.Handle.ToInt64().ToString();
		}

		/// <summary>
		/// Null-safe at every step, so a frame without a data source, request or URL gives an empty
		/// string.
		/// </summary>
		private static string Url(WebKit.WebFrame f) {
			return f?.DataSource?.Request?.Url?.AbsoluteString ?? "";
		}

		

		#region IDisposable Support
		private bool disposedValue = false;

		void Dispose(bool disposing) {
			if (!disposedValue) {
				if (disposing) {
				}

				disposedValue = true;
			}
		}

		public void Dispose() {
			Dispose(true);
		}
		#endregion
	}

	/// <summary>
	/// Sends WebKit's context-menu request to the browser, which applies the throttle and the
	/// client's context-menu handler.
	/// </summary>
	class CefWebViewUIDelegate : WebKit.WebUIDelegate {
        CefBrowser browser;
        public CefWebViewUIDelegate(CefBrowser browser) {
            this.browser = browser;
        }

        public override AppKit.NSMenuItem[] UIGetContextMenuItems(WebKit.WebView sender, Foundation.NSDictionary forElement, AppKit.NSMenuItem[] defaultMenuItems) {
            return browser.WebViewUIGetContextMenuItems(sender, forElement, defaultMenuItems);
        }
    }

	/// <summary>
	/// Handles WebKit editing callbacks, bound by the Export attribute to their Objective-C
	/// selectors.
	/// </summary>
	class CefWebViewEditingDelegate: Foundation.NSObject {
        CefBrowser browser;
        public CefWebViewEditingDelegate(CefBrowser browser) {
            this.browser = browser;
        }

        [Foundation.Export("webView:doCommandBySelector:")]
        public virtual bool DoCommandBySelector(WebKit.WebView webView, ObjCRuntime.Selector selector) {
            try {
                switch (selector.Name) {
                    case "insertTab:":
                        return InsertIndent();
                    case "insertBacktab:":
                        SendWmKey(GetHostHandle(), WinApi.VirtualKeyShort.TAB, IntPtr.Zero);
                        return true;
                    case "cancelOperation:":
                        SendWmKey(GetHostHandle(), WinApi.VirtualKeyShort.ESCAPE, IntPtr.Zero);
                        return true;
                    case "moveDown:":
                        return MoveDown();
                    case "moveUp:":
                        return MoveUp();
                    case "moveLeft:":
                        return MoveLeft();
                    case "moveRight:":
                        return MoveRight();
                    case "cut:":
                        WinApi.Win32.SendMessage(GetHostHandle(), (int) WinApi.WinMessage.WM_CUT, IntPtr.Zero, IntPtr.Zero);
                        return true;
                    case "copy:":
                        WinApi.Win32.SendMessage(GetHostHandle(), (int)WinApi.WinMessage.WM_COPY, IntPtr.Zero, IntPtr.Zero);
                        return true;
                    case "paste:":
                        // When Rich Text Format is on the clipboard, the switch breaks out and
                        // returns false, so WebKit performs its own paste.
                        if (!IsPastingRtf()) {
                            WinApi.Win32.SendMessage(GetHostHandle(), (int)WinApi.WinMessage.WM_PASTE, IntPtr.Zero, IntPtr.Zero);
                            return true;
                        }
                        break;
                }
            } catch (Exception e) {
                CefUtility.WriteLine(String.Format("Exception in CefWebViewEditingDelegate.DoCommandBySelector({0}): {1}", selector.Name, e));
            }
            return false;
        }

        /// <summary>
        /// Checks the clipboard for the "Rich Text Format" format. A null data object counts as no
        /// RTF.
        /// </summary>
        private bool IsPastingRtf() {
            var doh = System.Windows.Forms.Clipboard.GetDataObject();
            return doh?.GetDataPresent("Rich Text Format") ?? false;
        }

        [Foundation.Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
        public virtual bool WebViewShouldChangeSelectedDOMRange(WebKit.WebView webView, WebKit.DomRange range, WebKit.DomRange proposedRange, AppKit.NSSelectionAffinity affinity, bool stillSelecting) {
            // Bit value 2 of pressedMouseButtons is the right mouse button, so the selection stays
            // fixed while it is held, for example during a right click.
            var rmbPressed = 0 != (2 & (int) AppKit.NSEvent.CurrentPressedMouseButtons);
            return !rmbPressed;
        }

        /// <summary>
        /// In an editable view the arrow key keeps its default caret movement, hence false.
        /// Otherwise the view scrolls one line.
        /// </summary>
        public virtual bool MoveUp() {
            if (browser.webView.Editable) return false;

            browser.webView.TryToPerformwith(new ObjCRuntime.Selector("scrollLineUp:"), null);
            return true;
        }

        public virtual bool MoveDown() {
            if (browser.webView.Editable) return false;

            browser.webView.TryToPerformwith(new ObjCRuntime.Selector("scrollLineDown:"), null);
            return true;
        }

        public virtual bool MoveLeft() {
            if (browser.webView.Editable) return false;

            // A synthetic scroll-wheel event with a horizontal value of 1 is sent to the window's
            // first responder. MoveRight uses -1. With no window or responder nothing scrolls, but
            // the method still returns true.
            var left = new ScrollWheelEvent(browser.webView, 1, 0);
            browser.webView.Window?.FirstResponder?.ScrollWheel(left);
            return true;
        }

        public virtual bool MoveRight() {
            if (browser.webView.Editable) return false;

            var right = new ScrollWheelEvent(browser.webView, -1, 0);
            browser.webView.Window?.FirstResponder?.ScrollWheel(right);
            return true;
            
        }

	    /// <summary>
	    /// Sends a key-down and then a key-up with the same virtual key and lParam to the given
	    /// handle.
	    /// </summary>
	    public virtual void SendWmKey(IntPtr handle, WinApi.VirtualKeyShort key, IntPtr lParam) {
	        WinApi.Win32.SendMessage(handle, (int) WinApi.WinMessage.WM_KEYDOWN, (IntPtr)(int) key, lParam);
	        WinApi.Win32.SendMessage(handle, (int) WinApi.WinMessage.WM_KEYUP, (IntPtr)(int) key, lParam);
	    }

	    public virtual bool InsertIndent() {
            // indent is only supported in a list element.
            // there is, however a command to indent anywhere named Indent

            var indentCommand = @"(function() { var node = document.getSelection().anchorNode; while (node) { if (node.nodeName == 'LI') { document.execCommand('indent'); return true; } node = node.parentNode; } })()";

            // The script returns true only when the selection's anchor node or one of its
            // ancestors is an LI element. Otherwise it returns undefined, the result is not an
            // NSNumber, and the method returns false so the tab keeps its default behaviour.
            var result = browser.webView.WindowScriptObject.EvaluateWebScript(indentCommand);

            if (result is Foundation.NSNumber) return ((Foundation.NSNumber) result).BoolValue;
            return false;
        }

        /// <summary>
        /// Returns the handle of the view's superview, or IntPtr.Zero when the view has not been
        /// added to a parent view.
        /// </summary>
        public virtual IntPtr GetHostHandle() {
            return browser.webView.Superview?.Handle ?? IntPtr.Zero;
        }
	}
}
