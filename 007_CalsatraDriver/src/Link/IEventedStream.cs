using Retlang.Channels;
using System;

namespace Calsatra.Driver.Link
{
#if false // stale copy, not compiled; the kept copy is Calsatra.Driver/Link/RawDataEventArgs.cs
    public class RawDataEventArgs : EventArgs
    {
        public RawDataEventArgs(Byte[] data)
        {
            this.Data = data;
        }
        public RawDataEventArgs(Byte data)
        {
            this.Data = new Byte[] { data };
        }
        public RawDataEventArgs(bool output, Byte data)
        {
            this.Data = new Byte[] { data };
            Direction = (output) ? 2 : 1;
        }
        public RawDataEventArgs(bool output, Byte[] data)
        {
            this.Data = data;
            Direction = (output) ? 2 : 1;
        }
        public RawDataEventArgs(Byte[] data, int nbOfBytes)
        {
            Byte[] val = new Byte[nbOfBytes];
            if (nbOfBytes > data.Length)
                nbOfBytes = data.Length;
            Array.Copy(data, val, nbOfBytes);
            Data = val;
        }
        public Byte[] Data
        {
            get;
            set;
        }
        public int Direction
        {
            get;
            private set;
        }
        public int Length { get { return Data.Length; } }
    }
#endif


    /// <summary>
    /// Interface IEventedStream
    /// </summary>
    public interface IEventedStream
    {
        /// <summary>
        /// Gets the in data channel.
        /// </summary>
        /// <value>The in data channel.</value>
        IChannel<RawDataEventArgs> InDataChannel { get; }
        /// <summary>
        /// Gets the out data channel.
        /// </summary>
        /// <value>The out data channel.</value>
        IChannel<RawDataEventArgs> OutDataChannel { get; }
        /// <summary>
        /// Gets the exception channel.
        /// </summary>
        /// <value>The exception channel.</value>
        IChannel<Exception> ExceptionChannel { get; }
    }
}
