/*
 * Head orientation stored as one byte: 0 for up, 1 for down.
 */
namespace Calsatra.Core.Data.Pd.Models
{
    public enum PdOrientation : byte
    {
        UP = 0,
        DOWN = 1
    }
}
