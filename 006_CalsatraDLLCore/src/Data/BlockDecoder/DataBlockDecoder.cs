/*
 * Sends each data block to the first registered decoder that accepts the block's type, checking
 * decoders in the order they were added. A block that no decoder accepts comes back as a single
 * RawBlockData wrapping it.
 */
using System.Collections.Generic;
using System.Linq;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.BlockDecoder
{
    public class DataBlockDecoder : IDataBlockDecoder
    {
        private readonly IList<IDataBlockDecoder> deserializers;

        public DataBlockDecoder()
        {
            deserializers = new List<IDataBlockDecoder>();
        }
        /// <summary>
        /// Copies the decoders into a private list, so later changes to the sequence passed in have
        /// no effect here.
        /// </summary>
        public DataBlockDecoder(IEnumerable<IDataBlockDecoder> serializers)
        {
            deserializers = new List<IDataBlockDecoder>();
            foreach (var deserializer in serializers)
            {
                deserializers.Add(deserializer);
            }
        }

        public void RegisterDeserializer(IDataBlockDecoder serializer)
        {
            deserializers.Add(serializer);
        }

        public bool CanDeserialize(DataBlockType type)
        {
            // The result is true if any one registered decoder accepts the type. With no decoders
            // registered it is false.
            return deserializers.Any(x => x.CanDeserialize(type));
        }

        public IEnumerable<BaseData> Deserialize(DataBlock block)
        {
            // When several decoders claim the same type, the one registered earliest wins.
            var deserializer = deserializers.FirstOrDefault(x => x.CanDeserialize(block.Type));

            if (deserializer != null)
            {
                return deserializer.Deserialize(block);
            }

            return new[] { new RawBlockData(block) };
        }

        protected virtual void OnDeserialized(object o)
        {
        }
    }
}
