/*
 * Holds the settings of one HTML table as plain properties: caption, border, size, spacing,
 * alignment and texts. Three small enums give the choices for horizontal alignment, caption place
 * and width unit.
 */
namespace HtmlEditorControl
{
	/// <summary>
	/// The properties of a table.
	/// </summary>
	public class HtmlTableProperty
	{
		/// <summary>
		/// With reset, the defaults of a new table: 3 by 3, border 1, half the page wide.
		/// </summary>
		public HtmlTableProperty(bool reset)
		{
			CaptionText = string.Empty;
			Title = string.Empty;
			Summary = string.Empty;
			CaptionLocation = VerticalAlignOption.None;
			// Without reset, the numbers stay 0, and alignment and unit take their first values,
			// Left and Pixel.
			if (reset)
			{
				BorderSize = 1;
				TableRows = 3;
				TableColumns = 3;
				CellPadding = 1;
				CellSpacing = 2;
				TableWidth = 50;
				// The width is read with its unit: 50 with Percent is half the page, while 50 with
				// Pixel is 50 pixels.
				TableWidthMeasurement = MeasurementOption.Percent;
			}
		}

		public string CaptionText { get; set; }
		public HorizontalAlignOption CaptionAlignment { get; set; }
		public VerticalAlignOption CaptionLocation { get; set; }
		public byte BorderSize { get; set; }
		public HorizontalAlignOption TableAlignment { get; set; }
		public byte TableRows { get; set; }
		public byte TableColumns { get; set; }
		public byte CellPadding { get; set; }
		public byte CellSpacing { get; set; }
		public ushort TableWidth { get; set; }
		public MeasurementOption TableWidthMeasurement { get; set; }
		public string Title { get; set; }
		public string Summary { get; set; }
	}

	public enum HorizontalAlignOption
	{
		Left,
		Center,
		Right,
	}

	public enum VerticalAlignOption
	{
		None,
		Top,
		Bottom,
	}

	public enum MeasurementOption
	{
		Pixel,
		Percent,
	}
}
