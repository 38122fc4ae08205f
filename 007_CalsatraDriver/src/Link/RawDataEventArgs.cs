/*
 * Event payload holding its own copy of the bytes, so later reuse of the source buffer cannot
 * change what subscribers see.
 */
using System;

namespace Calsatra.Driver.Link
{
    public class RawDataEventArgs : EventArgs
    {
        public RawDataEventArgs(byte[] data, int offset, int count)
        {
            Data = new byte[count];
            Array.Copy(data, offset, Data, 0, count);
        }

        public RawDataEventArgs(byte[] data)
        {
            Data = (byte[])data.Clone();
        }

        public byte[] Data { get; private set; }
    }
}
