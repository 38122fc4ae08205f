using Retlang.Channels;
using System;

namespace Calsatra.Driver.Link
{
    public enum LinkServerNotficationType
    {
        Connecting,
        Connected,
        Starting,
        Started,
        Stopping,
        Stopped,
        Disconnecting,
        Disconnected
    }

#if false // stale copy, not compiled; the kept copy is Calsatra.Driver/Link/LinkServerNotificationArgs.cs
    public class LinkServerNotificationArgs : EventArgs
    {
        public LinkServerNotificationArgs(LinkServerNotficationType nt, string msg)
        {
            NotificationType = nt;
            Message = msg;
        }
        public LinkServerNotficationType NotificationType
        {
            get;
            set;
        }
        public string Message
        {
            get;
            set;
        }
    }
#endif

    /// <summary>
    /// Interface ILinkServer
    /// </summary>
    public interface ILinkServer : IEventedStream
    {
        IChannel<LinkServerNotificationArgs> NotificationChannel { get; }
        /// <summary>
        /// Gets the base link.
        /// </summary>
        /// <value>The base link.</value>
        ILink BaseLink { get; }

        /// <summary>
        /// Gets or sets the reconnect interval.
        /// </summary>
        /// <value>The reconnect interval.</value>
        TimeSpan ReconnectInterval { get; set; }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();

        bool IsRunning { get; set; }
        void QueForWriting(Byte[] data, int offset, int count);
    }
}
