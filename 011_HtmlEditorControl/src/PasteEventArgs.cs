using System;

namespace HtmlEditorControl
{
	/// <summary>
	/// The HTML that a paste inserts; a handler may change it.
	/// </summary>
	public class PasteEventArgs : EventArgs
	{
		public string PasteHtml { get; set; }
	}

	/// <summary>
	/// A handler chooses how to paste: the plain system paste unless it says otherwise.
	/// </summary>
	public class PasteNeededEventArgs : PasteEventArgs
	{
		public PasteMode Mode { get; set; } = PasteMode.System;
	}

	public enum PasteMode
	{
		/// <summary>The system paste, with HTML when the clipboard has it.</summary>
		System,
		/// <summary>The system paste of text only.</summary>
		SystemNoFormat,
		/// <summary>The handler's PasteHtml is pasted.</summary>
		User,
		/// <summary>Nothing is pasted.</summary>
		Cancel,
	}

	/// <summary>
	/// The URL of a link, to be shown; a handler may change it.
	/// </summary>
	public class LinkUrlNeededEventArgs : EventArgs
	{
		public LinkUrlNeededEventArgs(string url)
		{
			Url = url;
		}

		public string Url { get; set; }
	}
}
