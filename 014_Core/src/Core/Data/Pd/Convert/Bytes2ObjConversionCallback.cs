/*
 * Delegate type that turns a byte array into an object, given a unit size.
 */
namespace Calsatra.Core.Data.Pd.Convert
{
	public delegate object Bytes2ObjConversionCallback(byte[] bytes, int unitSize);
}
