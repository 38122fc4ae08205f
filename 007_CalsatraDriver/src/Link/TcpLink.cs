using Common.Logging;
using System;
using System.Net;
using System.Net.Sockets;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Establish direct connection between client and server
    /// </summary>
    public class TcpLink : Link
    {
        private static ILog log = LogManager.GetLogger(typeof(TcpLink));

        /// <summary>
        /// EndPoint of the link. 
        /// Use this to retrieve Connect parameter
        /// </summary>
        public IPEndPoint EndPoint { get; private set; }

        /// <summary>
        /// Construct a Tcp Link
        /// </summary>
        /// <param name="endPoint">EndPoint to connected to.</param>
        public TcpLink(IPEndPoint endPoint, SessionManagementType sessionManagement = SessionManagementType.NoNesting)
            : base(sessionManagement)
        {
            EndPoint = endPoint;
        }

        private readonly object accessLock = new object();

        /// <summary>
        /// TcpClient is created and connected on the first connect.
        /// </summary>
        /// <param name="sessionDisposalAction"></param>
        public override ILinkSession ConnectImpl(Action<ILinkSession> sessionDisposalAction)
        {
            // One TcpClient is shared by all sessions. It is created on the first connect and
            // reused until OnDisposeSessionImpl closes it.
            lock (accessLock)
            {
                if (Client == null)
                {
                    Client = new TcpClient();
                    try
                    {
                        Client.Connect(EndPoint);
                        stream = Client.GetStream();
                        log.DebugFormat("TcpClient.Connect()");
                    }
                    catch (Exception)
                    {
                        // Clearing both on failure lets the next connect retry with a new client
                        // instead of reusing a failed one.
                        Client = null;
                        stream = null;
                        throw;
                    }
                }
                // Each call returns a new session over the same stream.
                return new TcpLinkSession(stream, this, sessionDisposalAction);
            }
        }

        /// <summary>
        /// True when TCP is connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // Connected reflects the last socket operation, so a peer that vanished silently
                // can still read as connected.
                return Client != null && Client.Connected;
            }
        }

        private NetworkStream stream;

        /// <summary>
        /// TcpClient Object associated with the Link
        /// </summary>
        public TcpClient Client { get; private set; }

        /// <summary>
        /// Close TCP connection.
        /// </summary>
        public override void OnDisposeSessionImpl()
        {
            if (Client != null)
            {
                // The stream is closed before the client. Nulling Client makes the next connect
                // open a new connection.
                stream.Close();
                stream = null;

                Client.Close();
                Client = null;
                log.DebugFormat("TcpClient.Close()");
            }
        }

        public override void Dispose()
        {
            OnDisposeSessionImpl();
        }
    }
}
