// Stand-in for Xamarin.Mac's WebKit frames and their loads (WebKit is a renderer and macOS a host these machines
// lack). Each frame holds its document as an AngleSharp document; events come later on the main thread in
// WebKit's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Js;
using AngleSharp.Scripting;
using AppKit;
using Foundation;

namespace WebKit
{
	public class WebFrame : NSObject
	{
		readonly IBrowsingContext context;
		readonly List<WebFrame> children = new List<WebFrame>();
		internal IDocument document;
		int generation;

		internal WebFrame(WebView webView, WebFrame parent, string name)
		{
			WebView = webView;
			ParentFrame = parent;
			Name = name;
			FrameView = new WebFrameView(this);
			context = BrowsingContext.New(Configuration.Default.WithJs().With<INavigationHandler>(c => new NavigationHandler(this)));
		}

		public WebView WebView { get; }

		public WebFrame ParentFrame { get; }

		public string Name { get; }

		public WebFrame[] ChildFrames => children.ToArray();

		public WebDataSource DataSource { get; private set; }

		public WebDataSource ProvisionalDataSource { get; private set; }

		public WebFrameView FrameView { get; }

		public WebScriptObject WindowObject { get; private set; }

		public DomDocument DomDocument => document == null ? null : (DomDocument)DomNode.Wrap(document, this);

		public void LoadRequest(NSUrlRequest request) => Navigate(request, null, WebNavigationType.Other, 0);

		public void LoadHtmlString(string html, NSUrl baseUrl) => Navigate(new NSUrlRequest(baseUrl ?? new NSUrl("about:blank")), html, WebNavigationType.Other, 0);

		/// <summary>
		/// Asks the policy delegate, then loads on "use".
		/// </summary>
		internal void Navigate(NSUrlRequest request, string html, WebNavigationType type, NSEventModifierMask modifiers, Action committed = null)
		{
			NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
			{
				var info = new NSDictionary();
				info["WebActionNavigationTypeKey"] = new NSNumber((long)type);
				info["WebActionModifierFlagsKey"] = new NSNumber((long)modifiers);
				info["WebActionOriginalURLKey"] = new NSUrl(request.Url.AbsoluteString);
				var token = new WebPolicyDecisionListener(() => Load(request, html, type, committed));
				if (WebView.PolicyDelegate == null)
					WebPolicyDelegate.DecideUse(token);
				else
					WebView.PolicyDelegate.DecidePolicyForNavigation(WebView, info, request, this, token);
			});
		}

		internal void OpenNewWindow(NSUrlRequest request, string frameName)
		{
			var info = new NSDictionary();
			info["WebActionNavigationTypeKey"] = new NSNumber((long)WebNavigationType.LinkClicked);
			// A new window is not opened here.
			WebView.PolicyDelegate?.DecidePolicyForNewWindow(WebView, info, request, frameName, new WebPolicyDecisionListener(() => { }));
		}

		void Load(NSUrlRequest request, string html, WebNavigationType type, Action committed)
		{
			var loading = ++generation;
			WebView.loads++;
			WebView.RaiseStartedProvisionalLoad(this);
			var dataSource = ProvisionalDataSource = new WebDataSource(this, request);
			var identifier = WebView.OnIdentifierForInitialRequest?.Invoke(WebView, request, dataSource) ?? new NSObject();
			if (WebView.OnSendRequest != null)
				request = WebView.OnSendRequest(WebView, identifier, request, null, dataSource);
			if (request == null)
			{
				Fail(identifier, dataSource, new NSError(new NSString("NSURLErrorDomain"), -999, new NSDictionary()));
				return;
			}
			dataSource.Request = request as NSMutableUrlRequest ?? (NSMutableUrlRequest)request.MutableCopy();
			Action<NSUrlResponse, byte[], NSError> done = (response, bytes, error) =>
			{
				if (loading != generation)
					return;
				if (error != null)
					Fail(identifier, dataSource, error);
				else
					Commit(identifier, dataSource, response, bytes, html, type, committed);
			};
			if (html != null)
			{
				var bytes = Encoding.UTF8.GetBytes(html);
				done(new NSUrlResponse(request.Url, "text/html", bytes.Length), bytes, null);
			}
			else
				NSUrlProtocol.Load(request, done);
		}

		void Commit(NSObject identifier, WebDataSource dataSource, NSUrlResponse response, byte[] bytes, string html, WebNavigationType type, Action committed)
		{
			dataSource.Response = response;
			WebView.RaiseReceivedResponse(new WebResourceReceivedResponseEventArgs(identifier, response, dataSource));
			WebView.RaiseReceivedContentLength(new WebResourceReceivedContentLengthEventArgs(identifier, bytes.Length, dataSource));

			foreach (var child in children)
				WebView.RaiseWillCloseFrame(child);
			children.Clear();
			var text = Encoding.UTF8.GetString(bytes);
			// Any type but text/html, an image too, becomes its text inside a pre element, and the
			// bytes are always read as UTF-8 whatever charset the response names, unlike WebKit,
			// which decodes by the named charset and makes an image document for an image.
			var content = response.MimeType == "text/html" ? text : "<pre>" + System.Net.WebUtility.HtmlEncode(text) + "</pre>";
			document = Task.Run(() => context.OpenAsync(r => r.Content(content).Address(dataSource.Request.Url.AbsoluteString))).Result;
			var engine = context.GetService<JsScriptingService>().GetOrCreateJint(document);
			DataSource = dataSource;
			ProvisionalDataSource = null;
			// Only the main frame's loads go into history, unlike WebKit, whose back-forward list
			// also records a child frame's later navigations.
			if (ParentFrame == null)
			{
				if (committed != null)
					committed();
				else if (type != WebNavigationType.Reload)
					WebView.AddToHistory(dataSource.Request, html);
			}
			WebView.RaiseCommitedLoad(this);
			WindowObject = new WebScriptObject(engine, engine.Evaluate("window"));
			WebView.RaiseDidCreateJavaScriptContext(this);
			if (!string.IsNullOrEmpty(document.Title))
				WebView.RaiseReceivedTitle(this, document.Title);

			// Child frames come only from iframes in the page as parsed here; an iframe that
			// script adds later gets no WebFrame, unlike WebKit, which makes a frame for it.
			foreach (var iframe in document.QuerySelectorAll("iframe"))
			{
				var child = new WebFrame(WebView, this, iframe.GetAttribute("name") ?? "");
				children.Add(child);
				var source = iframe.GetAttribute("src");
				if (iframe.HasAttribute("srcdoc"))
					child.LoadHtmlString(iframe.GetAttribute("srcdoc"), new NSUrl("about:srcdoc"));
				else if (!string.IsNullOrEmpty(source))
					child.LoadRequest(new NSUrlRequest(new NSUrl(new Url(new Url(document.BaseUri), source).Href)));
			}

			// These finish events come before the child frames' loads, which Navigate only queues
			// on the main thread, unlike WebKit, where a frame finishes loading only after its
			// child frames have.
			WebView.RaiseFinishedLoading(new WebResourceCompletedEventArgs(identifier, dataSource));
			WebView.loads--;
			WebView.RaiseFinishedLoad(this);
		}

		void Fail(NSObject identifier, WebDataSource dataSource, NSError error)
		{
			WebView.RaiseFailedLoading(new WebResourceErrorEventArgs(identifier, error, dataSource));
			WebView.loads--;
			WebView.RaiseFailedLoad(this, error);
			ProvisionalDataSource = null;
		}

		internal void Stop()
		{
			WebView.loads = 0;
			generation++;
			foreach (var child in children)
				child.Stop();
		}

		/// <summary>
		/// A link's click and a script's navigation go to the frame.
		/// </summary>
		class NavigationHandler : INavigationHandler
		{
			readonly WebFrame frame;

			public NavigationHandler(WebFrame frame)
			{
				this.frame = frame;
			}

			public bool SupportsProtocol(string protocol) => true;

			public Task<IDocument> NavigateAsync(DocumentRequest request, CancellationToken cancel)
			{
				var link = request.Source as AngleSharp.Html.Dom.IHtmlAnchorElement;
				var nsRequest = new NSUrlRequest(new NSUrl(request.Target.Href));
				// Only a link's _blank target is told apart; any other target, a frame name
				// included, loads in this frame, unlike WebKit, which loads it in the frame so
				// named.
				if (link?.GetAttribute("target") == "_blank")
					frame.OpenNewWindow(nsRequest, "_blank");
				else if (link != null)
					frame.Navigate(nsRequest, null, WebNavigationType.LinkClicked, NSEvent.CurrentModifierFlags);
				else
					frame.Navigate(nsRequest, null, request.Source is AngleSharp.Html.Dom.IHtmlFormElement ? WebNavigationType.FormSubmitted : WebNavigationType.Other, 0);
				return Task.FromResult<IDocument>(null);
			}
		}
	}

	public class WebDataSource : NSObject
	{
		internal WebDataSource(WebFrame frame, NSUrlRequest request)
		{
			WebFrame = frame;
			Request = request as NSMutableUrlRequest ?? (NSMutableUrlRequest)request.MutableCopy();
		}

		public WebFrame WebFrame { get; }

		[Export("request")]
		public NSMutableUrlRequest Request { get; internal set; }

		public NSUrlResponse Response { get; internal set; }

		public string TextEncodingName => WebFrame.DataSource == this ? WebFrame.document?.CharacterSet : null;
	}

	public class WebFrameView : NSView
	{
		readonly WebFrame frame;

		internal WebFrameView(WebFrame frame)
		{
			this.frame = frame;
		}

		public new NSWindow Window => frame.WebView.Window;

		public NSView DocumentView { get; } = new NSView();

		/// <summary>
		/// With no layout here, the document is printed on one page.
		/// </summary>
		public NSPrintOperation GetPrintOperation(NSPrintInfo printInfo) => new NSPrintOperation(DocumentView, printInfo, 1);
	}

	public class WebFrameEventArgs : EventArgs
	{
		public WebFrameEventArgs(WebFrame forFrame)
		{
			ForFrame = forFrame;
		}

		public WebFrame ForFrame { get; }
	}

	public class WebFrameErrorEventArgs : WebFrameEventArgs
	{
		public WebFrameErrorEventArgs(NSError error, WebFrame forFrame) : base(forFrame)
		{
			Error = error;
		}

		public NSError Error { get; }
	}

	public class WebFrameTitleEventArgs : WebFrameEventArgs
	{
		public WebFrameTitleEventArgs(string title, WebFrame forFrame) : base(forFrame)
		{
			Title = title;
		}

		public string Title { get; }
	}

	public class WebFrameScriptFrameEventArgs : WebFrameEventArgs
	{
		public WebFrameScriptFrameEventArgs(WebScriptObject windowObject, WebFrame forFrame) : base(forFrame)
		{
			WindowObject = windowObject;
		}

		public WebScriptObject WindowObject { get; }
	}

	public class WebFrameJavaScriptContextEventArgs : EventArgs
	{
		public WebFrameJavaScriptContextEventArgs(WebFrame frame)
		{
			Frame = frame;
		}

		public WebFrame Frame { get; }
	}

	public class WebResourceCompletedEventArgs : EventArgs
	{
		public WebResourceCompletedEventArgs(NSObject identifier, WebDataSource dataSource)
		{
			Identifier = identifier;
			DataSource = dataSource;
		}

		public NSObject Identifier { get; }

		public WebDataSource DataSource { get; }
	}

	public class WebResourceReceivedResponseEventArgs : WebResourceCompletedEventArgs
	{
		public WebResourceReceivedResponseEventArgs(NSObject identifier, NSUrlResponse responseReceived, WebDataSource dataSource) : base(identifier, dataSource)
		{
			ResponseReceived = responseReceived;
		}

		public NSUrlResponse ResponseReceived { get; }
	}

	public class WebResourceReceivedContentLengthEventArgs : WebResourceCompletedEventArgs
	{
		public WebResourceReceivedContentLengthEventArgs(NSObject identifier, nint length, WebDataSource dataSource) : base(identifier, dataSource)
		{
			Length = length;
		}

		public nint Length { get; }
	}

	public class WebResourceErrorEventArgs : WebResourceCompletedEventArgs
	{
		public WebResourceErrorEventArgs(NSObject identifier, NSError withError, WebDataSource dataSource) : base(identifier, dataSource)
		{
			WithError = withError;
		}

		public NSError WithError { get; }
	}

	public class WebNavigationPolicyEventArgs : EventArgs
	{
		public WebNavigationPolicyEventArgs(NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
		{
			ActionInformation = actionInformation;
			Request = request;
			Frame = frame;
			DecisionToken = decisionToken;
		}

		public NSDictionary ActionInformation { get; }

		public NSUrlRequest Request { get; }

		public WebFrame Frame { get; }

		public NSObject DecisionToken { get; }
	}

	public class WebNewWindowPolicyEventArgs : EventArgs
	{
		public WebNewWindowPolicyEventArgs(NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
		{
			ActionInformation = actionInformation;
			Request = request;
			NewFrameName = newFrameName;
			DecisionToken = decisionToken;
		}

		public NSDictionary ActionInformation { get; }

		public NSUrlRequest Request { get; }

		public string NewFrameName { get; }

		public NSObject DecisionToken { get; }
	}
}
