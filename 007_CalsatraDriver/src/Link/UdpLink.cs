/*
 * Link over UDP built from two sockets: a receiving UdpClient bound to a local port and a sending
 * UdpClient connected to the remote endpoint. ConnectImpl creates each socket on demand under a
 * lock and hands both to every new UdpLinkSession, so sessions share sockets that the link owns.
 * Disposing the link, or its session-disposal hook, closes both sockets and clears them, so the
 * next connect creates fresh ones.
 */
using Common.Logging;
using System;
using System.Net;
using System.Net.Sockets;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Establish direct connection between client and server
    /// </summary>
    public class UdpLink : Link
    {
        private static ILog log = LogManager.GetLogger(typeof(TcpLink));

        /// <summary>
        /// EndPoint of the link. 
        /// Use this to retrieve Connect parameter
        /// </summary>
        public IPEndPoint Endpoint
        {
            get;
            private set;
        }


        /// <summary>
        /// Local port that the receiving socket binds to; sessions read incoming datagrams from it.
        /// </summary>
        public int LocalPort
        {
            get;
            private set;
        }

        /// <summary>
        /// Sending socket, connected to Endpoint so that sends need no address.
        /// </summary>
        public UdpClient Client
        {
            get;
            private set;
        }

        /// <summary>
        /// Receiving socket bound to LocalPort.
        /// </summary>
        public UdpClient Server
        {
            get;
            private set;
        }

        /// <summary>
        /// Construct a Udp Link
        /// </summary>
        /// <param name="endpoint">EndPoint to connected to.</param>
        public UdpLink(IPEndPoint endpoint, int localport, SessionManagementType sessionManagement = SessionManagementType.NoNesting)
            : base(sessionManagement)
        {
            Endpoint = endpoint;
            LocalPort = localport;
        }

        /// <summary>
        /// Close UDP clients.
        /// </summary>
        public override void OnDisposeSessionImpl()
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
            if (Server != null)
            {
                Server.Close();
                Server = null;
            }
            log.DebugFormat("TcpClient.Close()");
        }

        private readonly object accessLock = new object();

        /// <summary>
        /// UdpClients are created on the first connect.
        /// </summary>
        /// <param name="sessionDisposalAction"></param>
        public override ILinkSession ConnectImpl(Action<ILinkSession> sessionDisposalAction)
        {
            lock (accessLock)
            {
                if (Server == null)
                {
                    try
                    {
                        // If binding throws, the field stays null and the exception reaches the
                        // caller.
                        Server = new UdpClient(LocalPort);
                    }
                    catch (Exception)
                    {
                        Server = null;
                        throw;
                    }
                }
                // If the sending socket fails after the receiver was created, the receiver is kept
                // and reused on the next attempt.
                if (Client == null)
                {
                    try
                    {
                        Client = new UdpClient();
                        // Connect on a UDP socket only fixes the default destination and sends
                        // nothing, so no reachability check happens here.
                        Client.Connect(Endpoint);
                    }
                    catch (Exception)
                    {
                        Client = null;
                        throw;
                    }
                }
                return new UdpLinkSession(Client, Server, this, sessionDisposalAction);
            }
        }

        /// <summary>
        /// True when the UDP client exists.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // UDP has no handshake, so connected only means the sending socket exists.
                return Client != null;
            }
        }

        public override void Dispose()
        {
            OnDisposeSessionImpl();
        }
    }
}
