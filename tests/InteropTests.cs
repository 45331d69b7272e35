/*
 * Checks the inter-process client: it finds a previous instance, returns an empty pipe name, and
 * connects through an AppleEventClient whose ping, process id, hash and activate calls give fixed
 * answers. A second test checks that MonitoringHandler stamps LastChange with the current time.
 */
using System;
using MailClient.Interop;
using Xunit;

namespace Tests
{
	public class InteropTests
	{
		[Fact]
		public void ConnectsToThePreviousInstanceAndPings()
		{
			Assert.True(InterProcessThemeClient.PreviousInstanceExists());
			Assert.Equal(string.Empty, InterProcessThemeClient.GetPipeName());
			var application = InterProcessThemeClient.ConnectToPreviousInstance();
			Assert.IsType<AppleEventClient>(application);
			Assert.Equal("pong", application.Ping());
			Assert.Equal(0, application.ProcessId());
			Assert.Equal(string.Empty, application.GetInstanceHash());
			application.Activate();
			Assert.Equal("com.example.mail.client", new BundleProbe().BundleIdentifier);
			Assert.Equal("Sample Mail", new BundleProbe().AppName);
		}

		/// <summary>
		/// A subclass reads the client's inherited bundle identifier and app name values.
		/// </summary>
		class BundleProbe : AppleEventClient
		{
			public string BundleIdentifier => RenrilioBundleIdentifier;
			public string AppName => RenrilioAppName;
		}

		[Fact]
		public void MonitoringHandlerMovesLastChangeOn()
		{
			var before = DateTime.Now;
			var handler = new MonitoringHandler();
			Assert.InRange(handler.LastChange, before, DateTime.Now);
			// Setting LastChange to MinValue makes the update visible: afterwards the value must
			// fall back inside the test's time window.
			handler.LastChange = DateTime.MinValue;
			handler.UpdateLastChange();
			Assert.InRange(handler.LastChange, before, DateTime.Now);
		}
	}
}
