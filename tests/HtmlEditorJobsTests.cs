/*
 * Drives the HTML editor control end to end, using the helpers from HtmlEditorTests to host the
 * editor, run script in its page, read the recorded editing commands joined by |, answer modal
 * dialogs and poll script conditions. Callback turns each asynchronous getter into a blocking call
 * by storing the first non-null result. Before calling a getter, the tests set page variables such
 * as values, states, computed and selectedElm, so each check shows how the C# side parses the
 * page's answer. The tests cover selection state, clipboard and shortcuts, links, images, tables,
 * dialogs, drops, events, settings and static helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using HtmlEditorControl;
using Xunit;
using static Tests.HtmlEditorTests;

namespace Tests
{
	public class HtmlEditorJobsTests
	{
		/// <summary>
		/// T must be a reference type because null means that no answer has come yet, so a getter
		/// that answers null would not end the wait.
		/// </summary>
		static T Callback<T>(Action<Action<T>> call) where T : class
		{
			T result = null;
			Ui.Run(() => call(r => result = r));
			Ui.WaitFor(() => result != null, typeof(T).Name);
			return result;
		}

		[Fact]
		public void ReadsTheStateOfTheSelection()
		{
			var (form, editor) = Host("<p id='p'><span id='b'>text</span></p><ul><li id='li'>item</li></ul>");
			try
			{
				// The caret is in bold text: the stand-in has no CSS, the page gives the style.
				Run(editor, "var b = document.getElementById('b'); b.style = { fontWeight: 'bold' }; select(b); values = { fontName: \"'Times New Roman'\", fontsize: '5', ForeColor: 'rgb(255, 0, 0)' }; states = ['bold', 'underline', 'justifyCenter']; computed = { 'font-size': '13.5px', 'background-color': 'rgba(0, 0, 0, 0)' };");
				var font = Callback<HtmlFontProperty>(c => editor.GetFontAttributes(f => c(f)));
				Assert.Equal("Times New Roman", font.Name);
				// fontsize '5' maps to Large, the quoted font name loses its quotes, 13.5px
				// becomes RealSize 13.5 in Pixel units, and justifyCenter in states gives Center.
				Assert.Equal(HtmlFontSize.Large, font.Size);
				Assert.True(font.Bold && font.Underline && !font.Italic && !font.Strikeout);
				Assert.Equal(13.5f, font.RealSize);
				Assert.Equal(GraphicsUnit.Pixel, font.RealSizeUnit);
				Assert.Equal(HtmlTextAlignment.Center, font.Alignment);
				Assert.Equal(HtmlTextDirection.LeftToRight, font.Direction);

				var colors = Callback<Tuple<Color, Color>>(c => editor.GetFontColor((text, back) => c(Tuple.Create(text, back))));
				Assert.Equal(Color.FromArgb(255, 255, 0, 0), colors.Item1);
				// A transparent background of rgba(0, 0, 0, 0) is reported as Color.Empty, as
				// GetColorFromString gives.
				Assert.Equal(Color.Empty, colors.Item2);

				var selection = Callback<HtmlSelectionProperty>(c => editor.GetSelectionAttributes(p => c(p)));
				Assert.False(selection.TableSelected);
				Assert.Equal("text", selection.CurrentWord);

				Run(editor, "select(document.getElementById('li'))");
				// With the selection in an li of a ul, the list style is disc and the paste
				// context is the tag name UL.
				Assert.Equal("disc", Callback<string>(c => editor.GetListAttributes(l => c(l))));
				Assert.Equal("UL", Callback<string>(c => editor.GetPasteContext(t => c(t))));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void FontAttributesAreParsedFromThePageAnswer()
		{
			var (form, editor) = Host("<p>t</p><img id='img' src='x.png'>");
			try
			{
				// Values that cannot be parsed pass through or fall back: the font name '' is kept
				// as written, fontsize 'x' gives size 0, 10pt gives Point units, dir=rtl on the
				// body gives RightToLeft, and no justify state leaves Left.
				Run(editor, "values = { fontName: \"''\", fontsize: 'x' }; states = ['bold', 'italic']; computed = { 'font-size': '10pt' }; document.body.setAttribute('dir', 'rtl');");
				var font = Callback<HtmlFontProperty>(c => editor.GetFontAttributes(f => c(f)));
				Assert.Equal("''", font.Name);
				Assert.Equal((HtmlFontSize)0, font.Size);
				Assert.Equal(10f, font.RealSize);
				Assert.Equal(GraphicsUnit.Point, font.RealSizeUnit);
				Assert.Equal(HtmlTextAlignment.Left, font.Alignment);
				Assert.Equal(HtmlTextDirection.RightToLeft, font.Direction);
				Assert.True(font.Bold && font.Italic);

				// With an image selected, every style flag is off.
				Run(editor, "selectedElm = document.getElementById('img'); computed = { 'font-size': '12em' };");
				font = Callback<HtmlFontProperty>(c => editor.GetFontAttributes(f => c(f)));
				Assert.False(font.Bold || font.Italic || font.Underline);
				// 12em is neither px nor pt, so RealSize falls to 0.
				Assert.Equal(0f, font.RealSize);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ImageAttributesMatchThePresets()
		{
			var (form, editor) = Host("<img id='img' src='x.png'>");
			try
			{
				// Read sets the size attributes and a fixed naturalWidth, then asks for the
				// attributes; Size follows the displayed size and RealImageSize follows
				// naturalWidth.
				HtmlImageProperty Read(string size, int naturalWidth)
				{
					Run(editor, "var img = document.getElementById('img'); selectedElm = img; " + size + " Object.defineProperty(img, 'naturalWidth', { value: " + naturalWidth + ", configurable: true });");
					return Callback<HtmlImageProperty>(c => editor.GetImageAttributes(p => c(p)));
				}
				// 320x200 matches Small and a natural width of 700 counts as Medium; 1000x768 is
				// Large; 100x100 matches no preset and is Custom; a natural width of 10 is Custom;
				// with no width or height attributes the size is Default, even though the element
				// reports 320x240.
				var image = Read("img.width = 320; img.height = 200;", 700);
				Assert.Equal(ImageSize.Small, image.Size);
				Assert.Equal(ImageSize.Medium, image.RealImageSize);
				Assert.Equal(new Size(320, 200), image.DisplaySize);
				Assert.EndsWith("/x.png", image.Url);
				Assert.Equal(ImageSize.Large, Read("img.width = 1000; img.height = 768;", 2000).Size);
				Assert.Equal(ImageSize.Custom, Read("img.width = 100; img.height = 100;", 10).Size);
				Assert.Equal(ImageSize.Custom, Read("", 10).RealImageSize);
				Assert.Equal(ImageSize.Default, Read("img.removeAttribute('width'); img.removeAttribute('height'); Object.defineProperty(img, 'width', { value: 320 }); Object.defineProperty(img, 'height', { value: 240 });", 10).Size);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ClipboardUndoAndTheShortcuts()
		{
			var (form, editor) = Host("<p id='p'>some <b>bold</b></p>");
			try
			{
				Run(editor, "select(document.getElementById('p'))");
				// Cut puts both plain text and HTML on the clipboard, then deletes the selection
				// by recording insertText with empty text.
				Ui.Run(() => editor.Cut());
				Assert.Equal("insertText:", Calls(editor, 1));
				Assert.Equal("some bold", Ui.Run(() => Clipboard.GetText()));
				Assert.Contains("some <b>bold</b>", Ui.Run(() => (string)Clipboard.GetData(DataFormats.Html)));

				// Each Paste uses the next mode: User inserts the handler's HTML, Cancel inserts
				// nothing and SystemNoFormat inserts the escaped clipboard text; BeforePaste
				// appends ! to each. PastePlain wraps the escaped text in a span, and the two
				// spaces become a space plus &nbsp;.
				var modes = new Queue<PasteMode>(new[] { PasteMode.User, PasteMode.Cancel, PasteMode.SystemNoFormat });
				editor.PasteNeeded += (s, e) => { e.Mode = modes.Dequeue(); e.PasteHtml = "<i>mine</i>"; };
				editor.BeforePaste += (s, e) => e.PasteHtml += "!";
				Ui.Run(() => { Clipboard.SetText("a  b"); editor.Paste(); editor.Paste(); editor.Paste(); editor.PastePlain(); });
				Assert.EndsWith("|insertHTML:<i>mine</i>!|insertHTML:a &nbsp;b!|insertHTML:<span>a &nbsp;b</span>!", Calls(editor, 4));

				// Shortcuts: Command with a letter, unless switched off; copy even when read-only.
				Ui.Run(() => Assert.True(editor.Key(KeysCommand | Keys.B)));
				// Only Command+B adds a recorded command here; Command+Z and Command+A leave the
				// list ending in bold.
				Ui.Run(() => editor.Key(KeysCommand | Keys.Z));
				Ui.Run(() => editor.Key(KeysCommand | Keys.A));
				Assert.EndsWith("|bold", Calls(editor, 5));
				editor.ShortcutsFormattingEnabled = false;
				Ui.Run(() => editor.Key(KeysCommand | Keys.I));
				editor.ShortcutsEnabled = false;
				Ui.Run(() => Assert.True(editor.Key(KeysCommand | Keys.X)));
				editor.ReadOnly = true;
				Ui.Run(() => editor.Key(Keys.Tab));
				Run(editor, "calls.push('mark')");
				Assert.EndsWith("|bold|mark", Calls(editor, 6));
				editor.ShortcutsEnabled = true;
				// Clearing the clipboard first means the wait can only pass if Command+C copies
				// while read-only.
				Ui.Run(() => { Clipboard.Clear(); editor.Key(KeysCommand | Keys.C); });
				Ui.WaitFor(() => Clipboard.GetText() == "some bold", "copy in read-only");
				editor.ReadOnly = false;
				// Tab in an editable page inserts four &nbsp; entities through InsertHTML.
				Ui.Run(() => editor.Key(Keys.Tab));
				Assert.EndsWith("|mark|InsertHTML:&nbsp;&nbsp;&nbsp;&nbsp;", Calls(editor, 7));

				// Window messages: cut, copy and paste go through the editor's own handlers.
				Ui.Run(() => WinApi.Win32.SendMessage(editor.Handle, WinApi.Win32.WM_CUT, IntPtr.Zero, IntPtr.Zero));
				Assert.EndsWith("|insertText:", Calls(editor, 8));
				// EM_SETSEL with zero arguments leaves a non-null selected DOM range in the web
				// view.
				Ui.Run(() => WinApi.Win32.SendMessage(editor.Handle, WinApi.Win32.EM_SETSEL, IntPtr.Zero, IntPtr.Zero));
				Assert.NotNull(editor.Browser.GetHost().GetWebView().SelectedDomRange);
				Ui.Run(() => editor.Undo());
				Ui.Run(() => editor.Redo());
			}
			finally
			{
				Close(form);
			}
		}

		/// <summary>
		/// Combined with letter keys to form the Command shortcuts used above.
		/// </summary>
		const Keys KeysCommand = (Keys)0x80000;

		[Fact]
		public void LinksAreInsertedEditedRemovedAndShown()
		{
			var (form, editor) = Host("<p id='p'>text <a id='a' href='http://old/'>old</a></p>");
			try
			{
				Run(editor, "select(document.getElementById('p').firstChild)");
				// With plain text selected, InsertLink with a URI records createLink with that
				// address.
				Ui.Run(() => editor.InsertLink(new Uri("http://new/"), "new"));
				Assert.Equal("createLink:http://new/", Calls(editor, 1));

				Run(editor, "select(document.getElementById('a'))");
				// With no arguments, InsertLink opens FormEnterHref, and the fourth child of its
				// first control is the address box; a new address rewrites the existing href,
				// while an empty one removes the link.
				Ui.Run(() => editor.InsertLink());
				Answer<FormEnterHref>(f => ((TextBox)f.Controls[0].Controls[3]).Text = "http://changed/", DialogResult.Yes);
				WaitForScript(editor, "document.getElementById('a').getAttribute('href') == 'http://changed/'");

				Run(editor, "select(document.getElementById('a'))");
				Ui.Run(() => editor.InsertLink());
				Answer<FormEnterHref>(f => ((TextBox)f.Controls[0].Controls[3]).Text = "", DialogResult.Yes);
				WaitForScript(editor, "document.querySelector('a') == null");

				Ui.Run(() => editor.RemoveLink());
				Assert.EndsWith("|unlink", Calls(editor, 2));

				var urls = new List<string>();
				// The handler receives the address decoded, so %20 arrives as a space, and it can
				// replace the text that is shown.
				editor.LinkUrlNeeded += (s, e) => { urls.Add(e.Url); e.Url = "shown"; };
				Ui.Run(() => editor.SetSelectedHtml("x"));
				// A fixed rectangle on the element gives the hover handler a position for the link
				// tooltip.
				Run(editor, "document.body.innerHTML += \"<a id='b' href='http://tip/%20x'>tip</a>\"; var b = document.getElementById('b'); " +
					"b.getBoundingClientRect = function () { return { left: 1, top: 2, right: 30, bottom: 12 }; }; linkMouseEnter(b);");
				Ui.WaitFor(() => urls.Count == 1, "link tooltip");
				Assert.Equal("http://tip/ x", urls[0]);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void ImagesAreInsertedAndChanged()
		{
			var (form, editor) = Host("<p id='p'>t</p><img id='img' src='x.png' width='10' height='10'>");
			var png = Path.Combine(Path.GetTempPath(), "wide.png");
			// The SVG name holds a space and a # so that both kinds of escaping in the file URL
			// are tested.
			var svg = Path.Combine(Path.GetTempPath(), "pic #1.svg");
			using (var bitmap = new Bitmap(800, 600))
				bitmap.Save(png, ImageFormat.Png);
			File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg'/>");
			try
			{
				editor.InsertImagesAsBase64Encoded = true;
				// The missing file inserts nothing, so two calls are expected. Both real images
				// are scaled to 320x240: the PNG is embedded as base64, while the SVG stays a file
				// URL despite the base64 setting.
				Ui.Run(() => { editor.InsertImage(png + ".missing"); editor.InsertImage(png); editor.InsertImage(svg); });
				var calls = Calls(editor, 2).Split('|');
				Assert.StartsWith("insertHTML:<img src=\"data:image/png;base64,iVBOR", calls[0]);
				Assert.EndsWith("\" border=\"0\" width=\"320\" height=\"240\"/>", calls[0]);
				// EscapeUriString leaves # alone, so %23 is substituted here to match the inserted
				// address.
				Assert.Equal("insertHTML:<img src=\"file://" + Uri.EscapeUriString(svg).Replace("#", "%23") + "\" border=\"0\" width=\"320\" height=\"240\"/>", calls[1]);

				Ui.Run(() => editor.InsertImageAsLink());
				// Quotes in the alt text are written as &quot; entities.
				Answer<FormEnterImageAsLink>(f => { f.HrefLink = "http://pic/a.png"; f.AltText = "a \"pic\""; }, DialogResult.Yes);
				Assert.EndsWith("|insertHTML:<IMG src=\"http://pic/a.png\" border=\"0\" alt=\"a &quot;pic&quot;\"/>", Calls(editor, 3));

				Run(editor, "selectedElm = document.getElementById('img'); Object.defineProperty(selectedElm, 'naturalWidth', { value: 400 }); Object.defineProperty(selectedElm, 'naturalHeight', { value: 200 });");
				// Medium sets 640x480, whatever the 400x200 natural size of the image.
				Ui.Run(() => { editor.SetImageSrc("y.png"); editor.SetImageAlt("alt"); editor.SetImageSize(ImageSize.Medium); });
				WaitForScript(editor, "selectedElm.getAttribute('src') == 'y.png' && selectedElm.alt == 'alt' && selectedElm.width == 640 && selectedElm.height == 480");
				Ui.Run(() => editor.SetImageSrcNoValidation(sb => sb.Append("z.png")));
				// Default removes the width attribute, and Custom has no fixed size, so
				// SetImageSize rejects it.
				Ui.Run(() => editor.SetImageSize(ImageSize.Default));
				WaitForScript(editor, "selectedElm.getAttribute('src') == 'z.png' && !selectedElm.hasAttribute('width')");
				Assert.Throws<ArgumentException>(() => editor.SetImageSize(ImageSize.Custom));

				Ui.Run(() => editor.ShowImageProperties());
				// The dialog asks for 100x100, but the height becomes 50, which keeps the 400x200
				// natural ratio: 100 * 200 / 400 = 50.
				Answer<FormImageProperties>(f => { f.ImageWidth = 100; f.ImageHeight = 100; }, DialogResult.OK);
				WaitForScript(editor, "selectedElm.width == 100 && selectedElm.height == 50");
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void Base64SourceFormatFollowsTheExtension()
		{
			using (var bitmap = new Bitmap(4, 4))
			{
				string Source(string location)
				{
					var sb = new StringBuilder();
					// The format follows the extension without regard to case: JPG and jpeg give
					// JPEG, gif gives GIF, and other extensions such as bmp fall back to PNG.
					HtmlEditorBrowser.GetBase64EncodedImageSource(sb, bitmap, location, 30);
					return sb.ToString();
				}
				Assert.StartsWith("data:image/jpeg;base64,/9j/", Source("a.JPG"));
				Assert.StartsWith("data:image/jpeg;base64,", Source("a.jpeg"));
				Assert.StartsWith("data:image/gif;base64,R0lG", Source("a.gif"));
				Assert.StartsWith("data:image/png;base64,iVBOR", Source("a.bmp"));
			}
		}

		[Fact]
		public void TablesAreInsertedAndEdited()
		{
			var (form, editor) = Host("<table id='t' border='1' width='300px'><tr><td id='c'>1</td><td>2</td></tr></table>");
			try
			{
				// Two rows of three cells give 2 tr tags and 6 td tags, inserted through
				// InsertHTML with a border.
				Ui.Run(() => editor.InsertTable(2, 3));
				var html = Calls(editor, 1);
				Assert.StartsWith("InsertHTML:<table border=\"1\"", html);
				Assert.Equal(2, html.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 1);
				Assert.Equal(6, html.Split(new[] { "<td>" }, StringSplitOptions.None).Length - 1);

				// With the selection outside any table, the dialog's answer inserts a new table.
				Ui.Run(() => editor.InsertOrEditTable());
				Answer<FormTableProperties>(f => f.TableProperties.TableRows = 1, DialogResult.OK);
				Assert.StartsWith("InsertHTML:<table", Calls(editor, 2).Split('|')[1]);

				// The stand-in reflects no table width: the page gives it.
				Run(editor, "select(document.getElementById('c')); document.getElementById('t').width = '300px';");
				var shown = "";
				Ui.Run(() => editor.InsertOrEditTable());
				Answer<FormTableProperties>(f =>
				{
					var p = f.TableProperties;
					shown = p.TableColumns + " " + p.TableWidth + " " + p.TableWidthMeasurement + " " + p.BorderSize;
					p.TableRows = 3;
					p.TableWidth = 50;
					p.TableWidthMeasurement = MeasurementOption.Percent;
				}, DialogResult.OK);
				// Editing the existing table shows its 2 columns, 300 pixel width and border 1;
				// the answer grows it to 3 rows with a width of 50%.
				Assert.Equal("2 300 Pixel 1", shown);
				WaitForScript(editor, "document.getElementById('t').rows.length == 3 && document.getElementById('t').width == '50%'");

				// The resize frame stays out of the edited HTML.
				Run(editor, "document.getElementById('t').getBoundingClientRect = function () { return { left: 0, top: 0, width: 50, height: 20 }; };");
				Ui.Run(() => { editor.InsertTableRow(); editor.InsertTableColumn(); });
				WaitForScript(editor, "document.getElementById('t').rows.length == 4 && document.getElementById('t').rows[0].cells.length == 3 && document.querySelector('.table_resize_bar') != null");
				Assert.DoesNotContain("table_resize_bar", Callback<string>(c => editor.GetCleanedInnerHtml(h => c(h), MailClient.Common.UI.Controls.CefWebBrowserEx.HtmlCleanType.SpanNoAttributes)));
				// DeleteTableColumn removes the column of the current cell, leaving 2; after that,
				// selecting a cell in row 1 and deleting the row leaves 3 rows.
				Ui.Run(() => editor.DeleteTableColumn());
				WaitForScript(editor, "document.getElementById('t').rows[1].cells.length == 2");
				Run(editor, "select(document.getElementById('t').rows[1].cells[0])");
				Ui.Run(() => editor.DeleteTableRow());
				WaitForScript(editor, "document.getElementById('t').rows.length == 3");
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void FindAndReplaceDialog()
		{
			var (form, editor) = Host();
			try
			{
				Ui.Run(() => editor.ShowFindReplaceDialog(true));
				Ui.WaitFor(() => Application.OpenForms.OfType<FormFindAndReplace>().Any(), "find dialog");
				var dialog = Ui.Run(() => Application.OpenForms.OfType<FormFindAndReplace>().First());
				// The fields are reached by child order: 1 is the find box, 3 the replace box, and
				// 7, 9 and 11 are the buttons pressed below.
				var fields = dialog.Controls[0].Controls;
				Ui.Run(() => { ((TextBox)fields[1]).Text = "cat"; ((TextBox)fields[3]).Text = "dog"; });
				void Click(int index) => Ui.Run(() => ((Button)fields[index]).PerformClick());
				Click(7);
				WaitForScript(editor, "finds.join() == 'cat:false'");
				Click(9);
				Assert.Equal("InsertText:dog", Calls(editor, 1));
				// A second Replace finds nothing more, so it shows a message captioned Replace and
				// records no new command.
				Click(9);
				Assert.Equal("Replace", MessageBoxCaption());
				Assert.Equal("InsertText:dog", Calls(editor, 1));
				Click(11);
				Assert.Equal("Replace All", MessageBoxCaption());
				Ui.Run(() => dialog.DialogResult = DialogResult.Cancel);
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void TextAndHtmlDialogs()
		{
			var (form, editor) = Host("<p>old <span>plain</span></p>");
			try
			{
				// The insert dialogs are queued with BeginInvoke, so Ui.Run returns before the
				// modal dialog opens and Answer can fill it in.
				Ui.Run(() => editor.BeginInvoke(new MethodInvoker(editor.ShowInsertTextDialog)));
				Answer<FormEditHtml>(f => f.HTML = "typed", DialogResult.OK);
				// The text dialog records insertText, and the HTML dialog records insertHTML.
				Assert.Equal("insertText:typed", Calls(editor, 1));
				Ui.Run(() => editor.BeginInvoke(new MethodInvoker(editor.ShowInsertHtmlDialog)));
				Answer<FormEditHtml>(f => f.HTML = "<b>html</b>", DialogResult.OK);
				Assert.Equal("insertText:typed|insertHTML:<b>html</b>", Calls(editor, 2));

				string shown = null;
				Ui.Run(() => editor.EditHtml());
				Answer<FormEditHtml>(f => { shown = f.HTML; f.HTML = "<p>new</p>"; }, DialogResult.OK);
				// The edit dialog shows the body with attribute-less spans removed, and its OK
				// result replaces the whole body.
				Assert.Equal("<p>old plain</p>", shown);
				WaitForScript(editor, "document.body.innerHTML == '<p>new</p>'");
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void DateTimeAndSymbols()
		{
			var (form, editor) = Host();
			try
			{
				Ui.Run(() => editor.InsertDateTime());
				// The inserted text starts with today's long date in the current culture, so
				// StartsWith allows whatever follows it.
				Assert.StartsWith("insertText:" + DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern), Calls(editor, 1));

				Run(editor, "values = { fontName: 'Arial' };");
				Ui.Run(() => editor.InsertSymbol());
				Ui.WaitFor(() => Application.OpenForms.OfType<FormInsertSymbol>().Any(), "symbol form");
				// Clicking the © button in the symbol form inserts the character with InsertText.
				Ui.Run(() => Application.OpenForms.OfType<FormInsertSymbol>().First().Controls[0].Controls.OfType<Button>().First(b => b.Text == "©").PerformClick());
				var calls = Calls(editor, 4).Split('|');
				Assert.Equal("InsertText:©", calls.Last());
				Ui.Run(() => editor.InsertSymbol());
				Ui.Run(() => Application.OpenForms.OfType<FormInsertSymbol>().First().Close());
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void DroppedHtmlAndTextAreInserted()
		{
			var (form, editor) = Host();
			try
			{
				var html = new DataObject();
				// Clipboard HTML header: its five lines come to 105 characters, so StartFragment
				// 105 and EndFragment 116 select exactly the 11 characters of <b>bold</b>.
				html.SetData(DataFormats.Html, "Version:0.9\r\nStartHTML:0000000000\r\nEndHTML:0000000000\r\nStartFragment:0000000105\r\nEndFragment:0000000116\r\n<b>bold</b>");
				Ui.Run(() => editor.Drop(html, DragDropEffects.Copy));
				Ui.Run(() => editor.Drop(new DataObject(DataFormats.Text, "plain"), DragDropEffects.Move));
				Ui.Run(() => editor.Drop(new DataObject(DataFormats.Bitmap, new Bitmap(2, 2)), DragDropEffects.Copy));
				// The bitmap drop inserts nothing; only the HTML and text drops are recorded.
				Assert.Equal("InsertHTML:<b>bold</b>|InsertText:plain", Calls(editor, 2));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void EventsAndSettingsTakeEffect()
		{
			// The action types k before the first load, and the end of this test checks that the
			// key is not typed again.
			var (form, editor) = Host("<p id='p'>text</p><p id='c'><span>bold</span>x</p><p id='d'>x</p><iframe srcdoc='<p>inner</p>'></iframe>", e => e.Type('k'));
			try
			{
				int modified = 0, selectionChanged = 0;
				editor.Modified += (s, e) => modified++;
				editor.SelectionChanged += (s, e) => selectionChanged++;
				Run(editor, "execCommandText('bold', null); selectionChange();");
				Ui.WaitFor(() => modified == 1 && selectionChanged == 1, "modified and selection changed");

				// Suspends nest: only the last resume lets Modified through again.
				var frame = editor.Browser.GetMainFrame();
				// Two suspends and one resume leave one suspend active, so the italic command
				// keeps allowModify false.
				Ui.Run(() => { editor.SuspendModifyEvents(frame); editor.SuspendModifyEvents(frame); editor.ResumeModifyEvents(frame); });
				Run(editor, "execCommandText('italic', null);");
				Assert.False(Eval(editor, "allowModify").GetBool(0));
				Ui.Run(() => editor.ResumeModifyEvents(frame));
				Run(editor, "execCommandText('underline', null);");
				Ui.WaitFor(() => modified == 2, "modified after resume");

				// Settings reach the loaded page at once; only a sentence's first letter is capitalised.
				Ui.Run(() => { editor.AutoDetectURL = false; editor.CapitalizeFirstLetter = true; editor.ReadOnly = true; });
				WaitForScript(editor, "allowLinksDetect === false && capitalizeFirstLetter === true");
				Assert.False(editor.Browser.GetHost().GetWebView().Editable);
				// typed places a collapsed range at the end of a text node and fires onInput as if
				// the character before it had just been typed: in #c the x follows bold and stays
				// lower case, while in #d it starts the paragraph and becomes X.
				Run(editor, "function typed(node) { var r = document.createRange(); r.setStart(node, node.data.length); ranges = [r]; onInput({ inputType: 'insertText', data: 'x' }); } " +
					"typed(document.getElementById('c').lastChild); typed(document.getElementById('d').firstChild);");
				Assert.Equal("boldx X", Eval(editor, "document.getElementById('c').textContent + ' ' + document.getElementById('d').textContent").GetString(0));

				// Loaded again: the settings stay, the keys typed before the first load are not typed again.
				Run(editor, "var oldPage = true;");
				Ui.Run(() => editor.Load(editor.StartUrl));
				// The missing oldPage shows that a fresh page was loaded, while the settings and
				// the read-only state are applied again.
				WaitForScript(editor, "typeof oldPage == 'undefined' && typeof isLoaded != 'undefined' && allowModify && allowLinksDetect === false && capitalizeFirstLetter === true");
				Assert.False(editor.Browser.GetHost().GetWebView().Editable);
				// The calls list stays empty, so the k typed before the first load is not
				// replayed.
				Assert.Equal("", Eval(editor, "calls.join('|')").GetString(0));
			}
			finally
			{
				Close(form);
			}
		}

		[Fact]
		public void StaticHelpers()
		{
			// Two spaces become a space plus &nbsp;, angle brackets become entities and a newline
			// becomes <br>.
			Assert.Equal("a &nbsp;&lt;b&gt;<br>c", HtmlEditorBrowser.HtmlEscapePlain("a  <b>\nc"));
			Assert.True(HtmlEditorBrowser.IsSvgImage("x.SVG"));
			Assert.False(HtmlEditorBrowser.IsSvgImage("x.png"));
		}

		[Fact]
		public void NewLinesAreUnified()
		{
			// unifyNewLines is private and static, so it is reached by reflection; a lone \r
			// becomes \r\n, an existing \r\n is left alone, and null passes through.
			var unify = typeof(HtmlEditorBrowser).GetMethod("unifyNewLines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			Assert.Equal("a\r\nb\r\nc", unify.Invoke(null, new object[] { "a\rb\r\nc" }));
			Assert.Null(unify.Invoke(null, new object[] { null }));
		}
	}
}
