using Common.Logging;
using Calsatra.Core.Common;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// LinkSession for a UdpLink,
    /// Only functional for UdpLink
    /// </summary>
    public class UdpLinkSession : LinkSession
    {
        /// <summary>
        /// Create the Udp session
        /// </summary>
        /// <param name="client">Client used to send data</param>
        /// <param name="server">Client used to receive data</param>
        /// <param name="parent">Parent of the link session</param>
        /// <param name="onDispose">call back to call after the session is disposed (use to send session disposed event)</param>
        public UdpLinkSession(UdpClient client, UdpClient server, UdpLink parent, Action<ILinkSession> onDispose)
            : base(parent, onDispose)
        {
            this.client = client;
            this.server = server;
        }

        public override void FlushInbuffer()
        {
        }

        public override bool IsDataAvailable()
        {
            // Counts bytes still queued on the socket plus bytes left in the buffer from earlier
            // datagrams.
            return server.Available != 0 || buffer.Size != 0;
        }

        protected override byte[] _ReadAvailable(TimeSpan timeout)
        {
            var start = DateTime.Now;
            do
            {
                // Polls every 50 ms until data appears; null once the timeout passes.
                if (server.Available > 0 || buffer.Size > 0)
                {
                    // Sized for everything pending, so queue and leftovers come back in one array.
                    byte[] buf = new byte[server.Available + buffer.Size];
                    _Read(buf, 0, buf.Length);
                    return buf;
                }
                Thread.Sleep(50);
            } while (DateTime.Now - start < timeout);
            return null;
        }

        protected override int _Read(byte[] data, int offset, int count)
        {
            // Whole datagrams are received until count bytes are buffered or the socket is empty;
            // bytes past count stay for the next read.
            while (server.Available != 0 && buffer.Size < count)
            {
                var endpoint = new IPEndPoint(IPAddress.Any, 0);
                // Any sender is accepted; its address is discarded.
                var bytes = server.Receive(ref endpoint);
                buffer.Put(bytes);
            }

            return buffer.Get(data, offset, count);
        }

        protected override void _Write(byte[] data, int offset, int count)
        {
            // UdpClient.Send has no offset argument, so a slice not starting at 0 is copied first.
            // Each call sends one datagram.
            if (offset != 0)
            {
                byte[] smallerData = new byte[count];
                Array.Copy(data, offset, smallerData, 0, count);
                data = smallerData;
            }
            client.Send(data, count);
        }

        public override void DisposeSession()
        {
            //do not dispose anything
            //we don't own the client
        }

        private readonly UdpClient client;
        private readonly UdpClient server;
        private readonly CircularBuffer<byte> buffer = new CircularBuffer<byte>(4096, false);
    }
}
