// Calsatra.Driver.AD2CP.FTP/IFTPDriver.cs


namespace Calsatra.Driver.AD2CP.FTP
{
	/// <summary>
	/// Session opens a new client connection each call; the returned protocol object is IDisposable
	/// and should be disposed by the caller.
	/// </summary>
	public interface IFTPDriver : IFTPDriverProtocol
	{
		/// <summary>
		/// Gets the host.
		/// </summary>
		/// <value>The host.</value>
		string Host { get; }

		/// <summary>
		/// Gets the port.
		/// </summary>
		/// <value>The port.</value>
		int Port { get; }

		/// <summary>
		/// Gets the username.
		/// </summary>
		/// <value>The username.</value>
		string Username { get; }

		/// <summary>
		/// Gets a new ftp session with a new client connection.
		/// </summary>
		/// <returns>The session.</returns>
		IFTPDriverProtocol Session();
	}
}
