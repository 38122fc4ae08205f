/// <summary>
/// Holds compile-time version strings and a public key token, with a build suffix in the next
/// class.
/// </summary>
internal static class _XceedVersionInfo
{
  public const string BaseVersion = "4.0";
  public const string Version = "4.0.0.0";
  public const string PublicKeyToken = "ba83ff368b7563c6";
}

internal static class _XceedVersionInfoCommon
{
  public const string Build = ".*";
}
