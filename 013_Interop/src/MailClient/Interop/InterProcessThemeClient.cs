/*
 * Always reports that a previous instance exists and returns a new AppleEventClient for it; no
 * pipe is used, so the pipe name is empty.
 */
namespace MailClient.Interop
{
	/// <summary>
	/// MonoMac does not support Named pipes
	/// </summary>
	public class InterProcessThemeClient
	{
        public static IThemeEditorApplication ConnectToPreviousInstance()
        {
            return new AppleEventClient();
        }

        public static bool PreviousInstanceExists()
        {
            return true;
        }

        public static string GetPipeName()
        {
            return string.Empty;
        }
    }
}
