/*
 * Wraps a DataBlock as RawData in cloneable data items. The protected block constructor calls
 * Detach on the block. RawBlockData stores the block directly, without Detach, and clones by
 * wrapping the same block instance.
 */
using Calsatra.Core.Data.Tools;
using System;

namespace Calsatra.Core.Data.Models
{
    public abstract class BaseData : ICloneable
    {
        public abstract object Clone();

        protected BaseData()
        {
        }

        protected BaseData(DataBlock rawData)
        {
            RawData = rawData;

            RawData.Detach();
        }

        public DataBlock RawData { get; set; }
    }

    public class RawBlockData : BaseData
    {        
        public RawBlockData(DataBlock block)
        {
            RawData = block;
        }

        public override object Clone()
        {
            return new RawBlockData(RawData);
        }
    }
}
