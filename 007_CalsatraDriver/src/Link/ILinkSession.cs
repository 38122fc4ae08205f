using Retlang.Channels;
using System;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// A session on a link: the byte protocol of the link, released by Dispose.
    /// </summary>
    public interface ILinkSession : ILinkProtocol, IDisposable
    {
    }

    /// <summary>
    /// Controls how Link.Connect treats a second open session: it is refused, allowed only from the
    /// first thread, or allowed from any thread.
    /// </summary>
    public enum SessionManagementType
    {
        NoNesting,
        ThreadNested,
        CrossThreadNested
    }
}
