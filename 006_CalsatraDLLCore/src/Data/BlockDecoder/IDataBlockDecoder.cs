/*
 * CanDeserialize answers per DataBlockType. Deserialize returns a sequence, so one block can yield
 * zero or more BaseData items.
 */
using System.Collections.Generic;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.BlockDecoder
{
    public interface IDataBlockDecoder
    {
        bool CanDeserialize(DataBlockType type);
        IEnumerable<BaseData> Deserialize(DataBlock block);
    }
}
