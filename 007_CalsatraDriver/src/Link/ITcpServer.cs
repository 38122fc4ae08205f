/*
 * Accepts TCP clients on a port, wraps each in a TcpServerLink, announces it through the
 * NewConnection event and hands it to a lifetime manager that drops idle or dead links. Start runs
 * the accept loop on a task, and Stop cancels it and stops the listener. Each accepted connection
 * gets its own copy of the default lifetime behaviour, so handlers can change one link's timeouts
 * without touching the defaults. A counter, raised on accept and lowered by each link's disconnect
 * event, caps concurrent clients at MaxConnections.
 */
using Common.Logging;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.Driver.Link
{
    public class TcpLifetimeBehaviour
    {
        /// <summary>
        /// Copy constructor, used so each accepted link gets timeout values independent of the
        /// server defaults.
        /// </summary>
        public TcpLifetimeBehaviour(TcpLifetimeBehaviour ltb)
        {
            DisconnectionTimeoutAfterNoData = ltb.DisconnectionTimeoutAfterNoData;
            IsDisconnectedCheckInterval = ltb.IsDisconnectedCheckInterval;
        }

        public TcpLifetimeBehaviour(TimeSpan disconnectionTimeoutAfterNoData, TimeSpan isDisconnectedCheckInterval)
        {
            DisconnectionTimeoutAfterNoData = disconnectionTimeoutAfterNoData;
            IsDisconnectedCheckInterval = isDisconnectedCheckInterval;
        }

        /// <summary>
        /// How long a link may go without incoming data before the lifetime manager disposes it.
        /// </summary>
        public TimeSpan DisconnectionTimeoutAfterNoData { get; set; }

        /// <summary>
        /// Minimum time between two connection-state probes of the same link.
        /// </summary>
        public TimeSpan IsDisconnectedCheckInterval { get; set; }
    }

    public class TcpLinkConnectedEventArgs : EventArgs
    {
        public TcpLinkConnectedEventArgs(TcpServerLink link, TcpLifetimeBehaviour lifetimeBehaviour)
        {
            Link = link;
            LifetimeBehaviour = lifetimeBehaviour;
        }

        public TcpServerLink Link { get; private set; }
        public TcpLifetimeBehaviour LifetimeBehaviour { get; private set; }
    }

    /// <summary>
    /// shared interface between Tcp server type
    /// </summary>
    public interface ITcpServer
    {
        int Port { get; }

        bool IsRunning { get; }

        event EventHandler<TcpLinkConnectedEventArgs> NewConnection;
    }

    /// <summary>
    /// The server is listening on the port specified in the constructor
    /// </summary>
    public class TcpServer : ITcpServer, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TcpServer));
        private readonly object accessLock = new object();

        private readonly TcpLinkLifeTimeManager lifeTimeManager = new TcpLinkLifeTimeManager();
        private CancellationTokenSource cts;
        private int connectionCount = 0;
        private Task connectionHandler;
        private TcpListener listener;

        /// <summary>
        /// Assign a port to listenned to.
        /// </summary>
        /// <param name="port">port number to listenned to</param>
        /// <param name="maxConnections">maximum number of connection the server can handle at the same time</param>
        public TcpServer(int port, int maxConnections = 10)
        {
            Port = port;
            MaxConnections = maxConnections;
            // Defaults: drop a link after 120 s without data, and probe its connection at most
            // every 10 s.
            DefaultLifetimeBehaviour = new TcpLifetimeBehaviour(TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(10));
        }

        public int Port { get; private set; }

        public int MaxConnections { get; set; }

        public TcpLifetimeBehaviour DefaultLifetimeBehaviour { get; set; }

        public void Dispose()
        {
            Stop();
            lifeTimeManager.Dispose();
        }

        /// <summary>
        /// Notify with all connected client
        /// </summary>
        public event EventHandler<TcpLinkConnectedEventArgs> NewConnection;

        /// <summary>
        /// Start the server to listen for incoming connection
        /// </summary>
        public void Start()
        {
            lock (accessLock)
            {
                // IsRunning stays true while connectionHandler is set, so a second Start without a
                // Stop in between throws.
                if (IsRunning)
                {
                    log.WarnFormat("Server already running");
                    throw new InvalidOperationException("Server already running, cannot start");
                }
                cts = new CancellationTokenSource();
                connectionHandler = Task.Run(() => ListenForConnection());
            }
        }

        /// <summary>
        /// Stop the server from listening
        /// This also disconnect any connected Links
        /// </summary>
        public void Stop()
        {
            // Cancelling the token ends the accept loop at its next 100 ms wait, and stopping the
            // listener frees the port.
            if (null != cts)
                cts.Cancel();

            if (null != listener)
                listener.Stop();
            listener = null;
            // Clearing the task makes IsRunning false, which lets Start be called again.
            connectionHandler = null;
        }

        /// <summary>
        /// return true if server is running
        /// </summary>
        public bool IsRunning { get { return connectionHandler != null; } }

        /// <summary>
        /// called when a new client connect to the server
        /// </summary>
        /// <param name="tl"></param>
        protected virtual void OnNewConnection(TcpServerLink tl, TcpLifetimeBehaviour lifetimeBehaviour)
        {
            if (null != NewConnection)
            {
                NewConnection(this, new TcpLinkConnectedEventArgs(tl, lifetimeBehaviour));
            }
        }

        /// <summary>
        /// Listen for Connection
        /// </summary>
        protected void ListenForConnection()
        {
            log.InfoFormat("Starting listening for incomming connection at port {0}", Port);
            listener = new TcpListener(System.Net.IPAddress.Any, Port);
            listener.Start();

            while (true)
            {
                if (listener.Pending())
                {
                    log.Debug("Incomming connection pending");
                    Task<TcpClient> tskConn = listener.AcceptTcpClientAsync();
                    // The pending client is still accepted and then closed at once, so a caller
                    // over the limit sees its connection dropped instead of waiting in the
                    // backlog.
                    if (connectionCount >= MaxConnections)
                    {
                        var cl = tskConn.Result;
                        log.WarnFormat("Max connection count exceeded {0}, refusing connection from {1}", MaxConnections, cl.Client.RemoteEndPoint);
                        cl.Close();
                        continue;
                    }
                    // Pending has already reported a queued client, so this accept does not wait
                    // for a new one to arrive.
                    var tl = new TcpServerLink(tskConn.Result);
                    log.DebugFormat("Incomming connection accepted {0}", tl.Endpoint);
                    tl.OnDisconnected += tl_OnDisconnected;
                    this.connectionCount++;
                    log.DebugFormat("Connection count >> : {0}", this.connectionCount);

                    // OnNewConnection runs before the link goes to the lifetime manager, so a
                    // handler can adjust this copy's timeouts before they are first checked.
                    var lifetimeBehaviour = new TcpLifetimeBehaviour(DefaultLifetimeBehaviour);
                    OnNewConnection(tl, lifetimeBehaviour);
                    lifeTimeManager.Add(tl, lifetimeBehaviour);
                }
                else if (cts.Token.WaitHandle.WaitOne(100))
                {
                    // The token's wait handle doubles as the poll delay: it returns true only
                    // after cancellation, otherwise it times out after 100 ms and the loop checks
                    // Pending again.
                    break;
                }
            }
            log.DebugFormat("User requested exit");
        }

        private void tl_OnDisconnected(object sender, LinkStateChangeEventArgs e)
        {
            // Frees a slot for the accept loop's MaxConnections check.
            this.connectionCount--;
            log.DebugFormat("Connection count << : {0}", this.connectionCount);
        }
    }
}
