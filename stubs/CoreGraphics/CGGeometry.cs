// Stand-ins for Xamarin.Mac's CoreGraphics geometry (macOS is a host these machines lack).
using System;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public CGPoint(nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public static readonly CGPoint Empty = new CGPoint(0, 0);

		public nfloat X { get; set; }

		public nfloat Y { get; set; }
	}

	public struct CGSize
	{
		public CGSize(nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public nfloat Width { get; set; }

		public nfloat Height { get; set; }
	}

	public struct CGRect
	{
		public CGRect(CGPoint location, CGSize size)
		{
			Location = location;
			Size = size;
		}

		public CGPoint Location { get; set; }

		public CGSize Size { get; set; }

		public static CGRect FromLTRB(nfloat left, nfloat top, nfloat right, nfloat bottom) =>
			new CGRect(new CGPoint(left, top), new CGSize(right - left, bottom - top));

		public nfloat GetMidX() => Location.X + Size.Width / 2;

		public nfloat GetMidY() => Location.Y + Size.Height / 2;

		public void Intersect(CGRect other)
		{
			double left = Math.Max(Location.X, other.Location.X), top = Math.Max(Location.Y, other.Location.Y);
			double right = Math.Min(Location.X + Size.Width, other.Location.X + other.Size.Width);
			double bottom = Math.Min(Location.Y + Size.Height, other.Location.Y + other.Size.Height);
			// No overlap gives an empty rect at zero here; Core Graphics gives CGRect.Null.
			this = right < left || bottom < top ? default : FromLTRB(left, top, right, bottom);
		}
	}
}

namespace CoreText
{
	/// <summary>
	/// CefBrowserHost names this namespace and uses nothing from it.
	/// </summary>
	static class CoreTextNamespace
	{
	}
}
