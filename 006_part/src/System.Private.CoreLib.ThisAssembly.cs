/// <summary>
/// The string and bool members are const, so the compiler copies their values into any assembly
/// that reads them, and callers keep the old values until they are rebuilt. GitCommitDate is static
/// readonly instead, because a DateTime cannot be const. The informational version joins the build
/// number to the first ten characters of GitCommitId. AssemblyVersion keeps only "8.2", which
/// AssemblyFileVersion also starts with.
/// </summary>
internal static class ThisAssembly
{
    /// <summary>
    /// Gets the configuration used to build this binary. (e.g. "Debug", "Release")
    /// </summary>
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    /// <summary>
    /// Gets the file version of the assembly.
    /// </summary>
    internal const string AssemblyFileVersion = "8.2.1659.0";
    /// <summary>
    /// Gets the informational version of the assembly.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.2.1659+845a639cff";
    /// <summary>
    /// Gets the name of the assembly.
    /// </summary>
    internal const string AssemblyName = "System.Private.CoreLib";
    /// <summary>
    /// Gets the title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "System.Private.CoreLib";
    /// <summary>
    /// Gets the version of the assembly.
    /// </summary>
    internal const string AssemblyVersion = "8.2.0.0";
    /// <summary>
    /// Gets the Git commit id this assembly was built from.
    /// </summary>
    internal const string GitCommitId = "845a639cff313ab84effa354cd3ed0353262855d";
    /// <summary>
    /// Gets the date of the commit this assembly was built from.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637691862420000000L, global::System.DateTimeKind.Utc);
    /// <summary>
    /// Gets a value indicating whether the assembly was built from a prerelease or not.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Gets a value indicating whether the assembly was built in a public release or not.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// Gets the root namespace of this assembly.
    /// </summary>
    internal const string RootNamespace = "System.Private.CoreLib";
}
