/*
 * Turns an embedded CEF browser into a WinForms HTML editor. On each main-frame load it suspends
 * modify notifications, injects three embedded editor scripts with their settings, places the
 * caret and any text typed early, then resumes. Later actions build JavaScript strings and run
 * them in the page. Queries read results through EvaluateJavaScript callbacks, which hand dialogs
 * and events to the control's thread with BeginInvoke. Named page callbacks become .NET events,
 * link tooltips and paint-format application. Keyboard shortcuts, window messages, clipboard and
 * drag-drop are caught on the .NET side and routed to the same script helpers.
 */
using MailClient.Collections;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls.CefWebBrowserEx;
using MailClient.HtmlConversion;
using MailClient.HtmlOperations;
using MailClient.Utils.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using HtmlEditorControl.Resources;
using MailClient.UI;
using WinApi;
using MessageBox = MailClient.Common.UI.MessageBox;

namespace HtmlEditorControl
{
	public class HtmlEditorBrowser : CefWebBrowserEx
	{
		/// <summary>
		/// Field defaults set here match the DefaultValue attributes on the properties. The two
		/// event hooks tie main-frame load starts and page callbacks to this instance.
		/// </summary>
		public HtmlEditorBrowser()
		{
			this.SetAppearance();
			this.toolTipLink = new ToolTip();
			// Presets are added largest first, and both loops in GetImageAttributes scan them in
			// that order, so the biggest matching preset wins.
			this.imageSizes = new Dictionary<ImageSize, Size> { { ImageSize.Large, new Size(1024, 768) }, { ImageSize.Medium, new Size(640, 480) }, { ImageSize.Small, new Size(320, 240) } };
			this.TransparentSelectionStyleName = "transparentSelection";
			this.TableDesignStyleName = "tableDesign";
			// CSS that gives every cell of a table carrying the design class a dashed border.
			// OnDocumentChange inserts it into the page on first load.
			this.tableStyle = "table." + this.TableDesignStyleName + " td, table." + this.TableDesignStyleName + " th { border: 1px dashed #BFBFBF; }";
			this.showLinkToolTip = this.autoDetectURL = this.shortcutsEnabled = this.ShortcutsFormattingEnabled = true;
			this.defaultImageInsertSize = ImageSize.Small;
			this.LoadStarted += WebBrowser_LoadStarted;
			this.JsFunctionCallback += webBrowser_JsFunctionCallback;
		}

		/// <summary>
		/// Returns the control itself, so WebBrowser.X and X reach the same browser.
		/// </summary>
		public CefWebBrowserEx WebBrowser { get { return this; } }

		[DefaultValue(true)]
		public bool ShowLinkToolTip
		{
			get { return showLinkToolTip; }
			set { showLinkToolTip = value; }
		}

		[DefaultValue(false)]
		public bool CapitalizeFirstLetter
		{
			get { return this.capitalizeFirstLetter; }
			set
			{
				this.capitalizeFirstLetter = value;

				// Before a browser exists the value is only stored. OnDocumentChange pushes it to
				// the page through refreshKeyPressEvents once the document loads.
				if (this.Browser != null)
					this.refreshKeyPressEvents();
			}
		}

		[DefaultValue(true)]
		public bool AutoDetectURL
		{
			get { return this.autoDetectURL; }
			set
			{
				// Only a real change is pushed to the page.
				if (this.autoDetectURL != value)
				{
					this.autoDetectURL = value;

					if (this.Browser != null)
						this.refreshKeyPressEvents();
				}
			}
		}

		[DefaultValue(false)] 
		public bool ReadOnly
		{
			get { return this.readOnly; }
			set
			{
				this.readOnly = value;

				// The value is applied at once when the browser exists, and again on each load by
				// OnDocumentChange.
				if (this.Browser != null)
					refreshContentEditable();
			}
		}

		[DefaultValue(true)]
		public bool ShortcutsEnabled
		{
			get { return this.shortcutsEnabled; }
			set { this.shortcutsEnabled = value; }
		}

		[DefaultValue(true)]
		public bool ShortcutsFormattingEnabled { get; set; }

		[DefaultValue(ImageSize.Small)]
		public ImageSize DefaultImageInsertSize
		{
			get { return defaultImageInsertSize; }
			set { defaultImageInsertSize = value; }
		}

		[DefaultValue(false)]
		public bool InsertImagesAsBase64Encoded { get; set; }

		/// <summary>
		/// Raised first by Paste. A handler picks Mode: Cancel, User (supplying PasteHtml itself)
		/// or a system mode, where SystemNoFormat skips clipboard HTML.
		/// </summary>
		public event EventHandler<PasteNeededEventArgs> PasteNeeded;
		public event EventHandler<PasteEventArgs> BeforePaste;
		/// <summary>
		/// Raised through BeginInvoke when the page reports textModified.
		/// </summary>
		public event EventHandler Modified;
		public event EventHandler SelectionChanged;
		public event EventHandler PaintFormatCancelled;
		public event EventHandler TextFormatChanged;
		public event EventHandler<LinkUrlNeededEventArgs> LinkUrlNeeded;

		protected virtual void OnTextFormatChanged(EventArgs e)
		{
			if (this.TextFormatChanged != null)
				this.TextFormatChanged(this, e);
		}

		protected virtual void OnLinkUrlNeeded(LinkUrlNeededEventArgs e)
		{
			if (this.LinkUrlNeeded != null)
				this.LinkUrlNeeded(this, e);
		}

		/// <summary>
		/// The browser uses an HtmlEditorCefClient bound to this control instead of the base
		/// client.
		/// </summary>
		protected override CefWebClient CreateWebClient()
		{
			return new HtmlEditorCefClient(this);
		}

		/// <summary>
		/// Registers the page callbacks that webBrowser_JsFunctionCallback dispatches on by name.
		/// The link callbacks also ask for the link's innerHTML and innerText. Only the first-load
		/// path of OnDocumentChange calls this.
		/// </summary>
		private void assignJSCallbacks()
		{
			RegisterFunctionCallback("selectionChange");
			RegisterFunctionCallback("textModified");
			RegisterFunctionCallback("linkMouseEnter", "innerHTML", "innerText");
			RegisterFunctionCallback("linkMouseLeave");
			RegisterFunctionCallback("linkClick", "innerHTML", "innerText");
			RegisterFunctionCallback("windowScroll");
			RegisterFunctionCallback("mouseUp");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.toolTipLink.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Every CR, LF or CRLF becomes one CRLF. "a\rb\r\nc" first becomes "a\rb\nc", then
		/// "a\nb\nc" and "a\r\nb\r\nc". Null and empty strings come back unchanged.
		/// </summary>
		private static string unifyNewLines(string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;

			return str.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
		}

		/// <summary>
		/// Escapes HTML special characters, then passes the result through the base class's space
		/// handling. Paste and PastePlain use it so that plain clipboard text can be inserted
		/// through the HTML path.
		/// </summary>
		public static string HtmlEscapePlain(string str)
		{
			string result = HtmlConversion.HtmlConversion.HtmlEscape(str);
			return CefWebBrowserEx.ReplaceMultipleSpaces(result);
		}

		public static bool IsSvgImage(string path)
		{
			// Compares the lowercased extension, so "logo.SVG" gives ".svg" and returns true.
			return Path.GetExtension(path).ToLower() == ".svg";
		}

		public void SetCaretOnStart()
		{
			// Collapses the selection to offset 0 of body, which puts the caret before the first
			// child. Nothing happens while the page has no body.
			string code = @"
				if (document.body)
				{
					var range = document.createRange(); 
					var selection = document.getSelection();
					range.setStart(document.body, 0); 
					range.setEnd(document.body, 0); 
					selection.removeAllRanges(); 
					selection.addRange(range);
				}";

			this.WebBrowser.ExecuteJavaScript(code);
		}

		/// <summary>
		/// Gives the callback the tag name of the element that holds the start of the first
		/// selection range, or an empty string when there is no range or no parent.
		/// </summary>
		public void GetPasteContext(CefWebBrowserEx.HtmlCallback callback)
		{
			string script =
				"var selection = document.getSelection(); " +
				"if (selection.rangeCount > 0 && selection.getRangeAt(0).startContainer.parentNode) " +
				"selection.getRangeAt(0).startContainer.parentNode.tagName; else \"\";";

			EvaluateJavaScript(script, (message) =>
			{
				using (var args = message.Arguments)
				{
					callback(args.GetString(0));
				}
			});
		}

		/// <summary>
		/// One script returns a 13-entry array: font name, legacy size, bold, italic, underline,
		/// computed font-size, alignment, image flag, strikethrough, subscript, superscript, LTR,
		/// RTL. The callback reads the entries by these positions, so both sides must change
		/// together.
		/// </summary>
		public void GetFontAttributes(FontAttributesCallback callback)
		{
			string script = @"
				var arr = new Array();

				var selection = document.getSelection();
				var focusNode = selection.focusNode;
				var anchorNode = selection.anchorNode;

				var node = focusNode;
				if (node && node.nodeType != Node.ELEMENT_NODE)	// take the parent element if this is text node
					node = node.parentNode;


				var boldCommands = typeof(countCommands) != 'undefined' ? countCommands('bold') : 0;
				var italicCommands = typeof(countCommands) != 'undefined' ? countCommands('italic') : 0;
				var underlineCommands = typeof(countCommands) != 'undefined' ? countCommands('underline') : 0;
				var strikethroughCommands = typeof(countCommands) != 'undefined' ? countCommands('strikethrough') : 0;

				var fontName = document.queryCommandValue('fontName');

				if (typeof(trim) !== 'undefined')
					arr.push(trim(fontName, '\""'));
				else
					arr.push(fontName);
				arr.push(document.queryCommandValue('fontsize'));
				arr.push(document.queryCommandState('bold') ? boldCommands % 2 == 0 : boldCommands % 2 == 1);
				arr.push(document.queryCommandState('italic') ? italicCommands % 2 == 0 : italicCommands % 2 == 1);
				arr.push(document.queryCommandState('underline') ? underlineCommands % 2 == 0 : underlineCommands % 2 == 1);
				arr.push(node != null ? window.getComputedStyle(node).getPropertyValue('font-size') : null);
				arr.push(typeof(getAlignment) != 'undefined' ? getAlignment() : '');
				arr.push(typeof(getImage) != 'undefined' ? getImage() != null : false);
				arr.push(document.queryCommandState('strikethrough') ? strikethroughCommands % 2 == 0 : strikethroughCommands % 2 == 1);
				arr.push(document.queryCommandState('subscript'));
				arr.push(document.queryCommandState('superscript'));
				arr.push(typeof(isLtr) != 'undefined' ? isLtr() : '');
				arr.push(typeof(isRtl) != 'undefined' ? isRtl() : '');

				// return
				arr;";

			// Optional page helpers such as countCommands, getAlignment and getImage are tested
			// with typeof, so the array keeps its full length before the editor scripts exist. A
			// style flag is true when the command state is true with an even count, or false with
			// an odd count.
			EvaluateJavaScript(script, (message) =>
			{
				using (CefListValue args = message.Arguments)
				{
					using (CefListValue arrayList = args.GetList(0))
					{
						bool imageSelected = arrayList.GetBool(7);

						string name = arrayList.GetString(0) ?? string.Empty;
						string size = arrayList.GetString(1) ?? string.Empty;
						// When an image is selected, every style flag is reported as false
						// whatever the page state.
						bool bold = !imageSelected && arrayList.GetBool(2);
						bool italic = !imageSelected && arrayList.GetBool(3);
						bool underline = !imageSelected && arrayList.GetBool(4);
						string fontSize = arrayList.GetString(5) ?? string.Empty;
						GraphicsUnit fontSizeUnit = GraphicsUnit.Point;
						bool strikethrough = !imageSelected && arrayList.GetBool(8);
						bool subscript = !imageSelected && arrayList.GetBool(9);
						bool superscript = !imageSelected && arrayList.GetBool(10);

						float realSize = 0;
						// Only px and pt suffixes are parsed. "13.5px" gives 13.5 in Pixel units
						// and "12pt" gives 12 in Point units. Any other value, such as "1em",
						// leaves realSize at 0 with the unit Point. The invariant culture keeps
						// '.' as the decimal separator.
						if (!string.IsNullOrEmpty(fontSize))
						{
							if (fontSize.EndsWith("px", StringComparison.InvariantCultureIgnoreCase))
							{
								fontSize = fontSize.Substring(0, fontSize.Length - 2).Trim();
								float.TryParse(
									fontSize,
									NumberStyles.Float,
									CultureInfo.InvariantCulture.NumberFormat,
									out realSize);

								fontSizeUnit = GraphicsUnit.Pixel;
							}
							else if (fontSize.EndsWith("pt", StringComparison.InvariantCultureIgnoreCase))
							{
								fontSize = fontSize.Substring(0, fontSize.Length - 2).Trim();
								float.TryParse(
									fontSize,
									NumberStyles.Float,
									CultureInfo.InvariantCulture.NumberFormat,
									out realSize);

								fontSizeUnit = GraphicsUnit.Point;
							}
						}

						int fontSizeNumber = 0;
						// queryCommandValue('fontsize') returns the legacy 1 to 7 size as text. A
						// value that does not parse leaves 0.
						int.TryParse(size, out fontSizeNumber);

						// Strips a leading single-quoted family name, so 'Times New Roman', serif
						// becomes Times New Roman. A name made of two quotes has end 1 and stays
						// unchanged.
						if (name.Length > 0 && name[0] == '\'')
						{
							int end = name.IndexOf('\'', 1);
							if (end > 1)
							{
								name = name.Substring(1, end - 1);
							}
						}

						HtmlTextAlignment alignment = HtmlTextAlignment.Left;
						// Any alignment other than the three listed, including justifyLeft or an
						// empty string, maps to Left.
						switch (arrayList.GetString(6))
						{
							case "justifyRight":
								alignment = HtmlTextAlignment.Right;
								break;
							case "justifyCenter":
								alignment = HtmlTextAlignment.Center;
								break;
							case "justifyFull":
								alignment = HtmlTextAlignment.Justify;
								break;
						}

						bool isLtr = arrayList.GetBool(11);
						bool isRtl = arrayList.GetBool(12);

						HtmlTextDirection direction = HtmlTextDirection.Unspecified;
						// LTR is tested first, so if both flags were true the direction would be
						// LeftToRight.
						if (isLtr)
							direction = HtmlTextDirection.LeftToRight;
						else if (isRtl)
							direction = HtmlTextDirection.RightToLeft;

						callback(new HtmlFontProperty(name, (HtmlFontSize)fontSizeNumber, bold, italic, underline, strikethrough, subscript, superscript, realSize, fontSizeUnit, alignment, direction));
					}
				}
			});
		}

		public void GetFontColor(FontColorCallback callback)
		{
			// Two scripts run in one round trip. The first reads the foreground command value. The
			// second reads the background of the focus node's parent element and falls back one
			// level up when that background is fully transparent.
			EvaluateJavaScript(new string[]
				{ "document.queryCommandValue('ForeColor')", @"
					var selection = document.getSelection();
					var node = selection ? selection.focusNode : null; 
					if (node)
						node = node.parentNode;
					var ret = '';
					if (node && node.nodeType == Node.ELEMENT_NODE)
					{
						ret = getComputedStyle(node).getPropertyValue('background-color');
						if (ret == 'rgba(0, 0, 0, 0)' && node.parentNode && node.parentNode.nodeType == Node.ELEMENT_NODE)
							ret = getComputedStyle(node.parentNode).getPropertyValue('background-color');
					}
					ret;"
				},
				(message) =>
				{
					using (CefListValue args = message.Arguments)
					{
						// An empty or unparsable text colour is reported as black. The background
						// colour is passed on as parsed, so it can be empty.
						Color textClr = GetColorFromString(args.GetString(0));
						if (textClr.IsEmpty)
							textClr = Color.Black;

						Color backClr = CefWebBrowserEx.GetColorFromString(args.GetString(1));

						callback(textClr, backClr);
					}
				});
		}

		/// <summary>
		/// Three scripts run in one round trip: whether the caret is in a table, the word around
		/// the caret, and the caret's offset inside that word.
		/// </summary>
		public void GetSelectionAttributes(SelectionAttributesCallback callback)
		{
			string script = @"typeof(getTable) !== 'undefined' ? getTable() != null : false;";

			string currentWordScript = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						selection.modify('move', 'backward', 'word');
						selection.modify('extend', 'forward', 'word');
					
						var word = selection.toString().trim();

						selection.removeAllRanges();
						selection.addRange(originalRange);

						word;
					}";

			string positionInsideWordScript = @"	
					var selection = document.getSelection();
					if (selection.rangeCount > 0)
					{
						var originalRange = selection.getRangeAt(0);
					
						// determine the position inside the current word
						selection.modify('extend', 'backward', 'word');
						var position = 0;
						if (selection.toString())
							position = selection.toString().length;

						selection.removeAllRanges();
						selection.addRange(originalRange);

						position;
					}";

			// The word scripts move the selection with modify and then restore the saved range, so
			// the user's selection is unchanged afterwards. Example: a caret after "hel" in
			// "hello" gives CurrentWord "hello" and PositionInsideWord 3.
			EvaluateJavaScript(
				new[]
				{
					script,
					currentWordScript,
					positionInsideWordScript
				},
				(message) =>
				{
					using (var args = message.Arguments)
					{
						callback(new HtmlSelectionProperty
						{
							TableSelected = args.GetBool(0),
							CurrentWord = args.GetString(1) ?? string.Empty,
							PositionInsideWord = args.GetInt(2)
						});
					}
				});
		}

		public void GetImageAttributes(ImageAttributesCallback callback)
		{
			string script = @"
				var image = getImage();
				var arr = new Array();
				if (image)
				{
					arr.push(image && image.hasAttribute('width'));
					arr.push(image && image.hasAttribute('height'));
					arr.push(image ? image.width : -1);
					arr.push(image ? image.height : -1);
					arr.push(image ? image.naturalWidth : -1);
					arr.push(image ? image.naturalHeight : -1);
					arr.push(image ? image.src : '');
					arr.push(image ? image.alt : '');
				}

				// return
				arr;";

			EvaluateJavaScript(script, (message) =>
			{
				using (CefListValue args = message.Arguments)
				{
					using (CefListValue arrayList = args.GetList(0))
					{
						bool widthSet = arrayList.GetBool(0);
						bool heightSet = arrayList.GetBool(1);
						int sizeWidth = arrayList.GetInt(2);
						int sizeHeight = arrayList.GetInt(3);
						int width = arrayList.GetInt(4);
						int height = arrayList.GetInt(5);
						string url = arrayList.GetString(6);
						string altText = arrayList.GetString(7);

						// Size describes how the image is displayed: Default when neither a width
						// nor a height attribute is set, otherwise a preset or Custom.
						ImageSize size = ImageSize.Custom;
						if (!widthSet && !heightSet)
							size = ImageSize.Default;

						ImageSize realSize = ImageSize.Custom;
						// A preset matches when one displayed side equals the preset exactly and
						// the other side fits within it, which is how aspect-scaled inserts are
						// recognised. The first match in dictionary order is taken. An image without
						// size attributes stays Default.
						if (size != ImageSize.Default)
						{
							foreach (KeyValuePair<ImageSize, Size> pair in imageSizes)
							{
								// Example: a displayed 640x427 image fails Large, then matches
								// Medium because its width is exactly 640 and 427 is at most 480.
								if ((sizeWidth == pair.Value.Width && sizeHeight <= pair.Value.Height) || (sizeHeight == pair.Value.Height && sizeWidth <= pair.Value.Width))
								{
									size = pair.Key;
									break;
								}
							}
						}

						// realSize classifies the natural size by the first preset, largest first,
						// that either side reaches. 2000x1500 gives Large. 500x300 gives Small,
						// since 500 is at least 320. 200x100 matches nothing and stays Custom.
						foreach (KeyValuePair<ImageSize, Size> pair in imageSizes)
						{
							if (width >= pair.Value.Width || height >= pair.Value.Height)
							{
								realSize = pair.Key;
								break;
							}
						}

						callback(new HtmlImageProperty(size, new Size(sizeWidth, sizeHeight), new Size(width, height), realSize, url, altText));
					}
				}
			});
		}

		/// <summary>
		/// Passes back getListType's result, or null while the editor scripts are not in the page.
		/// </summary>
		public void GetListAttributes(CefWebBrowserEx.HtmlCallback callback)
		{
			EvaluateJavaScript("typeof(getListType) != 'undefined' ? getListType() : null", (message) =>
			{
				using (CefListValue args = message.Arguments)
				{
					callback(args.GetString(0));
				}
			});
		}

		/// <summary>
		/// Suspend and resume nest through a counter, and only the first suspend and the matching
		/// last resume change the flags. Suspend, suspend, resume leaves events off; a second
		/// resume turns them back on.
		/// </summary>
		public void SuspendModifyEvents(CefFrame frame)
		{
			if (this.suspendModifyCounter == 0)
			{
				this.allowModifyEvent = false;

				string script = "allowModify = false; ";

				WebBrowser.ExecuteJavaScript(script, frame);
			}

			this.suspendModifyCounter++;
		}

		/// <summary>
		/// Each call must pair with an earlier SuspendModifyEvents. An unpaired call takes the
		/// counter below zero, and the next suspend then only brings it back to zero without
		/// reaching the page.
		/// </summary>
		public void ResumeModifyEvents(CefFrame frame)
		{
			this.suspendModifyCounter--;
			if (this.suspendModifyCounter == 0)
			{
				this.allowModifyEvent = true;

				string script = "allowModify = true; ";

				WebBrowser.ExecuteJavaScript(script, frame);
			}
		}

		private void refreshContentEditable()
		{
			((CefWebBrowser)WebBrowser).Editable = !this.readOnly;
		}

		private void refreshKeyPressEvents()
		{
			// Pushes both key-press settings into page globals. bool.ToString gives "True", so
			// ToLower is needed to get a JS literal.
			string script = String.Format(
				"allowLinksDetect = {0}; capitalizeFirstLetter = {1}; ",
				autoDetectURL.ToString().ToLower(),
				capitalizeFirstLetter.ToString().ToLower());

			WebBrowser.ExecuteJavaScript(script);
		}

		/// <summary>
		/// Dispatches page callbacks by the name in the first argument. For link events the code
		/// reads the link rectangle from a dictionary at index 3 and the href at index 4. Work that
		/// touches WinForms objects or raises .NET events goes through BeginInvoke.
		/// </summary>
		private void webBrowser_JsFunctionCallback(CefProcessMessage message, CefFrame frame)
		{
			using (CefListValue args = message.Arguments)
			{
				string msg = args.GetString(0);

				if (msg == "selectionChange")
				{
					if (this.SelectionChanged != null)
						this.SelectionChanged(this, EventArgs.Empty);
				}
				else if (msg == "linkMouseEnter")
				{
					string href = args.GetString(4);
					if (String.IsNullOrEmpty(href) || !showLinkToolTip)
						return;

					Rectangle linkRect;

					using (var dictionary = args.GetDictionary(3))
					{
						linkRect = getRectFromJSRect(dictionary);
					}

					BeginInvoke(new MethodInvoker(() =>
					{
						// Holding the command modifier suppresses the tooltip, because with that
						// modifier a click follows the link.
						if (ModifierKeys == commandModifier)
							return;

						try
						{
							// A malformed escape leaves href as it was received.
							href = Uri.UnescapeDataString(href);
						}
						catch (UriFormatException)
						{ }

						LinkUrlNeededEventArgs e = new LinkUrlNeededEventArgs(href);
						// LinkUrlNeeded handlers may replace the URL that is shown.
						OnLinkUrlNeeded(e);

						href = e.Url;

						// Long URLs are cut to 128 characters plus an ellipsis.
						if (href.Length > 128)
							href = href.Substring(0, 128) + "…";

						string linkToolTipFormatString = Resources.htmleditorcontrol_base.CtrlClickToFollowLink;
						// On Mac the hint text names Shift instead of Ctrl.
						if (this.IsRunningOnMac())
							linkToolTipFormatString = linkToolTipFormatString.Replace("Ctrl+", "Shift+");
						// The tooltip sits under the link. After scaling for this control, X is
						// clamped to at least 0 and the bottom to at most the control height.
						toolTipLink.Show(String.Format("{0}\r\n{1}", href, linkToolTipFormatString), this,
							Math.Max(0, linkRect.X.Scale(this)), Math.Min(linkRect.Bottom.Scale(this), Height));
					}));
				}
				else if (msg == "linkMouseLeave")
				{
					BeginInvoke(new MethodInvoker(() =>
					{
						toolTipLink.Hide(this);
					}));
				}
				else if (msg == "linkClick")
				{
					string href = args.GetString(4);
					// Only a click with the command modifier and a non-empty href navigates. Load
					// sends this control's own browser to the link, which starts a new main-frame
					// load.
					if (ModifierKeys == commandModifier && !String.IsNullOrEmpty(href))
					{
						this.Load(href);
					}
				}
				else if (msg == "windowScroll")
				{
					BeginInvoke(new MethodInvoker(() =>
					{
						toolTipLink.Hide(this);
					}));
				}
				else if (msg == "mouseUp")
				{
					BeginInvoke(new MethodInvoker(() =>
					{
						if (this.formatPainting && paintFormatInfo != null)
						{
							// Paint format is one-shot. The snapshot is copied to a local first
							// because cancelPaintFormat below clears the field before the
							// asynchronous font callback runs. Style flags are toggled only where
							// they differ from the snapshot, since the Format methods toggle;
							// font, size and colours are set outright.
							TextFormatInfo info = paintFormatInfo;
							GetFontAttributes((HtmlFontProperty prop) =>
							{
								if (prop.Bold != info.FontStyle.Bold)
									this.FormatBold();
								if (prop.Italic != info.FontStyle.Italic)
									this.FormatItalic();
								if (prop.Underline != info.FontStyle.Underline)
									this.FormatUnderline();
								if (prop.Strikeout != info.FontStyle.Strikeout)
									this.FormatStrikeout();
								if (prop.Subscript != info.FontStyle.Subscript)
									this.FormatSubscript();
								if (prop.Superscript != info.FontStyle.Superscript)
									this.FormatSuperscript();
								this.SetFont(info.FontStyle.Name);
								// The size is rounded to one decimal: 13.3333 becomes 133.333
								// after multiplying by 10, 133 after rounding and 13.3 after the
								// division.
								this.SetFontSize(((int)Math.Round(info.FontStyle.RealSize * 10F) / 10F), info.FontStyle.RealSizeUnit);
								// An empty saved text colour is skipped. The highlight is always
								// applied, and SetHighlightColor turns an empty back colour into
								// transparent.
								if (!info.TextColor.IsEmpty)
									this.SetFontColor(info.TextColor);
								this.SetHighlightColor(info.BackColor);
							});
						}

						// Any mouse-up ends paint-format mode, whether or not a snapshot was
						// applied.
						this.cancelPaintFormat();
					}));
				}
				else if (msg == "textModified")
				{
					BeginInvoke(new MethodInvoker(() =>
					{
						if (Modified != null)
							Modified(this, EventArgs.Empty);
					}));
				}
			}
		}

		/// <summary>
		/// A load of the main frame suspends modify events. The resume is in OnDocumentChange's
		/// first-load path, which only the main frame's load reaches.
		/// </summary>
		private void WebBrowser_LoadStarted(object sender, LoadStartEventArgs e)
		{
			if (e.Frame.IsMain)
			{
				this.loaded = false;

				this.SuspendModifyEvents(e.Frame);
			}
		}

		/// <summary>
		/// Object-element changes only rebind link callbacks. Other changes on a loaded document go
		/// to the base, and a StartLoad also reapplies editability, key settings and page events.
		/// The first change after LoadStarted clears loaded runs the full setup below. Each path
		/// calls base.OnDocumentChange once.
		/// </summary>
		protected override void OnDocumentChange(DocumentChangeEventArgs e)
		{
			if (e.ChangeType != DocumentChangeType.ObjectElements)
			{
				if (this.loaded)
				{
					base.OnDocumentChange(e);

					if (e.ChangeType == DocumentChangeType.StartLoad)
					{
						refreshContentEditable();
						this.refreshKeyPressEvents();
						WebBrowser.ExecuteJavaScript("assignEvents()");
					}

					return;
				}

				// The setup runs in order. Callbacks are registered first. Next the three embedded
				// scripts are joined and followed by the global settings, and then come the style
				// and the editor flags. Modify events stay suspended until the caret and the
				// before-load text are placed.
				this.assignJSCallbacks();

				using (Stream resStream =
					Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_table.js"))

				using (StreamReader tableScriptReader = new StreamReader(resStream))
				using (Stream resStreamMain =
					Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_main.js"))

				using (StreamReader mainScriptReader = new StreamReader(resStreamMain))
				using (Stream resStreamImage =
					Assembly.GetExecutingAssembly().GetManifestResourceStream("HtmlEditorControl.HtmlEditorBrowser_image.js"))

				using (StreamReader imageScriptReader = new StreamReader(resStreamImage))
				{				
					string fontUnit = CommonUIUtils.UIFontUnit == GraphicsUnit.Pixel ? "px" : "pt";

					// allowModify is written from allowModifyEvent, which SuspendModifyEvents set
					// to false at load start. The link regex is embedded as a JS regex literal, so
					// its slashes are escaped. fontUnits follows the UI font unit.
					string code = tableScriptReader.ReadToEnd() + " " + mainScriptReader.ReadToEnd() + " " + imageScriptReader.ReadToEnd() + " " + @"
								transparentSelectionStyleName = '" + this.TransparentSelectionStyleName + "'; " + @"
								allowModify = " + this.allowModifyEvent.ToString().ToLower() + @";	
								dragDropSelectionId = '" + dragDropSelectionId + @"';
								tableDesignStyleName = '" + this.TableDesignStyleName + @"';
								RESIZE_BAR_CLASS = '" + tableResizeBarsClassName + @"';
								regex = /" + HtmlConversion.HtmlConversion.LinkOnlyRegularExpression.Replace("/", "\\/") + @"/i;
								fontUnits = '" + fontUnit + @"';";

					WebBrowser.ExecuteJavaScript(code, "editor");
				}

				// Adds the dashed-border table rule under the table design style name.
				WebBrowser.InsertStyle(this.tableStyle, this.TableDesignStyleName);

				refreshContentEditable();
				this.refreshKeyPressEvents();

				// loaded is false on this path, so the caret moves to the start of the document
				// and keys typed before load are inserted once, then cleared.
				if (!this.loaded)
				{
					// if html editor already contains text, move the caret to the top left corner
					SetCaretOnStart();

					// loaded is set before the buffered text is written, so from here on key
					// presses are no longer buffered.
					this.loaded = true;

					// write text from before load
					if (this.beforeLoadTextBuilder != null)
					{
						// The buffered characters are inserted together as plain text.
						WebBrowser.SetSelectedText(this.beforeLoadTextBuilder.ToString());
						this.beforeLoadTextBuilder = null;
					}
				}

				ResumeModifyEvents(e.Frame);

				// If the current input language is right-to-left, the new document switches to
				// RTL. An unknown language ID is ignored.
				short currentKeyboardLayout = CommonUIUtils.GetCurrentInputLanguage();

				try
				{
					// get the current input language and see if it's RTL
					var culture = CultureInfo.GetCultureInfo(currentKeyboardLayout);
					if (culture.TextInfo.IsRightToLeft)
						this.FormatRtL();
				}
				catch (CultureNotFoundException)
				{
				}
			}
			else
			{
				this.ExecuteJavaScriptWithTest("setLinksCallbacks()");
			}

			base.OnDocumentChange(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Overriding this allows us to intercept Enter in CefWebBrowser and forwards it to the html document instead
			if (this.ReadOnly)
				return base.IsInputKey(keyData);
			else
				return true;
		}
		
		protected override void WndProc(ref Message m)
		{
			// Cut and copy messages are always handled here. Paste is handled whenever
			// PasteInternal says so, which it always does. Select-all selects in the page and is
			// then still passed to the base.
			switch (m.Msg)
			{
				case Win32.WM_CUT:
					Cut();
					return;

				case Win32.WM_COPY:
					Copy();
					return;

				case Win32.WM_PASTE:
					if (PasteInternal())
						return;
					break;

				case Win32.EM_SETSEL:
					SelectAll();
					break;
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// The order of checks matters. Copy comes first so that it works in read-only mode; after
		/// it, a read-only editor gets default handling for every key. With ShortcutsEnabled false,
		/// copy (C), paste (V), find, cut, undo and redo go to the base but are still reported as
		/// handled. Formatting keys are swallowed even when ShortcutsFormattingEnabled is false.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			KeyEventArgs e = new KeyEventArgs(keyData);

			if (KeysExtensions.IsCopy(e.KeyData))
			{
				if (!ShortcutsEnabled && e.KeyCode == Keys.C)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}
				else
				{
					Copy();
					return true;
				}
			}
			else if (ReadOnly)
				return base.ProcessCmdKey(ref msg, keyData);

			else if (e.Modifiers == (Keys.Shift | Keys.Control) && e.KeyCode == Keys.V)
			{
				// GetKeyState is negative while a key is down. Ctrl+Shift+V pastes plain text
				// unless only the right Shift is down without the right Ctrl; in that case the key
				// falls through to the base handling.
				if (Win32.GetKeyState(Win32.VK_RSHIFT) >= 0 ||
					Win32.GetKeyState(Win32.VK_RCONTROL) < 0)
				{
					if (!ShortcutsEnabled)
					{
						base.ProcessCmdKey(ref msg, keyData);
						return true;
					}

					PastePlain();
					return true;
				}
			}
			else if (KeysExtensions.IsPaste(e.KeyData))
			{
				if (!ShortcutsEnabled && e.KeyCode == Keys.V)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				return PasteInternal();
			}
			else if (e.Modifiers == commandModifier && e.KeyCode == Keys.F)
			{
				if (!ShortcutsEnabled)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				ShowFindReplaceDialog(false);
				return true;
			}
			else if (KeysExtensions.IsCut(e.KeyData))
			{
				if (!ShortcutsEnabled)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				Cut();
				return true;
			}
			else if (KeysExtensions.IsUndo(e.KeyData))
			{
				if (!ShortcutsEnabled)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				Undo();
				return true;
			}
			else if (KeysExtensions.IsRedo(e.KeyData))
			{
				if (!ShortcutsEnabled)
				{
					base.ProcessCmdKey(ref msg, keyData);
					return true;
				}

				Redo();
				return true;
			}
			else if (e.Modifiers == commandModifier && e.KeyCode == Keys.I)
			{
				if (ShortcutsFormattingEnabled)
					FormatItalic();
				return true;
			}
			else if (e.Modifiers == commandModifier && e.KeyCode == Keys.U)
			{
				if (ShortcutsFormattingEnabled)
					FormatUnderline();
				return true;
			}
			else if (e.Modifiers == commandModifier && e.KeyCode == Keys.B)
			{
				if (ShortcutsFormattingEnabled)
					this.FormatBold();
				return true;
			}
			else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
			{
				// In a list, Shift+Tab outdents. Otherwise, with a collapsed selection, it deletes
				// the four characters before the caret when they are all whitespace, which removes
				// a Tab's four non-breaking spaces. The result comes back through OnKeyDown with
				// Handled set to match.
				string script = @"
								var ret = false;
								if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
								{ 
									document.execCommand('outdent', false, null);
									ret = true;
								}
								else
								{
									var selection = document.getSelection();
									
									if (selection.toString().length == 0 && selection.rangeCount > 0)
									{
										var rng = selection.getRangeAt(0);
										if (rng.startOffset >=4)
										{
											rng.setStart(rng.startContainer, rng.startOffset - 4);
											if (rng.toString().trim() == '')
											{
												rng.deleteContents();
												ret = true;
											}
										}
									}
								}

								ret; ";

				EvaluateJavaScript(script, (message) =>
				{
					using (var args = message.Arguments)
					{
						bool handled = args.GetBool(0);
						BeginInvoke(new MethodInvoker(() =>
						{
							// Shift+Tab is not handled in handleKeyDown() :(
							OnKeyDown(new KeyEventArgs(Keys.Shift | Keys.Tab) { Handled = handled });
						}));
					}
				});

				return true;
			}
			else if (e.KeyCode == Keys.Tab)
			{
				// JS ignores tab, so handle it manually
				var script = @"if (document.queryCommandState('InsertOrderedList') || document.queryCommandState('InsertUnorderedList')) 
									{ document.execCommand('indent', false, null); }
									else
									{ document.execCommand('InsertHTML', false, '&nbsp;&nbsp;&nbsp;&nbsp;'); }";

				// Tab indents inside a list and otherwise inserts four non-breaking spaces, which
				// is what Shift+Tab removes.
				ExecuteJavaScript(script);
				return true;
			}
			else if (e.KeyCode == Keys.Space && e.Control)
			{
				// Ctrl+Space removes formatting whatever the shortcut settings are. Read-only
				// editors never get here.
				FormatRemove();
				return true;
			}
			else if (ShortcutsEnabled && ShortcutsFormattingEnabled)
			{
				// The link and image insert shortcuts work only when both shortcut flags are on.
				if (e.Modifiers == commandModifier && e.KeyCode == Keys.K)
				{
					InsertLink();
					return true;
				}
				else if (KeysExtensions.HasDisjointModifier(e.KeyData) && e.Shift && e.KeyCode == Keys.I)
				{
					InsertImage();
					return true;
				}
				else if (e.Modifiers == commandModifier && e.KeyCode == Keys.M)
				{
					InsertImageAsLink();
					return true;
				}
			}

			// A modifier combination that HasDisjointModifier accepts, with the right or left
			// Shift down and no other key, marks a pending direction change. OnKeyUp applies it
			// when the modifiers are released.
			if (KeysExtensions.HasDisjointModifier(e.KeyData) && (Win32.GetKeyState(Win32.VK_RSHIFT) & 0x8000) == 0x8000)
			{
				if (countPressedKeysWithoutCtrlShift() == 0)
				{
					formatRtl = true;
					return true;
				}
			}
			else if (KeysExtensions.HasDisjointModifier(e.KeyData) && (Win32.GetKeyState(Win32.VK_LSHIFT) & 0x8000) == 0x8000)
			{
				if (countPressedKeysWithoutCtrlShift() == 0)
				{
					formatLtr = true;
					return true;
				}
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// A pending direction is applied when Shift is released while the command modifier is
			// held, or Ctrl while Shift is held. It is applied only if the native name of the
			// current input language yields RTL ranges. Every key-up clears both pending flags, so
			// another key in between cancels the change.
			if (e.KeyData == (commandModifier | Keys.ShiftKey) || e.KeyData == (Keys.Shift | Keys.ControlKey))
			{
				if (formatLtr || formatRtl)
				{
					// automatically format the text when RTL culture and text matching this culture is used
					short currentKeyboardLayout = CommonUIUtils.GetCurrentInputLanguage();

					try
					{
						var culture = CultureInfo.GetCultureInfo(currentKeyboardLayout);

						var rtlRanges = new List<TextRange>(RtlTextUtils.GetRtlRanges(culture.NativeName));

						if (rtlRanges.Count > 0)
						{
							if (formatRtl)
							{
								FormatRtL();
								e.Handled = true;
							}
							else if (formatLtr)
							{
								FormatLtR();
								e.Handled = true;
							}
						}
					}
					catch (CultureNotFoundException)
					{
					}
				}
			}

			formatRtl = formatLtr = false;
			base.OnKeyUp(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);

			// Characters typed before the document has loaded are buffered. OnDocumentChange
			// inserts them once setup finishes.
			if (!this.loaded)
			{
				if (this.beforeLoadTextBuilder == null)
					this.beforeLoadTextBuilder = new StringBuilder();

				this.beforeLoadTextBuilder.Append(e.KeyChar);
			}
		}

		/// <summary>
		/// Copies the selection as HTML and text, then clears it. An empty selection does nothing.
		/// If the clipboard throws ExternalException, the selection is left in place.
		/// </summary>
		public void Cut()
		{
			if (this.Browser == null)
				return;

			var frame = this.Browser.GetFocusedFrame();

			GetSelectedHtmlAndText(delegate (string selectedHtml, string selectedText)
			{
				if (!String.IsNullOrEmpty(selectedHtml))
				{
					try
					{
						ClipboardHelper.CopyToClipboard(selectedHtml, selectedText);
						SetSelectedText(String.Empty);
					}
					catch (ExternalException)
					{
					}
				}
			});
		}

		/// <summary>
		/// Pastes clipboard (Paste, Paste Plain)
		/// </summary>
		/// <returns>True if paste was handled.</returns> 
		protected virtual bool PasteInternal()
		{
			// With formatting shortcuts off, every paste is plain text. The paste is always
			// reported as handled.
			if (!ShortcutsFormattingEnabled)
				PastePlain();
			else
				Paste();

			return true;
		}

		/// <summary>
		/// Cancel inserts nothing. User raises BeforePaste on the same args and inserts its
		/// PasteHtml. Other modes paste natively when BeforePaste has no handler. Otherwise
		/// clipboard HTML (skipped for SystemNoFormat) or escaped text is offered to BeforePaste
		/// and inserted. Link callbacks are rebound after every mode, Cancel included.
		/// </summary>
		public void Paste()
		{
			PasteNeededEventArgs args = new PasteNeededEventArgs();
			if (this.PasteNeeded != null)
			{
				this.PasteNeeded(this, args);
			}

			if (args.Mode == PasteMode.Cancel)
			{
				// do nothing
			}
			else if (args.Mode == PasteMode.User)
			{
				if (this.BeforePaste != null)
					this.BeforePaste(this, args);

				SetSelectedHtml(args.PasteHtml);
			}
			else
			{
				// check clipboard and work with HTML code if possible

				// if the BeforePaste event is not handled, just Paste().
				if (this.BeforePaste == null)
				{
					if (this.Browser != null)
						this.Browser.GetMainFrame().Paste();

					return;
				}

				// otherwise try to process the pasted code
				try
				{
					PasteEventArgs customArgs = null;

					// HTML wins over text unless the mode is SystemNoFormat. Plain text is escaped
					// so that it can take the same HTML path.
					if (args.Mode != PasteMode.SystemNoFormat && Clipboard.GetDataObject().GetDataPresent("HTML Format"))
					{
						MemoryStream stream = (Clipboard.GetData("Html Format") as MemoryStream);
						if (stream != null)
						{
							using (StreamReader reader = new StreamReader(stream))
							{
								string text = reader.ReadToEnd();
								customArgs = new PasteEventArgs();
								customArgs.PasteHtml = text;
							}
						}
					}
					else if (Clipboard.GetDataObject().GetDataPresent("Text"))
					{
						customArgs = new PasteEventArgs();
						customArgs.PasteHtml = HtmlEscapePlain(Clipboard.GetText());
					}

					if (customArgs != null)
					{
						BeforePaste(this, customArgs);
						SetSelectedHtml(customArgs.PasteHtml);
						ExecuteJavaScriptWithTest("setLinksCallbacks()");
						return;
					}
				}
				catch (System.Runtime.InteropServices.ExternalException)
				{
					// do nothing with exception
				}

				// Reached when the clipboard had neither format, or the clipboard threw.
				if (this.Browser != null)
					this.Browser.GetMainFrame().Paste();
			}

			ExecuteJavaScriptWithTest("setLinksCallbacks()");
		}

		/// <summary>
		/// The text is offered to BeforePaste as an escaped span. If the handler leaves it
		/// untouched, the raw text is inserted as text; otherwise the handler's HTML is inserted.
		/// Clipboard failures show an error box.
		/// </summary>
		public void PastePlain()
		{
			try
			{
				if (Clipboard.ContainsText())
				{
					string text = Clipboard.GetText();
					if (this.BeforePaste != null)
					{
						string html = String.Format("<span>{0}</span>", HtmlEscapePlain(text));

						// check if HTML format was changed
						PasteEventArgs args = new PasteEventArgs();
						args.PasteHtml = html;
						this.BeforePaste(this, args);

						if (args.PasteHtml == html)
							SetSelectedText(text);
						else
							SetSelectedHtml(args.PasteHtml);
					}
					else
						SetSelectedText(text);
				}
			}
			catch (System.Runtime.InteropServices.ExternalException)
			{
				MessageBox.Show(Resources.htmleditorcontrol_base.PasteOperationFailed, Resources.htmleditorcontrol_base.PasteFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void Undo()
		{
			if (this.Browser != null)
				this.Browser.GetMainFrame().Undo();
		}

		public void Redo()
		{
			if (this.Browser != null)
				this.Browser.GetMainFrame().Redo();
		}

		public void SelectAll()
		{
			this.Browser.GetMainFrame().SelectAll();
		}

		public void InsertLine()
		{
			execCommand("InsertHorizontalRule");
		}

		/// <summary>
		/// Opens a single modeless symbol form in the font at the caret. An unknown font name falls
		/// back to the control's font. If the form is already open, it is restored instead. Without
		/// a current SynchronizationContext, nothing is posted and no form opens.
		/// </summary>
		public void InsertSymbol()
		{
			GetFontAttributes(delegate (HtmlFontProperty prop)
			{
				BeginInvoke(new MethodInvoker(delegate ()
				{
					FontFamily fontFamily = null;
					try
					{
						fontFamily = new FontFamily(prop.Name);
					}
					catch (ArgumentException)
					{
						fontFamily = this.Font.FontFamily;
					}

					SynchronizationContext.Current?.Post((e) =>
					{
						if (this.insertSymbolForm == null)
						{
							this.insertSymbolForm = new FormInsertSymbol(fontFamily);
							this.insertSymbolForm.SymbolSelected += FormInsertSymbol_SymbolSelected;
							this.insertSymbolForm.FormClosed += InsertSymbolForm_FormClosed;
							this.insertSymbolForm.Show(this);
						}
						else
							CommonUIUtils.Restore(this.insertSymbolForm);
					}, null);
				}));
			});
		}

		public void ShowFindReplaceDialog(bool replace)
		{
			// The selected text seeds the modal find dialog, which drives the editor through the
			// four delegates below.
			GetSelectedText((string text) =>
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					string selectedText = text;
					using (FormFindAndReplace formFindAndReplace = new FormFindAndReplace(selectedText,
						new FindReplaceResetDelegate(this.FindReplaceReset),
						new FindNextDelegate(this.FindNext),
						new FindReplaceOneDelegate(this.FindReplaceOne),
						new FindReplaceAllDelegate(this.FindReplaceAll), replace))
					{
						formFindAndReplace.ShowDialog(this);
					}
				}));
			});
		}

		public void FindReplaceReset()
		{
			SetCaretOnStart();
		}

		public void FindNext(string findText, bool matchCase)
		{
			// window.find continues from the current selection. When it finds nothing, a message
			// is shown and the caret returns to the document start, so the next search starts
			// over.
			string script = "window.find('" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText, false) + "', " + matchCase.ToString().ToLower() + "); ";
			EvaluateJavaScript(script,
				(message) =>
				{
					using (var args = message.Arguments)
					{
						if (!args.GetBool(0))
						{
							BeginInvoke(new MethodInvoker(delegate ()
							{
								MessageBox.Show(Resources.htmleditorcontrol_base.NoMoreOccurrencesFound, Resources.htmleditorcontrol_base.FindAndReplace3);

								FindReplaceReset();
							}));
						}
					}
				});
		}

		public void FindReplaceOne(string findText, string replaceText, bool matchCase)
		{
			// If the selection already equals the search text exactly, it is replaced without
			// searching; otherwise the next match is found and replaced. A failed search ends the
			// round and resets the caret.
			string script =
				"var sel = document.getSelection().toString(); " +
				"var findText = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(findText, false) + "'; " +
				"var success = false;" +
				"if (sel == findText)" +
					"\tsuccess = true;" +
				"else" +
					"\tsuccess = window.find(findText, " + matchCase.ToString().ToLower() + "); " +
				"if (success) document.execCommand('InsertText', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(replaceText, false) + "'); " +
				"success;";

			EvaluateJavaScript(script,
				(message) =>
				{
					using (var args = message.Arguments)
					{
						if (!args.GetBool(0))
						{
							BeginInvoke(new MethodInvoker(delegate ()
							{
								MessageBox.Show(Resources.htmleditorcontrol_base.AllOccurrencesHaveBeen, Resources.htmleditorcontrol_base.FindAndReplace);

								FindReplaceReset();
							}));
						}
					}
				});
		}

		public void FindReplaceAll(string findText, string replaceText, bool matchCase)
		{
			// Finds and replaces in a loop until no match remains, then reports the count.
			// Afterwards the caret goes back to the start.
			string script =
				"var count = 0;" +
				"var replace = '" + JsUtils.JavaScriptStringEncode(replaceText) + "';" +
				"while(window.find('" + JsUtils.JavaScriptStringEncode(findText) + "', " + matchCase.ToString().ToLower() + ")) {" +
				"	count++;" +
				"	document.execCommand('InsertText', false, replace); }" +
				"count;";

			EvaluateJavaScript(script,
				(message) =>
				{
					using (var args = message.Arguments)
					{
						int found = args.GetInt(0);

						BeginInvoke(new MethodInvoker(delegate ()
						{
							MessageBox.Show(String.Format(Resources.htmleditorcontrol_base.OccurrencesReplaced, found), Resources.htmleditorcontrol_base.FindAndReplace2);

							FindReplaceReset();
						}));
					}
				});
		}

		public void ShowInsertTextDialog()
		{
			using (FormEditHtml form = new FormEditHtml())
			{
				form.HTML = "";
				form.ReadOnly = false;
				form.SetCaption(Resources.htmleditorcontrol_base.EnterText);
				// The dialog's content is inserted as plain text.
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					// set selection
					SetSelectedText(form.HTML);
				}
			}
		}

		public void ShowInsertHtmlDialog()
		{
			using (FormEditHtml form = new FormEditHtml())
			{
				form.HTML = "";
				form.ReadOnly = false;
				form.SetCaption(Resources.htmleditorcontrol_base.EnterHtml);
				// The dialog's content is inserted as HTML at the selection.
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					// set selection
					SetSelectedHtml(form.HTML);
				}
			}
		}

		public void EditHtml()
		{
			GetSelectedText((string text) =>
			{
				// With no selected text the whole document is edited; otherwise only the selection
				// is.
				if (String.IsNullOrEmpty(text))
					HtmlContentsEdit();
				else
					HtmlSelectedContentsEdit();
			});
		}

		public void HtmlContentsEdit()
		{
			// The HTML shown is cleaned with SpanNoAttributes and reformatted. On OK the edited
			// HTML replaces the whole body.
			GetCleanedInnerHtml((string html) =>
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					using (FormEditHtml form = new FormEditHtml())
					{
						form.HTML = HtmlUtils.FormatHtml(html);
						form.ReadOnly = false;
						form.SetCaption(Resources.htmleditorcontrol_base.EditHtml);
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							// set contents
							SetInnerHtml(form.HTML);
						}
					}
				}));
			}, HtmlCleanType.SpanNoAttributes);
		}

		public void HtmlSelectedContentsEdit()
		{
			GetCleanedSelectedHtml((string html) =>
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					using (FormEditHtml form = new FormEditHtml())
					{
						form.HTML = HtmlUtils.FormatHtml(html);
						form.ReadOnly = false;
						form.SetCaption(Resources.htmleditorcontrol_base.EditHtml);
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							// set selection
							SetSelectedHtml(form.HTML);
						}
					}
				}));
			}, HtmlCleanType.SpanNoAttributes);
		}

		public void InsertDateTime()
		{
			// Inserted as plain text: the long date, a space, then the long time from
			// DateTimeUtils.
			DateTime now = DateTime.Now;
			SetSelectedText(DateTimeUtils.ToLongDateString(now) + " " + DateTimeUtils.ToLongTimeString(now));
		}

		public void InsertOrEditTable()
		{
			// Edits the table at the caret if there is one; otherwise it prompts for a new table.
			EvaluateJavaScript("typeof(getTable) !== 'undefined' ? getTable() != null : false;", (message) =>
			{
				using (CefListValue args = message.Arguments)
				{
					bool tableElmSelected = args.GetBool(0);

					if (tableElmSelected)
						TableEdit();
					else
						InsertTablePrompt();
				}
			});
		}

		private void TableEdit()
		{
			// Reads the current table into an 11-entry array and fills a HtmlTableProperty from
			// it. It then shows the property dialog and applies the result in one script. The
			// script and the parsing below share the array positions.
			string script = @"
				var table = getTable();
				var arr = new Array();
				if (table)
				{
					arr.push(table.caption != null ? table.caption.innerText : '');
					arr.push(table.caption != null ? table.caption.align : '');
					arr.push(table.align);
					arr.push(table.border);
					arr.push(table.rows[0].cells.length);
					arr.push(table.rows.length);
					arr.push(table.cellPadding);
					arr.push(table.cellSpacing);
					arr.push(table.width ? table.width : window.getComputedStyle(table).width);
					arr.push(table.title);
					arr.push(table.summary);
				}

				// return
				arr;";

			EvaluateJavaScript(script, (message) =>
			{
				HtmlTableProperty prop = new HtmlTableProperty(true);

				using (CefListValue args = message.Arguments)
				{
					using (CefListValue arrayList = args.GetList(0))
					{ 
						prop.CaptionText = arrayList.GetString(0) ?? string.Empty;

						// A caption align value sets either its horizontal alignment or its
						// location. Any other value leaves the defaults.
						switch ((arrayList.GetString(1) ?? string.Empty).ToLower())
						{
							case "left":
								prop.CaptionAlignment = HorizontalAlignOption.Left;
								break;
							case "right":
								prop.CaptionAlignment = HorizontalAlignOption.Right;
								break;
							case "center":
								prop.CaptionAlignment = HorizontalAlignOption.Center;
								break;
							case "top":
								prop.CaptionLocation = VerticalAlignOption.Top;
								break;
							case "bottom":
								prop.CaptionLocation = VerticalAlignOption.Bottom;
								break;
						}

						switch ((arrayList.GetString(2) ?? string.Empty).ToLower())
						{
							case "left":
								prop.TableAlignment = HorizontalAlignOption.Left;
								break;
							case "right":
								prop.TableAlignment = HorizontalAlignOption.Right;
								break;
							case "center":
								prop.TableAlignment = HorizontalAlignOption.Center;
								break;
						}

						byte ui8;

						// Border, padding and spacing keep their defaults when a value is not a
						// byte, such as "" or "300".
						if (byte.TryParse(arrayList.GetString(3) ?? string.Empty, out ui8))
							prop.BorderSize = ui8;

						prop.TableColumns = (byte)arrayList.GetInt(4);
						prop.TableRows = (byte)arrayList.GetInt(5);

						if (byte.TryParse(arrayList.GetString(6) ?? string.Empty, out ui8))
							prop.CellPadding = ui8;

						if (byte.TryParse(arrayList.GetString(7) ?? string.Empty, out ui8))
							prop.CellSpacing = ui8;

						// parse CSS width
						string width = arrayList.GetString(8);
						// Width comes from the attribute or the computed style. "50%" gives 50 as
						// Percent and "600px" gives 600 as Pixel. A value that does not parse,
						// such as "612.5px", keeps the default number while the unit is still set.
						if (!string.IsNullOrEmpty(width))
						{
							if (width.TrimEnd().EndsWith("%"))
							{
								// percent
								ushort ui16;

								if (ushort.TryParse(width.Remove(width.LastIndexOf("%"), 1), out ui16))
									prop.TableWidth = ui16;

								prop.TableWidthMeasurement = MeasurementOption.Percent;
							}
							else
							{
								// absolute
								ushort ui16;
								if (ushort.TryParse(width.Replace("px", "").Trim(), out ui16))
									prop.TableWidth = ui16;

								prop.TableWidthMeasurement = MeasurementOption.Pixel;
							}
						}
						else
						{
							prop.TableWidth = 0;
							prop.TableWidthMeasurement = MeasurementOption.Pixel;
						}

						prop.Title = arrayList.GetString(9) ?? string.Empty;
						prop.Summary = arrayList.GetString(10) ?? string.Empty;
					}
				}

				BeginInvoke(new MethodInvoker(() =>
				{
					using (FormTableProperties form = new FormTableProperties())
					{
						form.TableProperties = prop;
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							string widthScript = string.Empty;
							// Width is set only when it is positive. Clearing style.width lets the
							// width attribute take effect.
							if (form.TableProperties.TableWidth > 0)
							{
								string unit = form.TableProperties.TableWidthMeasurement == MeasurementOption.Percent ? "%" : string.Empty;
								widthScript = string.Format("table.width = \"{0}{1}\"; table.style.width = ''; ", form.TableProperties.TableWidth, unit);
							}

							string captionScript = string.Empty;
							// A caption is created or reused when it has text or a location.
							// Otherwise any existing caption is removed.
							if (!string.IsNullOrEmpty(form.TableProperties.CaptionText) || form.TableProperties.CaptionLocation != VerticalAlignOption.None)
							{
								captionScript = "var caption = (table.caption != null) ? table.caption : table.createCaption(); caption.innerText = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.TableProperties.CaptionText, false) + "'; ";
								if (form.TableProperties.CaptionLocation != VerticalAlignOption.None)
								{
									captionScript += "caption.align = \"" + form.TableProperties.CaptionLocation.ToString() + "\"; ";
								}
							}
							else
							{
								captionScript = "if (table.caption != null) table.deleteCaption();";
							}

							// Rows are added or removed first, then each row's cells are padded or
							// trimmed to the new column count. Example: going from 2x2 to 3 rows
							// and 1 column adds a third row with one cell, then deletes the second
							// cell of the first two rows. New cells get a <br/> as content.
							string modifyScript = "var table = getTable(); table.border = " + form.TableProperties.BorderSize.ToString() +
							"; var newRows = " + form.TableProperties.TableRows.ToString() +
							"; var newColumns = " + form.TableProperties.TableColumns.ToString() +
							"; " +
								"for (var i = table.rows.length; i < newRows; i++)	// add new rows" + @"
								{
									var row = table.insertRow(i); 
									for (var j = 0; j < newColumns; j++) 
									{
										var cell = row.insertCell(j); 
										cell.innerHTML = '<br/>';
									}
								} " + @"
								for (var i = table.rows.length - 1; i >= newRows; i--) 	// delete rows if there are more of them
								{
									table.deleteRow(i);
								}
								for (var i = 0; i < table.rows.length; i++) 
								{
									for (var j = table.rows[i].cells.length; j < newColumns; j++)	// add new columns
									{	
										var cell = table.rows[i].insertCell(j);
										cell.innerHTML = '<br/>';
									}
									for (var j = table.rows[i].cells.length - 1; j >= newColumns; j--) 
									{
										table.rows[i].deleteCell(j); 
									}
								}" +
							"table.align = \"" + form.TableProperties.TableAlignment.ToString().ToLower() + "\";" +
							"table.cellPadding = " + form.TableProperties.CellPadding.ToString() +
							"; table.cellSpacing = " + form.TableProperties.CellSpacing.ToString() +
							"; table.title = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.TableProperties.Title, false) + "'" +
							"; table.summary = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.TableProperties.Summary, false) + "'" +
							"; " + widthScript + captionScript + "updateResizeRect(table);";

							this.ExecuteJavaScript(modifyScript);
						}
					}
				}));
			});
		}

		public void InsertTable(int rowCount, int columnCount)
		{
			HtmlTableProperty prop = new HtmlTableProperty(true);
			// Row and column counts are cast to byte.
			prop.TableRows = (byte)rowCount;
			prop.TableColumns = (byte)columnCount;

			InsertTable(prop);
		}

		private void InsertTable(HtmlTableProperty tableProp)
		{
			string width = string.Empty;
			if (tableProp.TableWidth > 0)
				width = "table.width = \"" + (tableProp.TableWidthMeasurement == MeasurementOption.Pixel ? string.Format("{0}", tableProp.TableWidth) : string.Format("{0}%", tableProp.TableWidth)) + "\"; ";

			string caption = string.Empty;
			if (!string.IsNullOrEmpty(tableProp.CaptionText) || tableProp.CaptionLocation != VerticalAlignOption.None)
			{
				caption = "var caption = table.createCaption(); caption.innerText = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.CaptionText, false) + "'; ";
				if (tableProp.CaptionLocation != VerticalAlignOption.None)
					caption += "caption.align = \"" + tableProp.CaptionLocation.ToString() + "\"; ";
			}

			// Builds the table outside the document and adds a tfoot. It then inserts the table's
			// outerHTML at the selection with InsertHTML.
			string execScript = "var table = document.createElement('table');" +
				"table.border = " + tableProp.BorderSize.ToString() +
				"; " +
				"for (var i = 0; i < " + tableProp.TableRows.ToString() + "; i++)" +
				"{ var row = table.insertRow(i); " +
				"  for (var j = 0; j < " + tableProp.TableColumns.ToString() + "; j++) " +
				"  {" +
				"     var cell = row.insertCell(j); " +
				"     cell.innerHTML = '<br/>' " +
				"  }" +
				"} table.align = \"" + tableProp.TableAlignment.ToString().ToLower() +
				"\";table.cellPadding = " + tableProp.CellPadding.ToString() +
				"; table.cellSpacing = " + tableProp.CellSpacing.ToString() +
				"; table.title = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Title, false) + "'" +
				"; table.summary = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(tableProp.Summary, false) + "'" +
				"; " + width + caption + "table.createTFoot();document.execCommand('InsertHTML', false, table.outerHTML);";

			this.ExecuteJavaScript(execScript);
		}

		public void InsertTablePrompt()
		{
			BeginInvoke(new MethodInvoker(() =>
			{
				using (FormTableProperties form = new FormTableProperties())
				{
					form.TableProperties = new HtmlTableProperty(true);
					if (form.ShowDialog(this) == DialogResult.OK)
					{
						// A table is inserted only when the dialog returns OK with at least one
						// row and one column.
						if (form.TableProperties.TableRows > 0 && form.TableProperties.TableColumns > 0)
						{
							InsertTable(form.TableProperties);
						}
					}
				}
			}));
		}

		public void InsertTableRow()
		{
			// Each table command then calls updateResizeRect on the table at the caret.
			ExecuteJavaScriptWithTest("insertTableRow(); updateResizeRect(getTable()); ");
		}

		public void DeleteTableRow()
		{
			ExecuteJavaScriptWithTest("deleteTableRow(); updateResizeRect(getTable()); ");
		}

		public void InsertTableColumn()
		{
			ExecuteJavaScriptWithTest("insertTableColumn(); updateResizeRect(getTable()); ");
		}

		public void DeleteTableColumn()
		{
			ExecuteJavaScriptWithTest("deleteTableColumn(); updateResizeRect(getTable()); ");
		}

		public void InsertImage()
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.RestoreDirectory = true;
				dlg.Filter = CommonUIUtils.ImageFilter(dlg, Resources.htmleditorcontrol_base.DocumentsJPGGIFBMPPNG);
				dlg.Multiselect = true;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					StringBuilder sb = StringBuilderCache.Acquire();

					// Each chosen file adds one img element followed by a line break. A file that
					// gives no HTML adds only the break. The pooled builder is released at the
					// end.
					foreach (string file in dlg.FileNames)
					{
						CreateInsertImageHtml(sb, file);

						sb.AppendLine();
					}

					if (sb.Length > 0)
						this.SetSelectedHtml(sb.ToString());

					StringBuilderCache.Release(sb);
				}
			}
		}

		public void InsertImage(string location)
		{
			StringBuilder sb = StringBuilderCache.Acquire();
			CreateInsertImageHtml(sb, location);
			string html = StringBuilderCache.GetStringAndRelease(sb);

			// A missing file or one that is not an image gives no HTML, and nothing is inserted.
			if (html.Length > 0)
				SetSelectedHtml(html);
		}

		public void InsertLink(
			Uri link = null, 
			string text = null, 
			bool newLineAfter = false)
		{
			// Four scripts run in one round trip: whether the editor link helper exists, the href
			// of the link at the selection, the selected text, and whether that link is fully
			// selected. Without the helper nothing happens.
			string linkDetectJS = "typeof(getLink) === 'function'";
			string jsBase = "var anchor = typeof(getLink) === 'function' ? getLink(true) : null;";
			string hrefLinkScript = jsBase + "anchor ? anchor.getAttribute('href') : '';";
			string hrefTextScript = jsBase + "document.getSelection().toString();";
			string hrefAnchorSelectedScript = jsBase + "anchor ? isFullySelected(anchor) : false;";

			this.EvaluateJavaScript(
				new[] { linkDetectJS, hrefLinkScript, hrefTextScript, hrefAnchorSelectedScript },
				(message) =>
				{
					using (var args = message.Arguments)
					{
						bool linkPresent = args.GetBool(0);

						if (!linkPresent)
							return;

						string hrefLink = args.GetString(1) ?? string.Empty;
						string hrefText = args.GetString(2) ?? string.Empty;
						bool anchorSelected = args.GetBool(3);

						try
						{
							hrefLink = Uri.UnescapeDataString(hrefLink);
						}
						catch (UriFormatException)
						{ }

						LinkUrlNeededEventArgs e = new LinkUrlNeededEventArgs(hrefLink);
						OnLinkUrlNeeded(e);

						hrefLink = e.Url;

						// determine whether we are inside a link
						bool insideLink = !String.IsNullOrEmpty(hrefLink) && anchorSelected;

						// With no link URL, the selected text is offered as the URL.
						if (String.IsNullOrWhiteSpace(hrefLink))
							hrefLink = hrefText;

						BeginInvoke(new MethodInvoker(() =>
						{
							bool ok = false;

							// A link argument skips the dialog, and the text then defaults to the
							// URL.
							if (link != null)
							{
								hrefLink = link.ToString();
								hrefText = text ?? hrefLink;
								ok = true;
							}
							else
							{
								using (FormEnterHref form = new FormEnterHref(hrefText, hrefLink))
								{
									DialogResult ret = form.ShowDialog(this);
									if (ret == DialogResult.Yes)
									{
										hrefLink = form.HrefLink;
										hrefText = form.HrefText;
										ok = true;
									}
								}
							}

							if (ok)
							{
								// Both values are JS-encoded into single-quoted literals.
								string execScript = @"var href = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefLink, false) + "';" +
									"var text = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(hrefText, false) + "';" +
									"var imgSelected = (selectedElm != null && selectedElm.tagName.toLowerCase() == 'img');";

								if (!insideLink)
								{
									// We want at least some URL, because when user doesn't enter URL, 
									// then it should be just black font without link
									if (!string.IsNullOrEmpty(hrefLink))
									{
										// only make new link if not already inserted
										execScript += @"
										if (imgSelected)
										{
											var rng = document.createRange();
											rng.selectNode(selectedElm);
										}

										document.execCommand('createLink', false, href);" +
										jsBase + @"
										if (!imgSelected && text && anchor)
											anchor.textContent = text;
										else if (imgSelected)
											resetResizeRectOnSelectionChange = true;
										
										setEventsToLink(anchor);

										//set the selection
										var range = document.createRange();
										range.selectNode(anchor);
										range.collapse();
										selection.removeAllRanges();
										selection.addRange(range);
										";

										ExecuteJavaScript(execScript);

										// Two line breaks can follow the link when newLineAfter is
										// set.
										if (newLineAfter)
											SetSelectedHtml("<br/><br/>");
									}
								}
								else
								{
									// modify link url
									execScript = execScript + jsBase + @"
									if (anchor) {
										if (!imgSelected)
											anchor.textContent = text;
										if (!href)
										{
											// remove the link
											anchor.outerHTML = anchor.innerHTML;
										}
										else
										{
											anchor.href = href;
										}
									}
									";
									ExecuteJavaScript(execScript);

									if (newLineAfter)
										SetSelectedHtml("<br/><br/>");
								}
							}
						}));
					}
				});
		}

		public void InsertImageAsLink()
		{
			string javascript = "if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.src; } else { '' };";
			string altTextScript = "if (selectedElm != null && selectedElm.tagName == 'IMG') { selectedElm.alt; } else { '' };";

			this.EvaluateJavaScript(
				new[] { javascript, altTextScript },
				(message) =>
				{
					using (var args = message.Arguments)
					{
						string val = args.GetString(0) ?? string.Empty;
						string imageAlt = args.GetString(1) ?? string.Empty;

						bool imageSelected = false;
						string imageHref = "http://";
						if (!String.IsNullOrEmpty(val))
						{
							imageHref = val;
							imageSelected = true;
						}

						BeginInvoke(new MethodInvoker(() =>
						{
							using (FormEnterImageAsLink form = new FormEnterImageAsLink())
							{
								form.HrefLink = imageHref;
								form.AltText = imageAlt;

								DialogResult ret = form.ShowDialog(this);
								if (ret == DialogResult.Yes)
								{
									if (!imageSelected)
									{
										// Attribute values are HTML-escaped. An empty alt text
										// leaves out the attribute.
										string altText = String.IsNullOrEmpty(form.AltText) ? "" : "alt=\"" + HtmlConversion.HtmlConversion.HtmlAttributeValueEscape(form.AltText) + "\"";

										this.SetSelectedHtml("<IMG src=\"" + HtmlConversion.HtmlConversion.HtmlAttributeValueEscape(form.HrefLink) + "\" border=\"0\" " + altText + "/>");
									}
									else
									{
										javascript = "var newSrc = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.HrefLink, false) + "';" +
											"var newAlt = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(form.AltText, false) + "';" +
											"if (selectedElm != null && selectedElm.tagName == 'IMG') {" +
											"	selectedElm.src = newSrc; selectedElm.alt = newAlt; };";

										this.ExecuteJavaScript(javascript);
									}
								}
							}
						}));
					}
				});
		}

		public void RemoveLink()
		{
			this.ExecuteJavaScript("removeLink();");
		}

		public void ShowImageProperties()
		{
			// Opens image properties with the size taken from GetImageAttributes. The chosen size
			// is applied with the proportion and enlarge options.
			GetImageAttributes((imageProp) => BeginInvoke(new MethodInvoker(() =>
			{
				FormImageProperties form = new FormImageProperties { ImageWidth = imageProp.RealSize.Width, ImageHeight = imageProp.RealSize.Height };
				try
				{
					if (form.ShowDialog(this) == DialogResult.OK)
					{
						SetImageSize(new Size(form.ImageWidth, form.ImageHeight), form.PreserveProportions, form.EnlargeSmaller);
					}
				}
				finally
				{
					if (form != null) ((IDisposable)form).Dispose();
				}
			})));
		}

		public void SetImageSrc(string src)
		{
			// The source is JS-encoded, and updateResizeRect then runs on the same image.
			string execScript = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.src = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(src, false) + "'; updateResizeRect(img); }";

			this.ExecuteJavaScript(execScript);
		}

		public void SetImageSrcNoValidation(Action<StringBuilder> srcCallback)
		{
			StringBuilder sb = StringBuilderCache.Acquire();
			sb.Append("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.src = '");
			// Whatever the callback appends goes between the single quotes of the script as is, so
			// the callback must write a JS-safe string.
			srcCallback(sb);
			sb.Append("'; updateResizeRect(img); }");

			this.ExecuteJavaScript(StringBuilderCache.GetStringAndRelease(sb));
		}

		public void SetImageAlt(string alt)
		{
			string execScript = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) { img.alt = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(alt, false) + "'; }";

			this.ExecuteJavaScript(execScript);
		}
		
		public void SetImageSize(ImageSize size)
		{
			// Custom has no preset and throws. Default removes the size through setImageSize(img,
			// -1, -1). Other values use the preset table.
			if (size == ImageSize.Custom)
				throw new ArgumentException();

			if (size == ImageSize.Default)
			{
				string execScript = "var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, -1, -1);";
				this.ExecuteJavaScript(execScript);
				return;
			}

			SetImageSize(imageSizes[size]);
		}

		public void SetImageSize(Size size)
		{
			string execScript = string.Format("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {0}, {1});", size.Width, size.Height);

			this.ExecuteJavaScript(execScript);
		}

		public void SetImageSize(Size size, bool keepProportions, bool enlargeSmall)
		{
			// The proportion and enlarge flags are passed to setImageSize as JS booleans.
			string execScript = string.Format("var img = typeof(getImage) != 'undefined' ? getImage() : null; if (img) setImageSize(img, {0}, {1}, {2}, {3});", new object[] { size.Width, size.Height, keepProportions.ToString().ToLower(), enlargeSmall.ToString().ToLower() });

			this.ExecuteJavaScript(execScript);
		}
		
		public void FormatBold()
		{
			// Each style command toggles the style through the page helper and then raises
			// TextFormatChanged.
			execCommandText("bold");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatItalic()
		{
			execCommandText("italic");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatUnderline()
		{
			execCommandText("underline");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatStrikeout()
		{
			execCommandText("strikethrough");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatSubscript()
		{
			execCommandText("subscript");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatSuperscript()
		{
			execCommandText("superscript");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatRemove()
		{
			// Removal goes through the page's removeFormatting helper and raises no
			// TextFormatChanged.
			ExecuteJavaScriptWithTest("removeFormatting();");
		}

		public void JustifyLeft()
		{
			execCommand("justifyLeft");
		}

		public void JustifyRight()
		{
			execCommand("justifyRight");
		}

		public void JustifyCenter()
		{
			execCommand("justifyCenter");
		}

		public void JustifyBoth()
		{
			execCommand("justifyFull");
		}

		public void InsertOrderedList(string type)
		{
			// The list type is JS-encoded; null becomes an empty string.
			ExecuteJavaScriptWithTest("insertOrderedList('" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(type ?? string.Empty, false) + "')");
		}

		public void InsertUnorderedList(string type)
		{
			ExecuteJavaScriptWithTest("insertUnorderedList('" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(type ?? string.Empty, false) + "')");
		}

		public void Outdent()
		{
			execCommand("outdent");
		}

		public void Indent()
		{
			execCommand("indent");
		}

		public void FormatLtR()
		{
			// Direction commands raise TextFormatChanged like the style commands do.
			ExecuteJavaScriptWithTest("formatLtr();");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void FormatRtL()
		{
			ExecuteJavaScriptWithTest("formatRtl();");
			OnTextFormatChanged(EventArgs.Empty);
		}

		public void PaintFormat()
		{
			// Captures the font and colours at the caret into a snapshot and enters paint-format
			// mode. The next mouse-up in the page applies the snapshot and ends the mode.
			GetFontAttributes((prop) =>
			{
				GetFontColor((Color textClr, Color backClr) =>
				{
					this.paintFormatInfo = new TextFormatInfo(prop, textClr, backClr);
					this.formatPainting = true;
				});
			});
		}

		public void SetFont(string fontName)
		{
			// The name is JS-encoded here because execCommandText quotes its data without encoding
			// it.
			execCommandText("FontName", JsUtils.JavaScriptStringEncodeNoXmlEmbed(fontName, false));
		}

		public void SetFontSize(HtmlFontSize size)
		{
			execCommandText("FontSize", (int)size);
		}

		public void SetFontSize(float emSize, GraphicsUnit unit)
		{
			HtmlFontSize size = HtmlFontConversion.FontSizeToHtml(emSize, unit);
			// Passes both the legacy size and the exact size with its unit. Invariant formatting
			// writes 10.5pt as 10.5, never with a comma.
			ExecuteJavaScriptWithTest(string.Format(CultureInfo.InvariantCulture, "setFontSize({0}, {1}, '{2}'); ",
				(int)size, emSize, unit == GraphicsUnit.Pixel ? "px" : "pt"));
		}

		public Color SetFontColor(Color color)
		{
			string clrString = string.Empty;
			// Color.Empty sends an empty string. Other colours go as the text
			// ColorTranslator.ToHtml gives. The method returns the colour it was given.
			if (color != Color.Empty)
				clrString = System.Drawing.ColorTranslator.ToHtml(color);

			execCommandText("ForeColor", clrString);
			return color;
		}

		public Color SetHighlightColor(Color color)
		{
			string clrString = string.Empty;
			// Empty becomes transparent. After highlighting, the highlight is reset to transparent
			// when it equals the parent element's computed background.
			if (color != Color.Empty)
			{
				clrString = System.Drawing.ColorTranslator.ToHtml(color);
			}
			else
				clrString = "transparent";

			this.ExecuteJavaScriptWithTest("\r\n				var targetClr =  '" + clrString + @"';
				var parentBack = getComputedStyle(getSelectionParentElement()).getPropertyValue('background-color');

				execCommandText('HiliteColor', targetClr);

				if (ColorArraysEqual(ColorToColorArray(targetClr), ColorToColorArray(parentBack)))
					execCommandText('HiliteColor', 'transparent');");

			return color;
		}

		public void ChangeFontSize(int increment)
		{
			GetFontAttributes((font) =>
			{
				// Steps the legacy size and clamps it to 1 through 7. 3 plus 2 gives 5, 7 plus 1
				// stays 7, and an unparsed size 0 minus 1 gives 1.
				SetFontSize((HtmlFontSize)Math.Min(Math.Max((int)font.Size + increment, 1), 7));
			});
		}

		public void ShowFontDialog()
		{
			GetFontAttributes((font) =>
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					using (FormFontAttribute form = new FormFontAttribute())
					{
						form.HtmlFont = font;
						if (form.ShowDialog(this) == DialogResult.OK)
						{
							HtmlFontProperty prop = form.HtmlFont;

							// Only differing style flags are toggled, since the Format methods
							// toggle. The font name is set only when it changed, and the size is
							// always set.
							if (font.Bold != prop.Bold)
								this.FormatBold();
							if (font.Italic != prop.Italic)
								this.FormatItalic();
							if (font.Underline != prop.Underline)
								this.FormatUnderline();
							if (font.Strikeout != prop.Strikeout)
								this.FormatStrikeout();
							if (font.Subscript != prop.Subscript)
								this.FormatSubscript();
							if (font.Superscript != prop.Superscript)
								this.FormatSuperscript();
							if (font.Name != prop.Name)
								this.SetFont(prop.Name);

							SetFontSize(prop.Size);
						}
					}
				}));
			});
		}

		private void cancelPaintFormat()
		{
			// Clears the snapshot and raises PaintFormatCancelled only if painting was active.
			if (this.formatPainting)
			{
				this.paintFormatInfo = null;
				this.formatPainting = false;

				if (PaintFormatCancelled != null)
					PaintFormatCancelled(this, EventArgs.Empty);
			}
		}

		private string encodePath(string path)
		{
			// do not encode ? so it can be used to filter images, unfortunatelly can't do (&&, +)
			// also must encode # - it is not automatically encoded and would be interpreted as an anchor
			return Uri.EscapeUriString(path).Replace("#", "%23");
		}

		/// <summary>
		/// The data URI type follows the file name: .jpg or jpeg endings give JPEG, .gif gives GIF,
		/// and anything else PNG. The image is re-encoded in that format.
		/// </summary>
		public static void GetBase64EncodedImageSource(StringBuilder sb, Image img, string location, long fileSize)
		{
			ImageFormat imgFormat = ImageFormat.Png;

			if (location.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || location.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase))
				imgFormat = ImageFormat.Jpeg;
			else if (location.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
				imgFormat = ImageFormat.Gif;

			if (imgFormat == ImageFormat.Jpeg)
				sb.Append("data:image/jpeg;base64,");
			else if (imgFormat == ImageFormat.Gif)
				sb.Append("data:image/gif;base64,");
			else
				sb.Append("data:image/png;base64,");

			// Capacity grows to hold an estimate of 4 characters per 3 bytes plus 3. A 3000-byte
			// file needs 4003, so with 100 characters free the capacity rises by 3903.
			if (fileSize > 0 && fileSize < int.MaxValue)
			{
				int remainder = sb.Capacity - sb.Length;
				long newLength = (((fileSize) / 3) * 4) + 3;
				if (newLength > remainder)
				{
					sb.Capacity += (int)(newLength - remainder);
				}
			}

			img.SaveAsBase64(sb, imgFormat);
		}

		private void CreateInsertImageHtml(StringBuilder sb, string location)
		{
			Image img = null;
			Size newImgSize = Size.Empty;

			if (this.InsertImagesAsBase64Encoded && !IsSvgImage(location))
			{
				if (!File.Exists(location))
					return;

				long fileSize = new FileInfo(location).Length;

				try
				{
					img = Image.FromFile(location);
				}
				catch (Exception ex)
				{
					if (ex is OutOfMemoryException)
					{
						GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
						GC.Collect();

						ex = new Exception(string.Format(Resources.htmleditorcontrol_base.UnknownImage, location));
					}

					MessageBox.Show(ex.Message, Resources.htmleditorcontrol_base.ImageError, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				sb.Append("<img src=\"");
				GetBase64EncodedImageSource(sb, img, location, fileSize);
			}
			else
			{
				sb.Append("<img src=\"file://");
				sb.Append(encodePath(location.Replace("\\", "/")));
			}

			// With a preset insert size, an SVG takes the preset as is, and other images are
			// scaled to fit it after EXIF rotation. Width and height are written only when the
			// scaled size differs from the stored size. Any failure here just leaves them out.
			if (this.defaultImageInsertSize != ImageSize.Custom && this.defaultImageInsertSize != ImageSize.Default)
			{
				if (IsSvgImage(location))
				{
					// svg does not have dimensions -> take the default image size from the application options
					newImgSize = imageSizes[this.defaultImageInsertSize];
				}
				else
				{
					try
					{
						if (img == null)
							img = Image.FromFile(location);

						Size imgSize = img.GetImageSizeWithExifRotation();
						Size scaledSize = imgSize.GetScaledImageSize(imageSizes[this.defaultImageInsertSize]);

						if (scaledSize != img.Size)
							newImgSize = scaledSize;
					}
					catch
					{ }
				}
			}

			// The image is disposed before the attributes are written, whether it was loaded for
			// encoding or for sizing.
			if (img != null)
				img.Dispose();

			if (!newImgSize.IsEmpty)
			{
				sb.Append("\" border=\"0\" width=\"");
				sb.Append(newImgSize.Width);
				sb.Append("\" height=\"");
				sb.Append(newImgSize.Height);
				sb.Append("\"/>");
			}
			else
			{
				sb.Append("\" border=\"0\" />");
			}
		}

		private int countPressedKeysWithoutCtrlShift()
		{
			// Counts keys whose state byte has the high bit set, after clearing every Shift and
			// Ctrl entry. A result of 0 means that no key other than Shift and Ctrl is down.
			byte[] keyboardState = new byte[256];
			Win32.GetKeyboardState(keyboardState);

			keyboardState[Win32.VK_SHIFT] = 0;
			keyboardState[Win32.VK_CONTROL] = 0;
			keyboardState[Win32.VK_LSHIFT] = 0;
			keyboardState[Win32.VK_RSHIFT] = 0;
			keyboardState[Win32.VK_LCONTROL] = 0;
			keyboardState[Win32.VK_RCONTROL] = 0;

			// count pressed keys
			return keyboardState.Count(kk => (kk & 0x80) == 0x80);
		}

		void FormInsertSymbol_SymbolSelected(object sender, FormInsertSymbol.SymbolSelectedEventArgs e)
		{
			// Inserts the chosen symbol in the form's font. The selection is cleared, FontName
			// changes only when the caret font differs ignoring case, and the symbol is then
			// inserted as text.
			var fontFamily = (sender as FormInsertSymbol)?.FontFamily;
			if (fontFamily == null)
				return;

			GetFontAttributes(font =>
			{
				this.SetSelectedText("");

				// set the font
				string newFamily = fontFamily.Name;
				if (!font.Name.Equals(newFamily, StringComparison.CurrentCultureIgnoreCase))
				{
					this.ExecuteJavaScript("document.execCommand('FontName', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(newFamily, false) + "');");
				}

				// insert symbol
				this.ExecuteJavaScript("document.execCommand('InsertText', false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(e.SelectedSymbol, false) + "');");
			});
		}

		private void InsertSymbolForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Disposes and forgets the form, so the next InsertSymbol creates a new one.
			this.insertSymbolForm?.Dispose();
			this.insertSymbolForm = null;
		}

		Rectangle getRectFromJSRect(CefDictionaryValue rectDictionary)
		{
			// Fractional JS coordinates are truncated: left 10.7 and right 50.2 give X 10 and
			// width 40.
			int left = (int)rectDictionary.GetDouble("left");
			int top = (int)rectDictionary.GetDouble("top");
			int right = (int)rectDictionary.GetDouble("right");
			int bottom = (int)rectDictionary.GetDouble("bottom");

			return new Rectangle(left, top, right - left, bottom - top);
		}

		private void execCommand(string command)
		{
			// Runs the command with no data argument and without the isLoaded test.
			string script = "document.execCommand(\"" + command + "\", false, null)";
			this.ExecuteJavaScript(script);
		}

		private void execCommand(string command, object data)
		{
			// The data is JS-encoded into a single-quoted literal.
			string script = "document.execCommand(\"" +
				command + "\", false, '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(data.ToString(), false) + "')";
			this.ExecuteJavaScript(script);
		}

		private void execCommandText(string command)
		{
			execCommandText(command, null);
		}

		private void execCommandText(string command, object data)
		{
			// Routes through the page's execCommandText helper under the isLoaded test. Data is
			// wrapped in single quotes without encoding, so callers encode it first; null becomes
			// JS null.
			ExecuteJavaScriptWithTest(string.Format("execCommandText('{0}', {1})", command, data == null ? "null" : "'" + data.ToString() + "'"));
		}

		/// <summary>
		/// An immutable snapshot of font properties and colours, taken by PaintFormat.
		/// </summary>
		private class TextFormatInfo
		{
			private HtmlFontProperty fontStyle;
			private Color textColor;
			private Color backColor;

			public HtmlFontProperty FontStyle { get { return fontStyle; } }
			public Color TextColor { get { return textColor; } }
			public Color BackColor { get { return backColor; } }

			public TextFormatInfo(HtmlFontProperty fontStyle, Color textColor, Color backColor)
			{
				this.fontStyle = fontStyle;
				this.textColor = textColor;
				this.backColor = backColor;
			}
		}

		public delegate void FontAttributesCallback(HtmlFontProperty font);
		public delegate void FontColorCallback(Color textClr, Color backClr);
		public delegate void ImageAttributesCallback(HtmlImageProperty imageProp);
		public delegate void SelectionAttributesCallback(HtmlSelectionProperty font);

		/// <summary>
		/// Class names shared with the injected scripts.
		/// </summary>
		public readonly string TransparentSelectionStyleName;
		public readonly string TableDesignStyleName;

		private Dictionary<ImageSize, Size> imageSizes;

		private ToolTip toolTipLink;
		private bool showLinkToolTip;

		private bool formatPainting;
		private bool capitalizeFirstLetter;
		private bool autoDetectURL;
		private bool readOnly;
		/// <summary>
		/// Mirrors the page's allowModify and is written into the script on first load.
		/// </summary>
		private bool allowModifyEvent;

		private bool shortcutsEnabled;

		/// <summary>
		/// False from each main-frame load start until OnDocumentChange finishes setup. Key presses
		/// are buffered while it is false.
		/// </summary>
		private bool loaded;
		private StringBuilder beforeLoadTextBuilder;
		/// <summary>
		/// Nesting depth of SuspendModifyEvents.
		/// </summary>
		private int suspendModifyCounter;

		/// <summary>
		/// A pending direction change, set in ProcessCmdKey and applied or cleared in OnKeyUp.
		/// </summary>
		private bool formatLtr;
		private bool formatRtl;

		private ImageSize defaultImageInsertSize;

		/// <summary>
		/// Non-null only while formatPainting is true.
		/// </summary>
		private TextFormatInfo paintFormatInfo;

		private FormInsertSymbol insertSymbolForm;

		private const string tableResizeBarsClassName = "table_resize_bar";
		/// <summary>
		/// The drag placeholder id is written into the page script on load and must match the id
		/// that the drag handlers remove.
		/// </summary>
		private const string dragDropSelectionId = "dragDropSelection";
		/// <summary>
		/// Compared with ModifierKeys and with key modifiers for link following and for the command
		/// shortcuts.
		/// </summary>
		private const Keys commandModifier = (Keys)0x80000;
		private string tableStyle;

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			// Removes the drag placeholder element when the drag leaves the control.
			string script = "id = '" + dragDropSelectionId + "'; ";
			script += @"
					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';
					";

			this.ExecuteJavaScript(script);
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);

			// On Mac, a dropped bitmap is saved to a temporary file and inserted as image HTML.
			// The drop point is made client-relative and divided by the scale factor, so at 1.5 a
			// client point of (300, 150) becomes (200, 100). Moving an internal drag deletes the
			// selection before inserting. The effect is set to None afterwards.
			if (drgevent.Effect == DragDropEffects.Copy || drgevent.Effect == DragDropEffects.Move)
			{
				StringBuilder script = StringBuilderCache.Acquire();

				// now insert paste, Chinese doesn't work when we hand over encoded JS string
				// so handle over Html/text and JS encode it in c#
				bool dropNotSupported = false;

				script.Append("var html = null, text = null, deleteSelected, x, y; ");

				if (drgevent.Data.GetDataPresent(DataFormats.Bitmap) && this.IsRunningOnMac())
				{
					Image img = drgevent.Data.GetData(DataFormats.Bitmap) as Image;
					string tempFilePath = img?.SaveToTemporaryFile();

					if (!string.IsNullOrEmpty(tempFilePath))
					{
						StringBuilder sb = new StringBuilder();
						CreateInsertImageHtml(sb, tempFilePath);
						script.Append("html = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(sb.ToString(), false) + "'; ");
					}
				}
				else if (drgevent.Data.GetDataPresent(DataFormats.Html))
				{
					string pasteText = ClipboardHelper.GetHtmlFromDataObject(drgevent.Data);
					script.Append("html = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(pasteText, false) + "'; ");
				}
				else if (drgevent.Data.GetDataPresent(DataFormats.Text))
				{
					string pasteText = drgevent.Data.GetData(DataFormats.Text) as string ?? string.Empty;
					script.Append("text = '" + JsUtils.JavaScriptStringEncodeNoXmlEmbed(pasteText, false) + "'; ");
				}
				else
				{
					dropNotSupported = true;
				}

				if (!dropNotSupported)
				{
					Point pt = PointToClient(new Point(drgevent.X, drgevent.Y));
					float scale = this.GetScaleFactor().Width;
					pt = new Point((int)(pt.X / scale), (int)(pt.Y / scale));

					script.Append("deleteSelected = ");
					script.Append(this.IsDragging && drgevent.Effect == DragDropEffects.Move? "true" : "false");
					script.Append("; ");

					script.Append("x = ");
					script.Append(pt.X.ToString());
					script.Append("; ");

					script.Append("y = ");
					script.Append(pt.Y.ToString());
					script.Append("; ");

					script.Append("id = '" + dragDropSelectionId + "'; ");

					script.Append(@"
					var span = document.getElementById(id);

					if (span) 
						span.outerHTML = '';

					var rng = document.caretRangeFromPoint(x, y);

					if (rng) {

						if (deleteSelected)
							document.execCommand('InsertText', false, '');

						var selection = document.getSelection();
						selection.removeAllRanges();
						selection.addRange(rng);
}
						if (html)
							document.execCommand('InsertHTML', false, html);
						else
							document.execCommand('InsertText', false, text);
					");

					this.ExecuteJavaScript(script.ToString());
				}

				StringBuilderCache.Release(script);

				drgevent.Effect = DragDropEffects.None;
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// HTML drags copy when Ctrl is held during an internal drag and move otherwise. Text
			// always moves. Any other data keeps the incoming effect.
			if (drgevent.Data.GetDataPresent(DataFormats.Html))
			{
				if ((drgevent.KeyState & (int)DragDropKeyStates.ControlKey) != 0 && this.IsDragging)
					drgevent.Effect = DragDropEffects.Copy;
				else
					drgevent.Effect = DragDropEffects.Move;
			}
			else if (drgevent.Data.GetDataPresent(DataFormats.Text))
			{
				drgevent.Effect = DragDropEffects.Move;
			}

			base.OnDragEnter(drgevent);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Also shows the page's drag caret at the pointer, scaled as in OnDragDrop.
			if (drgevent.Data.GetDataPresent(DataFormats.Html) || drgevent.Data.GetDataPresent(DataFormats.Text))
			{
				if ((drgevent.KeyState & (int)DragDropKeyStates.ControlKey) != 0 && this.IsDragging)
					drgevent.Effect = DragDropEffects.Copy;
				else
					drgevent.Effect = DragDropEffects.Move;

				Point pt = PointToClient(new Point(drgevent.X, drgevent.Y));
				float scale = this.GetScaleFactor().Width;
				pt = new Point((int)(pt.X / scale), (int)(pt.Y / scale));

				ExecuteJavaScriptWithTest(string.Format("showDragCaretOnPosition({0}, {1})", pt.X.ToString(), pt.Y.ToString()));
			}

			base.OnDragOver(drgevent);
		}

		private void ExecuteJavaScriptWithTest(string javaScript)
		{
			// Runs the script only once the page defines isLoaded, so commands sent before the
			// editor scripts are injected do nothing. Braces are doubled for string.Format.
			base.ExecuteJavaScript(string.Format("if (typeof(isLoaded) !== 'undefined') {{ {0} }}", javaScript));
		}		
	}
}
