using System;

using AppKit;
using Foundation;
using WebKit;
using CoreGraphics;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Provides information about the context menu state.
    /// </summary>
    public sealed class CefContextMenuParams : IDisposable
    {
        /// <summary>
        /// Mouse position, modifier keys and selection are captured here. They describe the moment
        /// the menu was built, not the moment a property is read.
        /// </summary>
        internal CefContextMenuParams(WebView webView, CefFrame frame, NSDictionary forElement)
        {
            this.webView = webView;
            this.frame = frame;
            this.forElement = forElement;
            // The mouse location is converted from window coordinates into the web view, so X and Y
            // are relative to the view's origin.
            this.location = webView.ConvertPointFromView(webView.Window.MouseLocationOutsideOfEventStream, null);
            this.modifiers = NSEvent.CurrentModifierFlags;
            // ContextMenuType, IsEditable and EditState all dereference node, so this entry must
            // hold a DomNode.
            this.node = (DomNode)forElement[(NSString)WebElementDOMNodeKey];
            NSObject selected;
            // A missing key or a non-NSNumber value counts as not selected.
            this.isSelected = forElement.TryGetValue((NSString)WebElementIsSelectedKey, out selected) && selected is NSNumber n ? n.BoolValue : false;
        }

        internal WebView webView;
        internal CefFrame frame;
        internal NSDictionary forElement;
        internal CGPoint location;
        internal NSEventModifierMask modifiers;
        internal DomNode node;
        const string WebElementFrameKey = "WebElementFrame";
        const string WebElementImageKey = "WebElementImage";
        const string WebElementDOMNodeKey = "WebElementDOMNode";
        const string WebElementLinkURLKey = "WebElementLinkURL";
        const string WebElementIsSelectedKey = "WebElementIsSelected";
        const string WebElementImageURLKey = "WebElementImageURL";

        /// <summary>
        /// Returns the X coordinate of the mouse where the context menu was invoked.
        /// Coords are relative to the associated RenderView's origin.
        /// </summary>
        public int X
        {
            get { return (int)Math.Round(location.X); }
        }

        /// <summary>
        /// Returns the Y coordinate of the mouse where the context menu was invoked.
        /// Coords are relative to the associated RenderView's origin.
        /// </summary>
        public int Y
        {
            get { return (int)Math.Round(location.Y); }
        }

        /// <summary>
        /// Returns flags representing the type of node that the context menu was
        /// invoked on.
        /// </summary>
        public CefContextMenuTypeFlags ContextMenuType
        {
            get
            {
                // Page is always set, and the other flags are added on top of it.
                var result = CefContextMenuTypeFlags.Page;

                if (node.IsContentEditable && webView.Editable)
                    result |= CefContextMenuTypeFlags.Editable;

                if (forElement.ContainsKey((NSString)WebElementLinkURLKey))
                    result |= CefContextMenuTypeFlags.Link;

                // Every frame other than the top-level frame adds Frame.
                if (!frame.IsMain)
                    result |= CefContextMenuTypeFlags.Frame;

                if (isSelected)
                    result |= CefContextMenuTypeFlags.Selection;

                return result;
            }
        }

        /// <summary>
        /// Returns the URL of the link, if any, that encloses the node that the context
        /// menu was invoked on.
        /// </summary>
        public string LinkUrl
        {
            get
            {
                NSObject nurl;
                // Returns the string form of whatever object is stored under the link key, or null
                // when the key is absent.
                return forElement.TryGetValue((NSString)WebElementLinkURLKey, out nurl) ? (nurl as NSObject)?.ToString() : null;
            }
        }

        /// <summary>
        /// Returns the link URL, if any, to be used ONLY for "copy link address".  We
        /// don't validate this field in the frontend process.
        /// </summary>
        public string UnfilteredLinkUrl
        {
            // Returns the same value as LinkUrl, because no separate unfiltered value is kept.
            get { return LinkUrl; }
        }

        /// <summary>
        /// Returns the source URL, if any, for the element that the context menu was
        /// invoked on. Example of elements with source URLs are img, audio, and video.
        /// </summary>
        public string SourceUrl
        {
            get
            {
                NSObject nurl;
                return forElement.TryGetValue((NSString)WebElementImageURLKey, out nurl) ? (nurl as NSObject)?.ToString() : null;
            }
        }

        /// <summary>
        /// Returns true if the context menu was invoked on an image which has non-empty
        /// contents.
        /// </summary>
        public bool HasImageContents
        {
            // Only the presence of the image entry is checked, not its contents.
            get { return forElement.ContainsKey((NSString)WebElementImageKey); }
        }

        /// <summary>
        /// Returns the URL of the top level page that the context menu was invoked on.
        /// </summary>
        public string PageUrl
        {
            get { return webView.MainFrameUrl; }
        }

        /// <summary>
        /// Returns the URL of the subframe that the context menu was invoked on.
        /// </summary>
        public string FrameUrl
        {
            get { return frame.Url; }
        }

        /// <summary>
        ///  Returns the character encoding of the subframe that the context menu was
        ///  invoked on.
        /// </summary>
        public string FrameCharset
        {
            // This reads the clicked frame's data source. It falls back to "UTF-8" when there is no
            // data source or no encoding name.
            get { return frame.frame.DataSource?.TextEncodingName ?? "UTF-8"; }
        }

        /// <summary>
        /// Returns the type of context node that the context menu was invoked on.
        /// </summary>
        public CefContextMenuMediaType MediaType
        {
            get
            {
                // Images are the only media recognised. Everything else reports None.
                if (HasImageContents)
                    return CefContextMenuMediaType.Image;
                return CefContextMenuMediaType.None;
            }
        }

        /// <summary>
        /// Returns flags representing the actions supported by the media element, if any,
        /// that the context menu was invoked on.
        /// </summary>
        public CefContextMenuMediaStateFlags MediaState
        {
            get { return CefContextMenuMediaStateFlags.None; }
        }

        /// <summary>
        /// Returns the text of the selection, if any, that the context menu was
        /// invoked on.
        /// </summary>
        public string SelectionText
        {
            get { return webView.SelectedDomRange?.Text; }
        }

        /// <summary>
        /// Returns the text of a misspelled word, is any, that the context menu was
        /// invoked on.
        /// </summary>
        public string GetMisspelledWord()
        {
            // Spelling data is not gathered, so this is always empty.
            return string.Empty;
        }

        /// <summary>
        /// Returns the spell check suggestions for the misspelled word, if there is one.
        /// </summary>
        public string[] GetDictionarySuggestions()
        {
            var suggestions = new string[0];
            return suggestions;
        }

        /// <summary>
        /// Returns true if the context menu was invoked on an editable node.
        /// </summary>
        public bool IsEditable
        {
            get { return webView.Editable && node.IsContentEditable; }
        }

        /// <summary>
        /// Returns true if the context menu was invoked on an editable node where
        /// spell-check is enabled.
        /// </summary>
        public bool IsSpellCheckEnabled
        {
            get { return IsEditable && webView.ContinuousSpellCheckingEnabled; }
        }

        /// <summary>
        /// Returns flags representing the actions supported by the editable node, if any,
        /// that the context menu was invoked on.
        /// </summary>
        public CefContextMenuEditStateFlags EditState
        {
            get
            {
                var result = CefContextMenuEditStateFlags.None;
                // Cut, paste and delete require both the node and the web view to be editable.
                if (node.IsContentEditable && webView.Editable)
                    result |= CefContextMenuEditStateFlags.CanCut | CefContextMenuEditStateFlags.CanPaste | CefContextMenuEditStateFlags.CanDelete;
                // Copy depends only on the selection state captured at construction.
                if (isSelected)
                    result |= CefContextMenuEditStateFlags.CanCopy;
                // Select all is always offered.
                result |= CefContextMenuEditStateFlags.CanSelectAll;
                // Undo and redo reflect the undo manager when this property is read, unlike the
                // values captured at construction.
                if (webView.UndoManager.CanUndo)
                    result |= CefContextMenuEditStateFlags.CanUndo;
                if (webView.UndoManager.CanRedo)
                    result |= CefContextMenuEditStateFlags.CanRedo;
                return result;
            }
        }

        internal bool isSelected = false;

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Disposal only sets the flag. Nothing is released.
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
    }
}
