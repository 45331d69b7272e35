/// <summary>
/// Exposes build metadata as compile-time constants: version strings, assembly name and title,
/// source commit identifier and time, release flags and root namespace.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = @"ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = @"8.2.1611.0";
    internal const string AssemblyInformationalVersion = @"8.2.1611+fcfe89943e";
    internal const string AssemblyName = @"System.Private.CoreLib";
    internal const string AssemblyTitle = @"System.Private.CoreLib";
    internal const string AssemblyVersion = @"8.2.0.0";
    internal const string GitCommitId = @"fcfe89943e3d47c12fa620e0e9a1ab71b72d57cd";
    /// <summary>
    /// Kept static readonly because C# allows no DateTime constant; the tick count is read as UTC.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637677358960000000, System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = @"System.Private.CoreLib";
}
