using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace MailClient.Common.UI
{
	public static class ImageExtensions
	{
		const int ExifOrientation = 0x0112;

		public static void SaveAsBase64(this Image image, StringBuilder sb, ImageFormat format)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, format);
				sb.Append(Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length));
			}
		}

		/// <summary>
		/// The size as shown: an EXIF orientation of 5 to 8 turns the image by a quarter.
		/// </summary>
		public static Size GetImageSizeWithExifRotation(this Image image)
		{
			var orientation = image.PropertyIdList.Contains(ExifOrientation) ? image.GetPropertyItem(ExifOrientation).Value[0] : 1;
			return orientation >= 5 && orientation <= 8 ? new Size(image.Height, image.Width) : image.Size;
		}

		/// <summary>
		/// The size made to fit within the bounds, proportions kept; a smaller size is kept.
		/// </summary>
		public static Size GetScaledImageSize(this Size size, Size bounds)
		{
			if (size.Width <= bounds.Width && size.Height <= bounds.Height)
				return size;
			double scale = Math.Min((double)bounds.Width / size.Width, (double)bounds.Height / size.Height);
			return new Size((int)Math.Round(size.Width * scale), (int)Math.Round(size.Height * scale));
		}

		/// <summary>
		/// The image as a PNG file in the temporary folder; its path.
		/// </summary>
		public static string SaveToTemporaryFile(this Image image)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			image.Save(path, ImageFormat.Png);
			return path;
		}
	}
}
