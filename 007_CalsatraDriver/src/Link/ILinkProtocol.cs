using System;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Interface ILinkProtocol
    /// </summary>
    public interface ILinkProtocol
    {
        /// <summary>
        /// Determines whether [is data available].
        /// </summary>
        /// <returns><c>true</c> if [is data available]; otherwise, <c>false</c>.</returns>
        bool IsDataAvailable();
        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns>System.Int32.</returns>
        int Read(byte[] data, int offset, int count);
        /// <summary>
        /// Writes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        void Write(byte[] data, int offset, int count);
        /// <summary>
        /// Reads the available.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        byte[] ReadAvailable();
        /// <summary>
        /// Reads the available.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>System.Byte[].</returns>
        byte[] ReadAvailable(TimeSpan timeout);
        /// <summary>
        /// Writes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        void Write(byte[] data);
        /// <summary>
        /// Flushes the inbuffer.
        /// </summary>
        void FlushInbuffer();
    }
}
