/*
 * Delegate signature for computing a 16-bit checksum over a byte range.
 */
namespace Calsatra.Core.Data.Pd.Block
{
    public delegate ushort ChecksumCalculator(byte[] data, int offset, int nBytes);
}
