using System;
using System.IO;
using System.Net.Sockets;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// LinkSession for a TCPLink,
    /// Only functional for TCPLink
    /// </summary>
    public class TcpServerLinkSession : LinkSession
    {
        /// <summary>
        /// Create the TCP session
        /// </summary>
        /// <param name="stream">Stream of the clients</param>
        /// <param name="parent">Parent of the link session</param>
        /// <param name="onDispose">call back to call after the session is disposed (use to send session disposed event)</param>
        internal TcpServerLinkSession(NetworkStream stream, TcpServerLink parent, Action<ILinkSession> onDispose)
            : base(parent, onDispose)
        {
            // The stream belongs to the client; this session only reads and writes it.
            this.stream = stream;
        }

        public override void FlushInbuffer()
        {
            stream.Flush();
            byte[] discard = new byte[1024];
            // Drains only what has already arrived, 1024 bytes per read; bytes arriving after
            // DataAvailable turns false remain.
            while (stream.DataAvailable)
                stream.Read(discard, 0, discard.Length);
        }

        protected override byte[] _ReadAvailable(TimeSpan timeout)
        {
            //if enough data is available right away, just return it
            if (stream.DataAvailable)
            {
                // Returns up to 1024 already-buffered bytes without waiting.
                byte[] tmpBuf;
                tmpBuf = new byte[1024];
                int i = _Read(tmpBuf, 0, tmpBuf.Length);
                byte[] buf = new byte[i];
                Array.Copy(tmpBuf, 0, buf, 0, i);
                return buf;
            }

            // The caller's timeout applies to this read only; the previous ReadTimeout is restored
            // in finally.
            int backupTimeout = stream.ReadTimeout;
            byte[] tmp = new byte[255];
            try
            {
                //set data as current timeout
                stream.ReadTimeout = (int)timeout.TotalMilliseconds;
                // At most 255 bytes here. A zero-length array means the peer closed the stream,
                // unlike null for a timeout.
                byte[] buf = new byte[stream.Read(tmp, 0, tmp.Length)];
                Array.Copy(tmp, 0, buf, 0, buf.Length);
                return buf;
            }
            catch (TimeoutException) //no data available , return null
            {
                // Timeouts return null whether they surface as TimeoutException or as an
                // IOException wrapping a TimedOut SocketException; other errors propagate after
                // the timeout is restored.
                return null;
            }
            catch (IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut) //no data available , return null
            {
                return null;
            }
            finally
            {
                stream.ReadTimeout = backupTimeout;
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

        public override void DisposeSession()
        {
            //do not dispose anything
            //we don't own the client
        }

        private NetworkStream stream;
    }
}
