/*
 * Shows a scrolling grid with one button for each character code from 0x21 to 0xFF in the given
 * font. Clicking a button raises SymbolSelected with that character and leaves the form open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.UI;

namespace HtmlEditorControl
{
	/// <summary>
	/// The symbols of a font; clicking one selects it.
	/// </summary>
	public class FormInsertSymbol : Form
	{
		public class SymbolSelectedEventArgs : EventArgs
		{
			public SymbolSelectedEventArgs(string selectedSymbol)
			{
				SelectedSymbol = selectedSymbol;
			}

			public string SelectedSymbol { get; private set; }
		}

		public event EventHandler<SymbolSelectedEventArgs> SymbolSelected;

		public FormInsertSymbol(FontFamily fontFamily)
		{
			FontFamily = fontFamily;
			Text = "Insert Symbol";
			ClientSize = new Size(520, 360);
			this.SetAppearance();
			var symbols = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
			var font = new Font(fontFamily, 14);
			// Starts after the space character; with the gap below, 94 plus 95 gives 189 buttons.
			for (int c = 0x21; c <= 0xFF; c++)
			{
				// Skips DEL, the C1 control codes and the no-break space, none of which shows as a
				// visible symbol.
				if (c >= 0x7F && c <= 0xA0)
					continue;
				// A fresh local on each pass, so every button's handler raises its own character.
				var symbol = ((char)c).ToString();
				var button = new Button { Text = symbol, Font = font, Size = new Size(32, 32) };
				button.Click += (sender, e) => SymbolSelected?.Invoke(this, new SymbolSelectedEventArgs(symbol));
				symbols.Controls.Add(button);
			}
			Controls.Add(symbols);
		}

		public FontFamily FontFamily { get; private set; }
	}
}
