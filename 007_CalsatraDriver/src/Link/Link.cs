using System;
using System.Threading;
using Common.Logging;
using Retlang.Channels;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// A link is a communications object of some form. It support unique sessions, asynchronous data I/O,
    /// evented I/O. This can be implemented as a synchronous and asynchronous.
    /// </summary>
    public abstract class Link : ILink, IEventedStream
    {
        //! Session manager to dispose of a session
        //! Protected session management
        protected SessionManagementType sessionManagement;

        //! SessionReferenceCounting
        protected int sessionRefCount = 0;

        //! ThreadIdentity
        private int threadId;

        private static readonly ILog log = LogManager.GetLogger(typeof(Link));

        /// <summary>
        /// Sets up the link session
        /// </summary>
        /// <param name="sessionManagement"></param>
        protected Link(SessionManagementType sessionManagement = SessionManagementType.NoNesting)
        {
            this.sessionManagement = sessionManagement;
            InDataChannel = new Channel<RawDataEventArgs>();
            OutDataChannel = new Channel<RawDataEventArgs>();
            ExceptionChannel = new Channel<Exception>();
        }

        #region ILink implementation
        public IChannel<RawDataEventArgs> InDataChannel { get; private set; }
        public IChannel<RawDataEventArgs> OutDataChannel { get; private set; }
        public IChannel<Exception> ExceptionChannel { get; private set; }

        /// <summary>
        /// An event which is invoked when the link is about to connect
        /// </summary>
        public event EventHandler<LinkStateChangeEventArgs> OnConnecting;

        /// <summary>
        /// An event which is invoked when the link connects successfully
        /// </summary>
        public event EventHandler<LinkStateChangeEventArgs> OnConnected;

        /// <summary>
        /// An event which is invoked when the link is about to disconnect
        /// </summary>
        public event EventHandler<LinkStateChangeEventArgs> OnDisconnecting;

        /// <summary>
        /// An event which is invoked when the link disconnects
        /// </summary>
        public event EventHandler<LinkStateChangeEventArgs> OnDisconnected;
        #endregion

        #region Link State Change Events
        /// <summary>
        /// Invoke on state change events
        /// </summary>
        /// <param name="ea"></param>
        protected void InvokeOnStateChange(LinkStateChangeEventArgs ea)
        {
            // Connect raises its events after incrementing the count, so from Connect and
            // OnDisposeSession only the Disconnecting and Disconnected changes are logged.
            if (sessionRefCount == 0)
            {
                log.DebugFormat("InvokeOnStateChange():LinkState={0}", ea.LinkState);
            }

            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            EventHandler<LinkStateChangeEventArgs> worker = null;

            switch (ea.LinkState)
            {
                case LinkStateChangeType.Connecting:
                    worker = OnConnecting;
                    break;
                case LinkStateChangeType.Connected:
                    worker = OnConnected;
                    break;
                case LinkStateChangeType.Disconnecting:
                    worker = OnDisconnecting;
                    break;
                case LinkStateChangeType.Disconnected:
                    worker = OnDisconnected;
                    break;
            }

            if (worker != null)
                worker(this, ea);
        }

        /// <summary>
        /// Invokes on connect, disconnect, etc. 
        /// </summary>
        /// <param name="stateChange">Link State Change.</param>
        /// <param name="p"></param>
        protected void InvokeOnStateChange(ILinkProtocol p, LinkStateChangeType stateChange)
        {
            InvokeOnStateChange(new LinkStateChangeEventArgs(p, stateChange));
        }
        #endregion

        #region Connect Session Management
        public ILinkSession Connect()
        {
            // The thread that opens the first session is recorded. ThreadNested compares later
            // calls against it.
            if (sessionRefCount == 0)
            {
                threadId = Thread.CurrentThread.ManagedThreadId;
            }

            switch (sessionManagement)
            {
                case SessionManagementType.NoNesting:
                    // With NoNesting, a second Connect while a session is open throws before
                    // anything changes.
                    if (sessionRefCount > 0)
                    {
                        var ex = new InvalidOperationException("Link session cannot be nested, specify nesting if needed.");
                        log.Warn("Link session cannot be nested", ex);
                        throw ex;
                    }
                    break;
                case SessionManagementType.ThreadNested:
                    if (threadId != Thread.CurrentThread.ManagedThreadId)
                    {
                        var ex = new InvalidOperationException("Link session cannot be nested across threads, specify cross threaded nesting if needed.");
                        log.Warn("Link session cannot be nested across threads", ex);
                        throw ex;
                    }
                    break;
                case SessionManagementType.CrossThreadNested:
                    break;
            }

            // The count is raised before ConnectImpl, so the Connecting handlers already see the
            // new session counted.
            Interlocked.Increment(ref sessionRefCount);

            InvokeOnStateChange(null, LinkStateChangeType.Connecting);
            ILinkSession session;

            try
            {
                // ConnectImpl gets OnDisposeSession, so disposing the session lowers the count.
                session = ConnectImpl(OnDisposeSession);
            }
            catch(Exception)
            {
                log.Warn("Error connecting... Setting SessionRefCount = 0");
                // A failure sets the count to 0 rather than lowering it by one. Connected is not
                // raised, and the exception propagates.
                sessionRefCount = 0;
                throw;
            }

            InvokeOnStateChange(session, LinkStateChangeType.Connected);
            return session;
        }

        public abstract void OnDisposeSessionImpl();

        /// <summary>
        /// Reference count the session, when the last session is closed close the link
        /// </summary>
        /// <param name="session"></param>
        public void OnDisposeSession(ILinkSession session)
        {
            // Only closing the last session runs Disconnecting, OnDisposeSessionImpl and
            // Disconnected, in that order.
            if (Interlocked.Decrement(ref sessionRefCount) == 0)
            {
                InvokeOnStateChange(session, LinkStateChangeType.Disconnecting);
                OnDisposeSessionImpl();
                InvokeOnStateChange(null, LinkStateChangeType.Disconnected);
            }
        }
        #endregion

        public abstract ILinkSession ConnectImpl(Action<ILinkSession> sessionDisposalAction);
        public abstract bool IsConnected { get; }
        public abstract void Dispose();

        /// <summary>
        /// Read without a lock, so it is only a snapshot.
        /// </summary>
        public int GetSessionCount
        {
            get { return sessionRefCount; }
        }
    }
}
