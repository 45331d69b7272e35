// Stand-in for MacApi.PrintCore, a binding of macOS PrintCore (macOS is a host these machines lack).
// A destination is kept; nothing is printed or written.
using AppKit;
using Foundation;

namespace MacApi.PrintCore
{
	public enum PMDestinationType { Printer = 1, File = 2 }

	public class PMPrintSettings
	{
		internal PMDestinationType Destination { get; set; }
	}

	public class PMPrintSession
	{
		public int SetDestination(PMPrintSettings settings, PMDestinationType destinationType, string format, NSUrl location)
		{
			settings.Destination = destinationType;
			return 0;
		}
	}

	public static class PrintInfoExtensions
	{
		public static PMPrintSession GetPrintSession(this NSPrintInfo printInfo) => new PMPrintSession();

		public static PMPrintSettings GetPrintSettings(this NSPrintInfo printInfo) => new PMPrintSettings();
	}
}
