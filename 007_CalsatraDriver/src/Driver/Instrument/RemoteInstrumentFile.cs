/*
 * Fixed description of a file on the instrument, made of its name, size in bytes and creation
 * time, all set by the constructor.
 */
using System;

namespace Calsatra.Driver.Driver.Instrument
{
    public class RemoteInstrumentFile
    {
        public RemoteInstrumentFile(string filename, long size, DateTime created)
        {
            Filename = filename;
            Size = size;
            Created = created;
        }

        public string Filename { get; private set; }

        public long Size { get; private set; }

        public DateTime Created { get; private set; }
    }
}
