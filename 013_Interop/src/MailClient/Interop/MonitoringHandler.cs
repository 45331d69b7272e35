using System;

namespace MailClient.Interop
{
	/// <summary>
	/// Serves as a handler that can be used to send some events between an application and the remote connection
	/// </summary>
	public class MonitoringHandler : MarshalByRefObject
	{
		/// <summary>
		/// The last time the ThemeEditor decided that the theme should be re-rendered
		/// </summary>
		public DateTime LastChange { get; set; }

		/// <summary>
		/// Stamping here means LastChange starts at creation time rather than DateTime.MinValue.
		/// </summary>
		public MonitoringHandler()
		{
			UpdateLastChange();
		}

		/// <summary>
		/// Updates the <see cref="LastChange"/> property to the current <see cref="DateTime.Now"/>
		/// </summary>
		public void UpdateLastChange()
		{
			// Local time, not UTC; compare only with other DateTime.Now values.
			LastChange = DateTime.Now;
		}
	}
}
