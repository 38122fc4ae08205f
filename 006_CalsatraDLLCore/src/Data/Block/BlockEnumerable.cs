/*
 * Turns byte chunks from the subclass's ReadData into DataBlock values by appending each chunk to
 * an IBlockReader and draining it until it returns the unknown-type sentinel; a null chunk marks
 * end of input and triggers one last drain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Block
{
    public abstract class BlockEnumerable : IEnumerable<DataBlock>
    {
        /// <summary>
        /// Equality with this sentinel ends the current drain loop, meaning the reader has no more
        /// blocks to give for now.
        /// </summary>
        private static readonly DataBlockType Unknown = new DataBlockType(MainType.Unknown, 0, 0);
        private readonly IBlockReader reader;

        protected BlockEnumerable(IBlockReader reader)
        {
            this.reader = reader;
        }

        protected abstract byte[] ReadData();

        public IEnumerator<DataBlock> GetEnumerator()
        {
            // Every enumeration restarts both this source and the reader.
            this.Reset();
            this.reader.Reset();

            while (true)
            {
                var bytes = this.ReadData();
                var atEndOfFile = bytes == null;
                if (!atEndOfFile)
                {
                    this.reader.Append(bytes);
                }

                while (true)
                {
                    // at the end of file the reader looks past a corrupt block for the blocks after it
                    var block = this.reader.Next(atEndOfFile);
                    if (block.Type.Equals(BlockEnumerable.Unknown))
                    {
                        break;
                    }

                    yield return block;
                }

                // Only the drain after the null chunk ends reading; otherwise another chunk is
                // read.
                if (atEndOfFile)
                {
                    break;
                }
            }

            // Skipped when a caller stops enumerating early.
            this.Complete();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        protected virtual void Reset()
        {
        }

        protected virtual void Complete()
        {
        }
    }
}
