/// <summary>
/// Holds build metadata for the assembly as internal constants: its name, version strings, build
/// configuration, source commit and release flags.
/// </summary>
static class ThisAssembly
{
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "8.2.1657.0";
    internal const string AssemblyInformationalVersion = "8.2.1657+c1873bcbe8";
    internal const string AssemblyName = "System.Drawing";
    internal const string AssemblyTitle = "System.Drawing";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "c1873bcbe88ad7bbee18d549d5fed5c08a841bb3";
    /// <summary>
    /// Unlike its neighbours this is static readonly, because C# cannot declare a DateTime as
    /// const; it is built from a raw tick count marked as UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637690265700000000L, System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "System.Drawing";
}
