/*
 * Holds build metadata as compile-time constants. These cover the assembly identity, the file and
 * informational version strings, the source commit id with its UTC commit time, and the release
 * flags, so code can read them without reflection.
 */
using System;

static class ThisAssembly
{
	internal const String RootNamespace = "CefGlue.Mac";
	internal const String AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
	internal const String AssemblyFileVersion = "8.2.1687.0";
	internal const String AssemblyInformationalVersion = "8.2.1687+bf522f0e61";
	internal const String AssemblyName = "CefGlue.Mac";
	internal const String AssemblyTitle = "CefGlue.Mac";
	internal const String AssemblyVersion = "8.2.0.0";
	internal const String GitCommitId = "bf522f0e61a86993455574271b44b0012c9ac43c";
	internal static readonly DateTime GitCommitDate = new DateTime(637708524470000000, DateTimeKind.Utc);
	internal const Boolean IsPrerelease = false;
	internal const Boolean IsPublicRelease = true;
}
