using Common.Logging;
using System;
using System.Net;
using System.Net.Sockets;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Link associatef with an accepted connection from a TcpListener
    /// </summary>
    public class TcpServerLink : Link
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TcpServerLink));
        private readonly object accessLock = new object();

        /// <summary>
        /// Create the link from an accepted client
        /// </summary>
        internal TcpServerLink(TcpClient client, SessionManagementType sessionManagement = SessionManagementType.NoNesting) :
            base(sessionManagement)
        {
            this.Client = client;
            // Captured now so Endpoint stays readable after the client is closed.
            this.Endpoint = client.Client.RemoteEndPoint;
            stream = client.GetStream();
        }

        /// <summary>
        /// Used when underlying library tells us we are not connected but we still have data to process
        /// </summary>
        /// <returns>true if connection is still alive</returns>
        public bool TryIsConnected()
        {
            log.DebugFormat("Checking if connection is still alive for : {0}", Endpoint);
            try
            {
                //Connected property would return always true event if connection is dropped but still some data available

                bool part1 = Client.Client.Poll(10, SelectMode.SelectRead);
                bool part2 = (Client.Client.Available == 0);
                // Poll with SelectRead is true when data is readable or the connection is closed.
                // With nothing available, it can only mean closed.
                if ((part1 && part2))
                {
                    //connection is closed
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                // Any exception, including one from a client already disposed, counts as
                // disconnected.
                return false;
            }
        }

        /// <summary>
        /// All sessions share the accepted stream. There is no reconnect, because the stream is
        /// never recreated.
        /// </summary>
        public override ILinkSession ConnectImpl(Action<ILinkSession> sessionDisposalAction)
        {
            lock (accessLock)
            {
                return new TcpServerLinkSession(stream, this, sessionDisposalAction);
            }
        }

        /// <summary>
        /// TcpClient Object associated with the Link
        /// </summary>
        public TcpClient Client { get; private set; }

        /// <summary>
        /// Remote endpoint of the accepted client
        /// </summary>
        public EndPoint Endpoint { get; private set; }

        /// <summary>
        /// True when TCP is connected.
        /// </summary>
        public override bool IsConnected { get { return Client != null && Client.Connected; } }

        /// <summary>
        /// Close TCP connection.
        /// </summary>
        public override void OnDisposeSessionImpl()
        {
            // Once closed, the link cannot be reopened; only a newly accepted client gives a new
            // link.
            if (Client != null)
            {
                stream.Close();
                stream = null;
                Client.Close();
                Client = null;
            }
        }

        public override void Dispose()
        {
            OnDisposeSessionImpl();
        }

        private NetworkStream stream;
    }
}
