/*
 * Provides a read-only lookup from byte keys to ChunkMeta entries, which derived classes fill
 * through the protected dictionary. Callers can test keys, count, index and enumerate the live
 * entries, or take a separate dictionary of ChunkMeta clones.
 */
using Calsatra.Core.Common.Chunk;
using System.Collections.Generic;
using System.Collections;

namespace Calsatra.Core.Data
{
    public abstract class MetaDataDefines : IEnumerable<KeyValuePair<byte, ChunkMeta>>
    {
        protected readonly Dictionary<byte, ChunkMeta> innerDictionary = new Dictionary<byte, ChunkMeta>();

        public bool Contains(byte key)
        {
            return innerDictionary.ContainsKey(key);
        }

        public int Count
        {
            get
            {
                return innerDictionary.Count;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an absent key; call Contains first when a key may be
        /// missing.
        /// </summary>
        public ChunkMeta this[byte key]
        {
            get
            {
                return innerDictionary[key];
            }
        }
        public IEnumerator<KeyValuePair<byte, ChunkMeta>> GetEnumerator()
        {
            return innerDictionary.GetEnumerator();
        }

        /// <summary>
        /// Returns a new dictionary, so adding or removing keys in it leaves this instance
        /// untouched. Each value is produced by ChunkMeta.Clone rather than shared.
        /// </summary>
        public Dictionary<byte, ChunkMeta> GetDictionary()
        {
            Dictionary<byte, ChunkMeta> result = new Dictionary<byte, ChunkMeta>();
            foreach (var chunk in this.innerDictionary)
            {
                result.Add(chunk.Key, chunk.Value.Clone());
            }
            return result;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return innerDictionary.GetEnumerator();
        }
    }
}
