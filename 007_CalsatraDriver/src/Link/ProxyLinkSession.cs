using System;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Since LinkSession is abstract and we have a new way
    /// of getting sessions that has auto discard mechanisms
    /// we needed a generic non-derived class to live
    /// within the "ProxyLink" map but not really derive
    /// from LinkSession.
    /// </summary>
    public class ProxyLinkSession : ILinkSession
    {
        private readonly Action<ILinkSession> onDispose;
        private readonly ProxyLink proxyParent;

        /// <summary>
        /// This holds no link state of its own. Every call goes to proxyParent when it is made, so
        /// the session follows whatever link is set or removed later.
        /// </summary>
        public ProxyLinkSession(ProxyLink proxyParent, Action<ILinkSession> onDispose)
        {
            this.onDispose = onDispose;
            this.proxyParent = proxyParent;
        }

        /// <summary>
        /// Read available from the current underlying proxy link
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public byte[] ReadAvailable(TimeSpan timeout)
        {
            return proxyParent.ReadAvailable(timeout);
        }

        /// <summary>
        /// Write to the current underlying proxy link
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte[] data)
        {
            // Data must not be null. With no link set on the proxy, the write is silently dropped.
            _Write(data, 0, data.Length);
        }

        /// <summary>
        /// Flush any inbound data from the underlying
        /// proxy
        /// </summary>
        public void FlushInbuffer()
        {
            proxyParent.FlushInbuffer();
        }

        /// <summary>
        /// Checks if data is available via the underlying proxy
        /// </summary>
        /// <returns></returns>
        public bool IsDataAvailable()
        {
            return proxyParent.IsDataAvailable();
        }

        /// <summary>
        /// Read data from the underlying proxy session
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] data, int offset, int count)
        {
            // This returns 0 rather than throwing when the proxy has no link.
            return _Read(data, offset, count);
        }

        /// <summary>
        /// Write to the underlying proxy
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(byte[] data, int offset, int count)
        {
            _Write(data, offset, count);
        }

        /// <summary>
        /// Read available from the underlying proxy session
        /// </summary>
        /// <returns></returns>
        public byte[] ReadAvailable()
        {
            return proxyParent.ReadAvailable();
        }

        /// <summary>
        /// Notification to the proxy session die, disconnects a the link
        /// </summary>
        public void Dispose()
        {
            // DisposeSession does nothing, so disposing only runs onDispose; the real session is
            // not closed by this call.
            DisposeSession();
            onDispose(this);
        }

        /// <summary>
        /// Unlike LinkSession, these do not publish data events themselves. Traffic events come
        /// from the real session through the proxy's forwarding.
        /// </summary>
        protected int _Read(byte[] data, int offset, int count)
        {
            return proxyParent.Read(data, offset, count);
        }

        protected void _Write(byte[] data, int offset, int count)
        {
            proxyParent.Write(data, offset, count);
        }

        public void DisposeSession()
        {
        }
    }
}
