// Stand-in for Xamarin.Mac's WebKit WebView (WebKit is a renderer and macOS a host these machines lack).
// The page is an AngleSharp document with script run by AngleSharp.Js; nothing is drawn, and selection editing,
// execCommand, find, spell checking, undo and the clipboard are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using AngleSharp.Dom;
using Foundation;
using ObjCRuntime;

namespace WebKit
{
	public delegate NSObject WebResourceIdentifierRequest(NSObject sender, NSUrlRequest request, WebDataSource dataSource);

	public delegate NSUrlRequest WebResourceOnRequestSend(WebView sender, NSObject identifier, NSUrlRequest request, NSUrlResponse redirectResponse, WebDataSource dataSource);

	public enum WebNavigationType { LinkClicked, FormSubmitted, BackForward, Reload, FormResubmitted, Other }

	public class WebView : NSView
	{
		readonly List<(NSUrlRequest request, string html)> history = new List<(NSUrlRequest, string)>();
		int historyIndex = -1;

		public WebView()
		{
			MainFrame = new WebFrame(this, null, "");
		}

		public WebFrame MainFrame { get; }

		public WebFrame SelectedFrame => FocusedFrame(MainFrame) ?? MainFrame;

		/// <summary>
		/// The frame whose document holds a focused element, children first.
		/// </summary>
		static WebFrame FocusedFrame(WebFrame frame)
		{
			foreach (var child in frame.ChildFrames)
				if (FocusedFrame(child) is WebFrame focused)
					return focused;
			return frame.document?.ActiveElement != null ? frame : null;
		}

		public WebResourceIdentifierRequest OnIdentifierForInitialRequest { get; set; }
		public WebResourceOnRequestSend OnSendRequest { get; set; }
		public event EventHandler<WebResourceReceivedResponseEventArgs> OnReceivedResponse;
		public event EventHandler<WebResourceReceivedContentLengthEventArgs> OnReceivedContentLength;
		public event EventHandler<WebResourceErrorEventArgs> OnFailedLoading;
		public event EventHandler<WebResourceCompletedEventArgs> OnFinishedLoading;
		public event EventHandler<WebFrameEventArgs> StartedProvisionalLoad;
		public event EventHandler<WebFrameEventArgs> CommitedLoad;
		public event EventHandler<WebFrameEventArgs> FinishedLoad;
		public event EventHandler<WebFrameEventArgs> WillCloseFrame;
		public event EventHandler<WebFrameErrorEventArgs> FailedLoadWithError;
		public event EventHandler<WebFrameJavaScriptContextEventArgs> DidCreateJavaScriptContext;
		public event EventHandler<WebFrameTitleEventArgs> ReceivedTitle;

		public WebPolicyDelegate PolicyDelegate { get; set; }
		public WebUIDelegate UIDelegate { get; set; }
		public NSObject EditingDelegate { get; set; }
		/// <summary>
		/// Stored only: nothing here calls it or starts a download, unlike WebKit, which hands
		/// downloads to this delegate.
		/// </summary>
		public NSObject DownloadDelegate { get; set; }
		public NSObject ResourceLoadDelegate { get; set; }

		public WebPreferences Preferences { get; } = new WebPreferences();

		public NSUndoManager UndoManager { get; } = new NSUndoManager();

		public bool Editable { get; set; }

		public bool ContinuousSpellCheckingEnabled { get; set; }

		internal int loads;

		public bool IsLoading => loads > 0;

		public DomDocument MainFrameDocument => MainFrame.DomDocument;

		public string MainFrameUrl => MainFrame.DataSource?.Request.Url.AbsoluteString;

		public string MainFrameTitle => MainFrame.document?.Title;

		public WebScriptObject WindowScriptObject => MainFrame.WindowObject;

		public DomRange SelectedDomRange { get; private set; }

		/// <summary>
		/// Only stores the range and ignores the affinity; the selection inside the page is left as
		/// it is, unlike WebKit, which selects the range in the document.
		/// </summary>
		[Export("setSelectedDOMRange:affinity:")]
		public void SetSelectedDomRange(DomRange range, NSSelectionAffinity affinity) => SelectedDomRange = range;

		public string StringByEvaluatingJavaScriptFromString(string script)
		{
			var result = WindowScriptObject?.EvaluateWebScript(script);
			return result == null || result is WebUndefined ? "" : result.ToString();
		}

		public bool CanGoBack() => historyIndex > 0;

		public bool CanGoForward() => historyIndex < history.Count - 1;

		public void GoBack() => GoTo(historyIndex - 1, WebNavigationType.BackForward);

		public void GoForward() => GoTo(historyIndex + 1, WebNavigationType.BackForward);

		public void Reload(NSObject sender) => GoTo(historyIndex, WebNavigationType.Reload);

		/// <summary>
		/// The same load as Reload here, unlike WebKit, which reloads revalidating with the server
		/// rather than trusting cached copies.
		/// </summary>
		public void ReloadFromOrigin(NSObject sender) => Reload(sender);

		void GoTo(int index, WebNavigationType type)
		{
			if (index >= 0 && index < history.Count)
				MainFrame.Navigate(history[index].request, history[index].html, type, 0, () => historyIndex = index);
		}

		internal void AddToHistory(NSUrlRequest request, string html)
		{
			history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
			history.Add((request, html));
			historyIndex = history.Count - 1;
		}

		public void StopLoading(NSObject sender) => MainFrame.Stop();

		public void Cut(NSObject sender)
		{
		}

		public void Copy(NSObject sender)
		{
		}

		public void Paste(NSObject sender)
		{
		}

		public void Delete(NSObject sender)
		{
		}

		/// <summary>
		/// Find is not rebuilt: nothing is found.
		/// </summary>
		public bool Search(string text, bool forward, bool caseSensitive, bool wrap) => false;

		public void CheckSpelling(NSObject sender)
		{
		}

		/// <summary>
		/// A key's command goes to the editing delegate first; WebKit's own editing is not rebuilt.
		/// </summary>
		public void DoCommandBySelector(Selector selector)
		{
			if (EditingDelegate != null)
				Runtime.Send(EditingDelegate, "webView:doCommandBySelector:", false, this, selector);
		}

		/// <summary>
		/// The menu for a right click. With no layout here, the element hit is the page's focused
		/// element.
		/// </summary>
		public NSMenuItem[] MenuForEvent(NSEvent theEvent)
		{
			var frame = SelectedFrame;
			if (frame.document == null)
				return null;
			var element = frame.document.ActiveElement ?? frame.document.Body;
			var node = (INode)element;
			var info = new NSDictionary();
			info["WebElementFrame"] = frame;
			info["WebElementDOMNode"] = DomNode.Wrap(node, frame);
			info["WebElementIsSelected"] = NSNumber.FromBoolean(SelectedDomRange != null && !SelectedDomRange.range.IsCollapsed);
			var link = element?.Closest("a[href]");
			if (link != null)
				info["WebElementLinkURL"] = new NSUrl(((AngleSharp.Html.Dom.IHtmlAnchorElement)link).Href);
			if (element is AngleSharp.Html.Dom.IHtmlImageElement image)
			{
				// A plain NSObject here, where WebKit puts the image itself, an NSImage, under
				// this key.
				info["WebElementImage"] = new NSObject();
				info["WebElementImageURL"] = new NSUrl(image.Source);
			}
			// Empty here, where WebKit passes its own default items (such as Copy or Open Link)
			// for the delegate to change or return.
			var items = new NSMenuItem[0];
			return UIDelegate == null ? items : UIDelegate.UIGetContextMenuItems(this, info, items);
		}

		internal void RaiseStartedProvisionalLoad(WebFrame frame) => StartedProvisionalLoad?.Invoke(this, new WebFrameEventArgs(frame));
		internal void RaiseCommitedLoad(WebFrame frame) => CommitedLoad?.Invoke(this, new WebFrameEventArgs(frame));
		internal void RaiseFinishedLoad(WebFrame frame) => FinishedLoad?.Invoke(this, new WebFrameEventArgs(frame));
		internal void RaiseWillCloseFrame(WebFrame frame) => WillCloseFrame?.Invoke(this, new WebFrameEventArgs(frame));
		internal void RaiseFailedLoad(WebFrame frame, NSError error) => FailedLoadWithError?.Invoke(this, new WebFrameErrorEventArgs(error, frame));
		internal void RaiseDidCreateJavaScriptContext(WebFrame frame) => DidCreateJavaScriptContext?.Invoke(this, new WebFrameJavaScriptContextEventArgs(frame));
		internal void RaiseReceivedTitle(WebFrame frame, string title) => ReceivedTitle?.Invoke(this, new WebFrameTitleEventArgs(title, frame));
		internal void RaiseReceivedResponse(WebResourceReceivedResponseEventArgs e) => OnReceivedResponse?.Invoke(this, e);
		internal void RaiseReceivedContentLength(WebResourceReceivedContentLengthEventArgs e) => OnReceivedContentLength?.Invoke(this, e);
		internal void RaiseFailedLoading(WebResourceErrorEventArgs e) => OnFailedLoading?.Invoke(this, e);
		internal void RaiseFinishedLoading(WebResourceCompletedEventArgs e) => OnFinishedLoading?.Invoke(this, e);
	}

	public class WebPreferences : NSObject
	{
		public int DefaultFontSize { get; set; } = 16;
		public int DefaultFixedFontSize { get; set; } = 13;
		public string StandardFontFamily { get; set; } = "Times";
		public string FixedFontFamily { get; set; } = "Courier";
		public string DefaultTextEncodingName { get; set; } = "ISO-8859-1";
		public bool ShouldPrintBackgrounds { get; set; }
	}

	public class WebUndefined : NSObject
	{
		public static WebUndefined Undefined { get; } = new WebUndefined();

		public override string ToString() => "undefined";
	}

	public class WebPolicyDelegate : NSObject
	{
		public virtual void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken) => DecideUse(decisionToken);

		public virtual void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken) => DecideUse(decisionToken);

		public static void DecideUse(NSObject decisionToken) => Runtime.Send(decisionToken, "use", false);

		public static void DecideIgnore(NSObject decisionToken) => Runtime.Send(decisionToken, "ignore", false);
	}

	/// <summary>
	/// The decision token: "use" goes on with the navigation.
	/// </summary>
	class WebPolicyDecisionListener : NSObject
	{
		readonly Action use;

		internal WebPolicyDecisionListener(Action use)
		{
			this.use = use;
		}

		[Export("use")]
		void Use() => use();

		[Export("ignore")]
		void Ignore()
		{
		}
	}

	public class WebUIDelegate : NSObject
	{
		public virtual NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems) => defaultMenuItems;
	}
}
