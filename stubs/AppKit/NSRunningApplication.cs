// Stand-in for macOS AppKit's NSRunningApplication (macOS is a host these machines lack).
// The running applications are this machine's processes; a process's bundle is the folder of its executable.
using System.Diagnostics;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
	public class NSRunningApplication
	{
		readonly NSBundle bundle;
		readonly Process process;

		NSRunningApplication(Process process, NSBundle bundle)
		{
			this.process = process;
			this.bundle = bundle;
		}

		public string LocalizedName => bundle.InfoDictionary["CFBundleName"]?.ToString() ?? process.ProcessName;

		public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
		{
			return Process.GetProcesses()
				.Select(process => new NSRunningApplication(process, BundleOf(process)))
				.Where(application => application.bundle != null && application.bundle.BundleIdentifier == bundleIdentifier)
				.ToArray();
		}

		static NSBundle BundleOf(Process process)
		{
			try
			{
				return new NSBundle(Path.GetDirectoryName(process.MainModule.FileName));
			}
			catch
			{
				// A process that has ended or is not ours to read has no bundle to show.
				return null;
			}
		}
	}
}
