/// <summary>
/// Holds the assembly's build identity as internal constants: configuration, version strings, name,
/// source commit and release flags.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "8.2.1687.0";
    /// <summary>
    /// The part after the plus sign is the first ten characters of GitCommitId.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1687+bf522f0e61";
    internal const string AssemblyName = "MacBridge";
    internal const string AssemblyTitle = "MacBridge";
    internal const string AssemblyVersion = "8.2.0.0";
    internal const string GitCommitId = "bf522f0e61a86993455574271b44b0012c9ac43c";
    /// <summary>
    /// This is static readonly rather than const because C# cannot declare a DateTime constant.
    /// </summary>
    internal readonly static System.DateTime GitCommitDate = new System.DateTime(637708524470000000L, System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "MacBridge";
}
