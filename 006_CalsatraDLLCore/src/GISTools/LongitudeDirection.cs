namespace Calsatra.Core.GISTools
{
    /// <summary>
    /// Implicit values: E is 0 and the default, and W is 1.
    /// </summary>
    public enum LongitudeDirection
    {
        E,
        W
    }
}
