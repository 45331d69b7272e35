/// <summary>
/// Build metadata held as constants. Const values are copied into each place that reads them at
/// compile time, and internal keeps them within this assembly, so rebuilding it picks up any
/// change. GitCommitDate is static readonly instead because a DateTime cannot be a C# constant.
/// </summary>
internal static class ThisAssembly
{
    /// <summary>The git repository commit ID for the package.</summary>
    internal const string GitCommitId = "aabf8445e94aa4a5422a22784bcee5202249319a";

    /// <summary>The UTC date and time when the git commit was made.</summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(2021, 9, 24, 20, 6, 12, 0, System.DateTimeKind.Utc);

    /// <summary>Version information for the file that contains this class, in the format major.minor.build.patch.</summary>
    internal const string AssemblyFileVersion = "8.2.1650.0";

    /// <summary>The name (without path and extension) of the current project.</summary>
    internal const string AssemblyName = "System.Drawing";

    /// <summary>The PublicRelease configuration value.</summary>
    internal const bool IsPublicRelease = true;

    /// <summary>The Prerelease configuration value.</summary>
    internal const bool IsPrerelease = false;

    /// <summary>Informational version information for the package.</summary>
    internal const string AssemblyInformationalVersion = "8.2.1650+aabf8445e9";

    /// <summary>The name, including namespace, of the current project.</summary>
    internal const string RootNamespace = "System.Drawing";

    /// <summary>Version information for the package, in the format major.minor.build.patch.</summary>
    internal const string AssemblyVersion = "8.2.0.0";

    /// <summary>The build configuration, which helps distinguish this build from others.</summary>
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";

    /// <summary>The title of the file that contains this class.</summary>
    internal const string AssemblyTitle = "System.Drawing";
}
