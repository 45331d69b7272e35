using System.Drawing;
using HtmlEditorControl;

namespace MailClient.HtmlConversion
{
	public static class HtmlFontConversion
	{
		/// <summary>
		/// The points at which the HTML sizes 1 to 7 start: 8, 10, 12, 14, 18, 24, 36.
		/// </summary>
		static readonly float[] sizeInPoints = { 8, 10, 12, 14, 18, 24, 36 };

		/// <summary>
		/// The HTML size nearest to a font size in points or pixels.
		/// </summary>
		public static HtmlFontSize FontSizeToHtml(float emSize, GraphicsUnit unit)
		{
			float points = unit == GraphicsUnit.Pixel ? emSize * 72 / 96 : emSize;
			int nearest = 0;
			for (int i = 1; i < sizeInPoints.Length; i++)
				if (System.Math.Abs(sizeInPoints[i] - points) < System.Math.Abs(sizeInPoints[nearest] - points))
					nearest = i;
			return (HtmlFontSize)(nearest + 1);
		}
	}
}
