using System;
using System.Net.Sockets;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// A stream that sends events containing the data handled, ie. read and written with in a TCP/IP socket
    /// </summary>
    public class NetworkEventedStream : EventedStream
    {
        readonly NetworkStream networkStream;
        public NetworkEventedStream(NetworkStream stream) : base(stream)
        {
            networkStream = stream;
        }

        /// <summary>
        /// Note that this will no longer block until the data is read but instead return the number
        /// of bytes available to be read
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // This returns 0 at once when nothing is buffered, so here 0 does not mean end of
                // stream and callers must poll. No event is published in that case.
                if(networkStream.DataAvailable)
                {
                    // Even with data available, this may return fewer bytes than count.
                    int returnVal = BaseStream.Read(buffer, offset, count);
                    InDataChannel.Publish(new RawDataEventArgs(buffer, offset, returnVal));
                    return returnVal;
                }
                return 0;
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }
    }
}
