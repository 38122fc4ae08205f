/*
 * Presents a sequence of blocks as one flat sequence of decoded records. Nothing is decoded until
 * enumeration starts, and blocks are decoded one by one as they are reached.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.BlockDecoder
{
    public class DataEnumerable : IEnumerable<BaseData>
    {
        private readonly IEnumerable<DataBlock> blockEnumerable;
        private IDataBlockDecoder decoder;

        public DataEnumerable(IEnumerable<DataBlock> blockEnumerable, IDataBlockDecoder decoder)
        {
            this.blockEnumerable = blockEnumerable;
            this.decoder = decoder;
        }

        public IEnumerator<BaseData> GetEnumerator()
        {
            // Each call enumerates blockEnumerable again from the start, and each block can yield
            // any number of records, including none.
            return blockEnumerable.SelectMany(db => decoder.Deserialize(db)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
