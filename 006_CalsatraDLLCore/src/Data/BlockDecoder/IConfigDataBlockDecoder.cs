/*
 * Extends the decoder contract with a settable Config of type T.
 */
namespace Calsatra.Core.Data.BlockDecoder
{
    public interface IConfigDataBlockDecoder<T> : IDataBlockDecoder
    {
        T Config { get; set; }
    }
}
