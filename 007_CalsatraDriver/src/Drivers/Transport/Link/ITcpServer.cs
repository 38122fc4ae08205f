using System;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Interface ITcpServer
    /// </summary>
    public interface ITcpServer
    {
        bool IsRunning { get; }

        event EventHandler<TcpLinkConnectedEventArgs> NewConnection;

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
    }
}
