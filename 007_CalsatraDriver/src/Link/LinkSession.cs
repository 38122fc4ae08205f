using System;
using Common.Logging;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Link Session
    /// for now this is mainly to should give the underlying link an onDispose function to
    /// hook so that it can tell the class which controls the underlying connection
    /// when it is OK to dispose the connection if the connection does not control the
    /// connection as often the case is.
    /// </summary>
    /// 
    public abstract class LinkSession : ILinkSession
    {
        private static ILog log = LogManager.GetLogger(typeof(LinkSession));

        private readonly Action<ILinkSession> onDispose;
        private readonly ILink parent;

        protected abstract byte[] _ReadAvailable(TimeSpan timeout);
        public abstract void FlushInbuffer();
        public abstract bool IsDataAvailable();
        protected abstract int _Read(byte[] data, int offset, int count);
        protected abstract void _Write(byte[] data, int offset, int count);
        public abstract void DisposeSession();

        protected LinkSession(ILink parent, Action<ILinkSession> onDispose)
        {
            this.onDispose = onDispose;
            this.parent = parent;
        }

        /// <summary>
        /// This does not block and returns null, not an empty array, when nothing is available. At
        /// most 1024 bytes are taken per call, and any remainder waits for the next call.
        /// </summary>
        public byte[] ReadAvailable()
        {
            if (IsDataAvailable())
            {
                byte[] data = new byte[1024];
                int len = _Read(data, 0, data.Length);

                // The result is trimmed to the bytes read; for example, 300 bytes read gives a
                // 300-byte array.
                byte[] returnData = new byte[len];
                Array.Copy(data, 0, returnData, 0, len);

                parent.InDataChannel.Publish(new RawDataEventArgs(returnData));
                return returnData;
            }
            return null;
        }

        public byte[] ReadAvailable(TimeSpan timeout)
        {
            byte[] returnData = _ReadAvailable(timeout);

            // A null or empty result raises no InDataChannel event.
            if (returnData != null && returnData.Length > 0)
                parent.InDataChannel.Publish(new RawDataEventArgs(returnData));

            return returnData;
        }

        public void Write(byte[] data)
        {
            // Data must not be null. The OutDataChannel event is sent only if the write did not
            // throw.
            _Write(data, 0, data.Length);
            parent.OutDataChannel.Publish(new RawDataEventArgs(data));
        }

        public int Read(byte[] data, int offset, int count)
        {
            int ret = _Read(data, offset, count);
            parent.InDataChannel.Publish(new RawDataEventArgs(data, offset, ret));
            return ret;
        }

        public void Write(byte[] data, int offset, int count)
        {
            _Write(data, offset, count);
            parent.OutDataChannel.Publish(new RawDataEventArgs(data, offset, count));
        }

        public void Dispose()
        {
            // The session releases its own resources before onDispose tells the owner it is gone.
            // onDispose must not be null.
            DisposeSession();
            onDispose(this);
        }
    }
}
