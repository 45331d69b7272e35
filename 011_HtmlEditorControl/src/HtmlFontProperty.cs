/*
 * Holds the font attributes at the selection as twelve settable properties, all filled by the one
 * constructor. Being settable, they can be edited in place in a property grid. Size is the HTML
 * size step, while RealSize and RealSizeUnit carry the measured size separately.
 */
using System.Drawing;

namespace HtmlEditorControl
{
	/// <summary>
	/// The font attributes at the selection.
	/// </summary>
	public class HtmlFontProperty
	{
		/// <summary>
		/// FormFontAttribute copies a font through this constructor, so a new property must be
		/// added here and to that copy.
		/// </summary>
		public HtmlFontProperty(string name, HtmlFontSize size, bool bold, bool italic, bool underline, bool strikeout, bool subscript, bool superscript, float realSize, GraphicsUnit realSizeUnit, HtmlTextAlignment alignment, HtmlTextDirection direction)
		{
			Name = name;
			Size = size;
			Bold = bold;
			Italic = italic;
			Underline = underline;
			Strikeout = strikeout;
			Subscript = subscript;
			Superscript = superscript;
			RealSize = realSize;
			RealSizeUnit = realSizeUnit;
			Alignment = alignment;
			Direction = direction;
		}

		public string Name { get; set; }
		public HtmlFontSize Size { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public bool Underline { get; set; }
		public bool Strikeout { get; set; }
		public bool Subscript { get; set; }
		public bool Superscript { get; set; }
		public float RealSize { get; set; }
		public GraphicsUnit RealSizeUnit { get; set; }
		public HtmlTextAlignment Alignment { get; set; }
		public HtmlTextDirection Direction { get; set; }
	}

	/// <summary>
	/// The HTML font sizes 1 to 7; 0 when unknown.
	/// </summary>
	public enum HtmlFontSize
	{
		/// <summary>
		/// Zero stands apart from the seven steps, so a cast from an int of 0 gives Default.
		/// </summary>
		Default = 0,
		xxSmall = 1,
		xSmall = 2,
		Small = 3,
		Medium = 4,
		Large = 5,
		xLarge = 6,
		xxLarge = 7,
	}

	public enum HtmlTextAlignment
	{
		/// <summary>
		/// First member, so a default alignment is Left.
		/// </summary>
		Left,
		Center,
		Right,
		Justify,
	}

	public enum HtmlTextDirection
	{
		/// <summary>
		/// First member, so a default direction is Unspecified rather than either way.
		/// </summary>
		Unspecified,
		LeftToRight,
		RightToLeft,
	}
}
