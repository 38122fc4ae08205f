/*
 * Opens the named file read-only, allowing others to read it too, and passes that stream to the
 * base class. Complete disposes the stream once the base completion has run.
 */
using System.IO;

namespace Calsatra.Core.Data.Block
{
    public class FileSourceBlockEnumerable : StreamSourceBlockEnumerable
    {
        public FileSourceBlockEnumerable(IBlockReader reader, string fileName, int blockSize = 5 * 1024) : base(reader, new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), blockSize)
        {
        }

        protected override void Complete()
        {
            base.Complete();
            stream?.Dispose();
        }
    }
}
