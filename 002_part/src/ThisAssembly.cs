/// <summary>
/// Exposes build metadata for the assembly as compile-time constants: its name, title, root
/// namespace, configuration, version strings, source commit and release flags.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "8.2.1611.0";
    internal const string AssemblyInformationalVersion = "8.2.1611+fcfe89943e";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "fcfe89943e3d47c12fa620e0e9a1ab71b72d57cd";
    /// <summary>
    /// DateTime cannot be a C# const, so the commit date is a static readonly value built from a
    /// raw tick count marked as UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637677358960000000, System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Drawing";
}
