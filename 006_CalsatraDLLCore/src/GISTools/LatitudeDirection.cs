/*
 * Implicit values: N is 0 and the default, and S is 1.
 */
namespace Calsatra.Core.GISTools
{
    public enum LatitudeDirection
    {
        N,
        S
    }
}
