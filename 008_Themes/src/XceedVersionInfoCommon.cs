/// <summary>
/// Supplies one internal compile-time string constant, ".*", inlined wherever referenced.
/// </summary>
internal static class _XceedVersionInfoCommon
{
  public const string Build = ".*";
}
