using System;
using System.Reflection;

/// <summary>
/// Build metadata held as constants, which compilers copy into each place that reads them, so
/// changing a value needs callers rebuilt.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "8.2.1687.0";
    /// <summary>
    /// The part after the plus sign is the start of GitCommitId.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1687+bf522f0e61";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "bf522f0e61a86993455574271b44b0012c9ac43c";
    /// <summary>
    /// Static readonly rather than const because a DateTime cannot be a C# constant; the value is a
    /// UTC tick count.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(637708524470000000, DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Drawing";
}
