// Stand-in for macOS Foundation's NSBundle (macOS is a host these machines lack).
// A bundle is the folder of a program; its Info.plist lies in it or, as in Contents/MacOS, one level up.
using System;
using System.IO;
using System.Xml.Linq;

namespace Foundation
{
	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle(AppDomain.CurrentDomain.BaseDirectory);

		public NSDictionary InfoDictionary { get; } = new NSDictionary();

		public NSBundle(string path)
		{
			foreach (var plist in new[] { Path.Combine(path, "Info.plist"), Path.Combine(path, "..", "Info.plist") })
			{
				if (!File.Exists(plist))
					continue;
				// A property list's dict holds each key followed by its value.
				var dict = XDocument.Load(plist).Root.Element("dict");
				XElement key = null;
				foreach (var element in dict.Elements())
				{
					if (element.Name == "key")
						key = element;
					else if (key != null)
						InfoDictionary[key.Value] = new NSString(element.Value);
				}
				break;
			}
		}

		public string BundleIdentifier => InfoDictionary["CFBundleIdentifier"]?.ToString();
	}
}
