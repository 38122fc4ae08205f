using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.NetCDF.CF
{
    /// <summary>
    /// Walks a variable along dimension <c>dim</c>, from <c>origin</c> on, one block of <c>shape</c> at a time:
    /// a scalar T gives the one element of each block, an array T of one rank less gives the block without that dimension.
    /// The variable's length is looked up as the walk goes, so records appended meanwhile are seen.
    /// </summary>
    public class EnumerableVariable<T> : IEnumerable<T>
    {
        private const int RecordsPerRead = 512;

        private readonly Variable variable;
        private readonly int[] origin;
        private readonly int[] shape;
        private readonly int dim;

        public EnumerableVariable(Variable variable, int[] origin, int[] shape, int dim)
        {
            this.variable = variable;
            this.origin = origin;
            this.shape = shape;
            this.dim = dim;
        }

        public IEnumerator<T> GetEnumerator()
        {
            Type type = typeof(T);
            Type elementType = type.IsArray ? type.GetElementType() : type;
            int[] itemShape = !type.IsArray ? new int[0]
                : type.GetArrayRank() == shape.Length ? shape : shape.Where((n, i) => i != dim).ToArray();
            int itemSize = shape.Aggregate(1, (a, b) => a * b);
            int step = shape[dim];
            int position = origin[dim];

            while (true)
            {
                int length = variable.GetShape()[dim];
                if (position + step > length)
                    yield break;

                // Along the first dimension blocks lie one after another: read several at once.
                int records = dim == 0 ? Math.Min(RecordsPerRead, (length - position) / step) : 1;
                var start = (int[])origin.Clone();
                start[dim] = position;
                var count = (int[])shape.Clone();
                count[dim] = step * records;
                Array buffer = variable.Read(start, count, new[] { itemSize * records }, elementType);

                for (int r = 0; r < records; r++)
                {
                    if (!type.IsArray)
                    {
                        yield return (T)buffer.GetValue(r * itemSize);
                        continue;
                    }

                    var item = Array.CreateInstance(elementType, itemShape);
                    if (elementType.IsPrimitive)
                    {
                        int size = System.Runtime.InteropServices.Marshal.SizeOf(elementType);
                        Buffer.BlockCopy(buffer, r * itemSize * size, item, 0, itemSize * size);
                    }
                    else
                    {
                        var idx = new int[item.Rank];
                        for (int n = 0; n < itemSize; n++)
                        {
                            item.SetValue(buffer.GetValue(r * itemSize + n), idx);
                            for (int d = idx.Length - 1; d >= 0 && ++idx[d] == item.GetLength(d); d--)
                                idx[d] = 0;
                        }
                    }
                    yield return (T)(object)item;
                }
                position += step * records;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
