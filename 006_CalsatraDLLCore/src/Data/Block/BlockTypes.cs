/*
 * Values 1 and 2 only, so default(BlockTypes) is 0, which names no member.
 */
namespace Calsatra.Core.Data.Block
{
    internal enum BlockTypes
    {
        Valid = 1,
        Invalid = 2
    }
}
