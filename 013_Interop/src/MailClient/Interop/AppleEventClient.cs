/*
 * Gives macOS an IThemeEditorApplication whose calls never reach another process: ProcessId
 * returns 0, Ping returns "pong" unconditionally, and Activate and GetInstanceHash only pass their
 * method name to an empty helper. The app name property looks up running applications by bundle
 * identifier and keeps the result in renrilioAppName for later reads.
 */
using AppKit;
using Microsoft.Win32;
using System.Reflection;

namespace MailClient.Interop
{
	/// <summary>
	/// Killing the pipe does not have effect on macOS, because there is no communication through the pipe.
	/// We need a special inter-process communication tool for macOS
	/// </summary>
	public class AppleEventClient : IThemeEditorApplication
    {
        private const string defaultBundleId = "com.example.mail.client";
        private const string defaultRenrilioBundleName = "Sample Mail";
        private string renrilioAppName = null;

        public int ProcessId()
        {
            return 0;
        }

        protected string RenrilioBundleIdentifier
        {
            get
            {
                // Falls back to the constant identifier when there is no main bundle or it has no
                // identifier.
                var bundleId = Foundation.NSBundle.MainBundle?.BundleIdentifier ?? defaultBundleId;
                return bundleId;
            }
        }

        protected string RenrilioAppName
        {
            get
            {
                if (renrilioAppName == null)
                {
                    var applications = NSRunningApplication.GetRunningApplications(RenrilioBundleIdentifier);
                    // With several matches the first entry's name wins; with none running, the
                    // default name is stored instead.
                    renrilioAppName = applications.Length > 0 ? applications[0].LocalizedName : defaultRenrilioBundleName;
                }
                return renrilioAppName;
            }
        }

        public void Activate()
        {
            NotImplemented(MethodBase.GetCurrentMethod().Name);
        }

        public string GetInstanceHash()
        {
            NotImplemented(MethodBase.GetCurrentMethod().Name);
            return string.Empty;
        }

        public string Ping()
        {
            return "pong";
        }

        private static void NotImplemented(string name)
        {
        }
    }
}
