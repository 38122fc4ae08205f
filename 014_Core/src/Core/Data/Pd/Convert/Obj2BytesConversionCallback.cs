/*
 * Delegate type that turns an object into a byte array, given a unit size.
 */
namespace Calsatra.Core.Data.Pd.Convert
{
	public delegate byte[] Obj2BytesConversionCallback(object o, int unitSize);
}
