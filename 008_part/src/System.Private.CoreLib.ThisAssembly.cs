/// <summary>
/// Holds build metadata as compile-time constants, so code can read version strings, source
/// revision and release flags without reflecting over assembly attributes.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "8.2.1655.0";
    internal const string AssemblyInformationalVersion = "8.2.1655+ca06c978db";
    internal const string AssemblyName = "System.Private.CoreLib";
    internal const string AssemblyTitle = "System.Private.CoreLib";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "ca06c978db1377d9771ac765cea2ef955e333a80";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Private.CoreLib";
    /// <summary>
    /// DateTime cannot be a C# constant, so this value is a static readonly field built from a raw
    /// tick count and marked as UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637686106440000000L, System.DateTimeKind.Utc);
}
