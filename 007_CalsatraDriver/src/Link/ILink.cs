using Retlang.Channels;
using System;

namespace Calsatra.Driver.Link
{
    public enum LinkStateChangeType
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected
    }

#if false // stale copy, not compiled; the kept copy is Calsatra.Driver/Link/LinkStateChangeEventArgs.cs
    public class LinkStateChangeEventArgs : EventArgs
    {
        public LinkStateChangeEventArgs(LinkStateChangeType changeType, ILink link, string message)
        {
            ChangedType = changeType;
            BaseLink = link;
            Message = message;
        }

        public LinkStateChangeType ChangedType { get; set; }
        public ILink BaseLink { get; set; }
        public string Message { get; set; }
    }
#endif

    public interface ILink : IEventedStream, IDisposable
    {
        event EventHandler<LinkStateChangeEventArgs> OnConnecting;
        event EventHandler<LinkStateChangeEventArgs> OnConnected;
        event EventHandler<LinkStateChangeEventArgs> OnDisconnecting;
        event EventHandler<LinkStateChangeEventArgs> OnDisconnected;

        ILinkSession Connect();

        bool IsConnected { get; }

        int GetSessionCount { get; }

    }
}
