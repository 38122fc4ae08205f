/*
 * Takes its input from a delegate. Each ReadData call invokes the delegate once and returns its
 * array unchanged.
 */
using System;

namespace Calsatra.Core.Data.Block
{
    public class FuncSourceBlockEnumerable : BlockEnumerable
    {
        private readonly Func<byte[]> source;

        public FuncSourceBlockEnumerable(IBlockReader reader, Func<byte[]> source) : base(reader)
        {
            this.source = source;
        }

        protected override byte[] ReadData()
        {
            return source();
        }
    }
}
