using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// One thread runs the Windows Forms message loop for all tests: it is the main thread of the
	/// macOS stand-in, where the browser's events arrive.
	/// </summary>
	static class Ui
	{
		static Control control;

		static Ui()
		{
			var ready = new ManualResetEvent(false);
			Control created = null;
			var thread = new Thread(() =>
			{
				var application = AppKit.NSApplication.SharedApplication;
				created = new Control();
				created.CreateControl();
				ready.Set();
				Application.Run();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
			control = created;
		}

		public static T Run<T>(Func<T> func) => (T)control.Invoke(func);

		public static void Run(Action action) => control.Invoke(action);

		/// <summary>
		/// Waits, with the message loop running, until the condition (read on the main thread) holds.
		/// </summary>
		public static void WaitFor(Func<bool> condition, string what = "condition")
		{
			var watch = Stopwatch.StartNew();
			while (!Run(condition))
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for " + what);
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Lets the main thread run what is queued on it so far.
		/// </summary>
		public static void Settle() => Run(() => { });
	}
}
