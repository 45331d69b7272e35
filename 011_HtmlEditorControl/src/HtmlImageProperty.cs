using System.Drawing;

namespace HtmlEditorControl
{
	/// <summary>
	/// The selected image: its preset size as shown, its shown size, its natural size, the
	/// largest preset that its natural size reaches, its source and alternative text.
	/// </summary>
	public class HtmlImageProperty
	{
		public HtmlImageProperty(ImageSize size, Size displaySize, Size realSize, ImageSize realImageSize, string url, string altText)
		{
			Size = size;
			DisplaySize = displaySize;
			RealSize = realSize;
			RealImageSize = realImageSize;
			Url = url;
			AltText = altText;
		}

		public ImageSize Size { get; private set; }
		public Size DisplaySize { get; private set; }
		public Size RealSize { get; private set; }
		public ImageSize RealImageSize { get; private set; }
		public string Url { get; private set; }
		public string AltText { get; private set; }
	}

	/// <summary>
	/// Default: no size set; Custom: a size that is no preset.
	/// </summary>
	public enum ImageSize
	{
		Default,
		Custom,
		Small,
		Medium,
		Large,
	}

	/// <summary>
	/// The selection: in a table, the word at the caret and the caret's position in it.
	/// </summary>
	public class HtmlSelectionProperty
	{
		public bool TableSelected { get; set; }
		public string CurrentWord { get; set; }
		public int PositionInsideWord { get; set; }
	}
}
