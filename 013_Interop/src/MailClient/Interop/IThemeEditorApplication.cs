namespace MailClient.Interop
{
    /// <summary>
    /// Handle to an already running instance, as returned by
    /// InterProcessThemeClient.ConnectToPreviousInstance; Ping lets a caller check the link before
    /// other calls.
    /// </summary>
    public interface IThemeEditorApplication
    {
		/// <summary>
		/// Return the process id of the process
		/// </summary>
		/// <returns>Process id that can be used to fetch the Process object (see System.Diagnostics.Process.GetProcessById)</returns>
		int ProcessId();

		/// <summary>
		/// Gets the instance hash. In our case, it's an arbitrary string containing the binary path of the executable.
		/// If the paths are the same on multiple application instances, it's the same application.
		/// </summary>
		/// <returns>The instance hash.</returns>
		string GetInstanceHash();

		/// <summary>
		/// Calls Window.Activate on the main window
		/// </summary>
		void Activate();

		/// <summary>
		/// Returns 'pong' if connected to the remote object
		/// </summary>
		/// <returns>'pong'</returns>
		string Ping();
	}
}
