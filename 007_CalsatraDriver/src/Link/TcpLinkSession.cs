using Common.Logging;
using System;
using System.Net.Sockets;
using System.Threading;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// LinkSession for a TCPLink,
    /// Only functional for TCPLink
    /// </summary>
    public class TcpLinkSession : LinkSession
    {
        private static ILog log = LogManager.GetLogger(typeof(TcpLinkSession));

        /// <summary>
        /// Create the TCP session
        /// </summary>
        /// <param name="stream">Stream of the clients</param>
        /// <param name="parent">Parent of the link session</param>
        /// <param name="onDispose">call back to call after the session is disposed (use to send session disposed event)</param>
        public TcpLinkSession(NetworkStream stream, TcpLink parent, Action<ILinkSession> onDispose)
            : base(parent, onDispose)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Returns pending bytes at once, or otherwise waits up to timeout for one read. Gives null
        /// on timeout or I/O failure, and an empty array when the peer has closed.
        /// </summary>
        protected override byte[] _ReadAvailable(TimeSpan timeout)
        {
            //if enough data is available right away, just return it
            if (stream.DataAvailable)
            {
                byte[] tmpBuf;
                tmpBuf = new byte[1024];
                // A single read of at most 1024 bytes; any remainder stays for the next call.
                int i = _Read(tmpBuf, 0, tmpBuf.Length);
                byte[] buf = new byte[i];
                Array.Copy(tmpBuf, 0, buf, 0, i);
                return buf;
            }

            // The stream's own timeout is restored in finally, so other reads on this shared
            // stream keep theirs.
            int backupTimeout = stream.ReadTimeout;
            byte[] tmp = new byte[255];
            // The timeout must come to at least 1 ms or be Timeout.Infinite; NetworkStream rejects
            // other values such as zero.
            try
            {
                //set data as current timeout
                stream.ReadTimeout = (int)timeout.TotalMilliseconds;
                byte[] buf = new byte[stream.Read(tmp, 0, tmp.Length)];
                Array.Copy(tmp, 0, buf, 0, buf.Length);
                return buf;
            }
            catch (System.IO.IOException) //someting else went wrong return null
            {
                return null;
            }
            catch (TimeoutException) //no data available , return null
            {
                return null;
            }
            finally
            {
                stream.ReadTimeout = backupTimeout;
            }
        }

        public override void FlushInbuffer()
        {
            // Drains until 1 s passes with no data or 5 s pass in total, e.g. a steady stream
            // stops being drained after 5 s.
            DateTime start = DateTime.Now;
            DateTime lastDataAvailable = DateTime.Now;
            do
            {
                if (IsDataAvailable())
                {
                    //Flush Read buffer
                    byte[] tmp = new byte[1024];
                    _Read(tmp, 0, tmp.Length);
                    lastDataAvailable = DateTime.Now;
                }
                else
                {

                    Thread.Sleep(50);
                }
            } while (DateTime.Now - lastDataAvailable < TimeSpan.FromMilliseconds(1000) && DateTime.Now - start < TimeSpan.FromMilliseconds(5000));
            {
                if (IsDataAvailable())
                {
                    log.DebugFormat("FlushInBuffer failed (more data available) {0} - {1} ", DateTime.Now - lastDataAvailable, DateTime.Now - start);
                }
            }
        }

        /// <summary>
        /// Check if data is available in the buffer
        /// </summary>
        /// <returns></returns>
        public override bool IsDataAvailable()
        {
            return stream.DataAvailable;
        }

        protected override int _Read(byte[] data, int offset, int count)
        {
            return stream.Read(data, offset, count);
        }

        protected override void _Write(byte[] data, int offset, int count)
        {
            stream.Write(data, offset, count);
        }

        /// <summary>
        /// The stream belongs to the parent TcpLink, which closes it.
        /// </summary>
        public override void DisposeSession()
        {
            //do not dispose anything
            //we don't own the client
        }

        private NetworkStream stream;
    }
}
