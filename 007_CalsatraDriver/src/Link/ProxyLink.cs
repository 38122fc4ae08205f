using System;
using Retlang.Fibers;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Proxy link can be used as the target of many links
    /// its primary function for Calsatra is to be the target 
    /// of the single outbound serial port data connection
    /// possibly (hopefully) over a TCP/IP calsatra link
    /// </summary>
    public class ProxyLink : Link, ILinkProtocol
    {
        /// <summary>
        /// Guards realLink, realSession, proxySession and the subscription handles. Every member
        /// takes it, so SetLink or RemoveLink cannot swap the link in the middle of a read or
        /// write.
        /// </summary>
        private readonly object accessLock = new object();
        /// <summary>
        /// Events forwarded from the real link are republished on this pool fiber, so proxy
        /// subscribers receive them asynchronously and not on the real link's thread.
        /// </summary>
        private readonly IFiber fiber = new PoolFiber();

        private ILink realLink;
        private ProxyLinkSession proxySession;
        private ILinkSession realSession;
        private IDisposable inDataChannel;
        private IDisposable outDataChannel;
        private IDisposable exceptionChannel;

        /// <summary>
        /// Create a proxy link, sets single session connections only, and
        /// the start the proxy fiber.
        /// </summary>
        public ProxyLink() : base(SessionManagementType.NoNesting)
        {
            fiber.Start();
        }

        /// <summary>
        /// Determines if a the underlying proxy is connected
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                lock (accessLock)
                {
                    return realLink != null && realLink.IsConnected;
                }
            }
        }

        /// <summary>
        /// Checks if there is data available in the differed session
        /// </summary>
        /// <returns></returns>
        public bool IsDataAvailable()
        {
            lock (accessLock)
            {
                // With no link set, reads return false, 0 or null and writes are silently dropped.
                return realLink != null && realSession != null && realSession.IsDataAvailable();
            }
        }

        /// <summary>
        /// Read data from the deferred session
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] data, int offset, int count)
        {
            lock (accessLock)
            {
                return realLink != null && realSession != null ? realSession.Read(data, offset, count) : 0;
            }
        }

        /// <summary>
        /// Write from the deferred session
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(byte[] data, int offset, int count)
        {
            lock (accessLock)
            {
                if (realLink != null && realSession != null)
                    realSession.Write(data, offset, count);
            }
        }

        /// <summary>
        /// Read available from the deferred session
        /// </summary>
        /// <returns></returns>
        public byte[] ReadAvailable()
        {
            lock (accessLock)
            {
                return realLink != null && realSession != null ? realSession.ReadAvailable() : null;
            }
        }

        /// <summary>
        /// Read available data over for at least the timeout
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public byte[] ReadAvailable(TimeSpan timeout)
        {
            lock (accessLock)
            {
                return realLink != null && realSession != null ? realSession.ReadAvailable(timeout) : null;
            }
        }

        /// <summary>
        /// Write to the underlying proxy link
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte[] data)
        {
            lock (accessLock)
            {
                if (realLink != null && realSession != null)
                    realSession.Write(data);
            }
        }

        /// <summary>
        /// Flush the inbound data buffer from the deferred session
        /// </summary>
        public void FlushInbuffer()
        {
            lock (accessLock)
            {
                if (realLink != null && realSession != null)
                    realSession.FlushInbuffer();
            }
        }

        /// <summary>
        /// Set the link, causing a connect
        /// </summary>
        /// <param name="link"></param>
        public void SetLink(ILink link)
        {
            // This connects at once. Setting another link without RemoveLink first overwrites the
            // held subscription handles.
            lock (accessLock)
            {
                realLink = link;
                realSession = link.Connect();

                // Republishing the real link's events on the proxy's own channels lets subscribers
                // keep one subscription while the underlying link changes.
                inDataChannel = realLink.InDataChannel.Subscribe(fiber, x => InDataChannel.Publish(x));
                outDataChannel = realLink.OutDataChannel.Subscribe(fiber, x => OutDataChannel.Publish(x));
                exceptionChannel = realLink.ExceptionChannel.Subscribe(fiber, x => ExceptionChannel.Publish(x));
            }
        }

        /// <summary>
        /// Remove the current link and unsubscribe from all channels
        /// </summary>
        public void RemoveLink()
        {
            // This only unsubscribes and forgets the link; the real session and link are not
            // disposed here. The handles are not cleared, so a repeat call disposes them again.
            lock (accessLock)
            {
                if (inDataChannel != null)
                    inDataChannel.Dispose();

                if (outDataChannel != null)
                    outDataChannel.Dispose();

                if (exceptionChannel != null)
                    exceptionChannel.Dispose();

                realSession = null;
                realLink = null;
            }
        }

        /// <summary>
        /// Dispose off the underlying session
        /// </summary>
        public override void OnDisposeSessionImpl()
        {
            // Only the real session is closed. realLink stays set, so IsConnected can still report
            // the link while reads return 0 and writes are dropped.
            lock (accessLock)
            {
                if (realSession != null)
                    realSession.Dispose();

                realSession = null;
            }
        }

        /// <summary>
        /// Generate a new proxy session
        /// </summary>
        /// <param name="sessionDisposalAction"></param>
        /// <returns></returns>
        public override ILinkSession ConnectImpl(Action<ILinkSession> sessionDisposalAction)
        {
            lock (accessLock)
            {
                // Each connect replaces proxySession. Older sessions keep working because they
                // only forward to this ProxyLink.
                proxySession = new ProxyLinkSession(this, sessionDisposalAction);
                return proxySession;
            }
        }

        /// <summary>
        /// Dispose off everything that is has control over
        /// </summary>
        public override void Dispose()
        {
            // This disposes the real session and the link passed to SetLink, so after SetLink the
            // proxy controls that link's lifetime.
            lock (accessLock)
            {
                if (realSession != null)
                    realSession.Dispose();

                if (realLink != null)
                    realLink.Dispose();

                proxySession = null;
                realLink = null;
            }
        }
    }
}
