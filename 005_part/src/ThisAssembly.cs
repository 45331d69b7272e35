/// <summary>
/// Holds build metadata for the assembly as fixed values, all but one of them compile-time
/// constants, with no behavior of its own.
/// </summary>
static class ThisAssembly
{
  internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
  internal const string AssemblyFileVersion = "8.2.1659.0";
  internal const string AssemblyInformationalVersion = "8.2.1659+845a639cff";
  internal const string AssemblyName = "System.Drawing";
  internal const string AssemblyTitle = "System.Drawing";
  internal const string AssemblyVersion = "8.2.0.0";
  internal const string GitCommitId = "845a639cff313ab84effa354cd3ed0353262855d";
  /// <summary>
  /// This is static readonly rather than const because C# cannot declare a DateTime constant; the
  /// value is built from a tick count with UTC kind.
  /// </summary>
  internal static readonly System.DateTime GitCommitDate = new System.DateTime(637691862420000000, System.DateTimeKind.Utc);
  internal const bool IsPrerelease = false;
  internal const bool IsPublicRelease = true;
  internal const string RootNamespace = "System.Drawing";
}
