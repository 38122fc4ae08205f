// Calsatra.Driver.AD2CP/FTP/IFTPDriverProtocol.cs

using Calsatra.Driver.AD2CP.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.Driver.AD2CP.FTP
{
	/// <summary>
	/// FTP protocol interface.
	/// </summary>
	public interface IFTPDriverProtocol : IDisposable
	{
		/// <summary>
		/// Gets the list of files (equivalent to MLSD).
		/// </summary>
		/// <returns>The list.</returns>
		IEnumerable<RemoteFile> GetList();
		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="remoteFile">Remote file.</param>
		/// <param name="localFile">Local file.</param>
		Task<bool> DownloadAsync(string remoteFile, string localFile);

		/// <summary>
		/// Downloads the file.
		/// </summary>
		/// <returns>The file asynchronously.</returns>
		/// <param name="remoteFile">Remote file.</param>
		/// <param name="localFile">Local file.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		Task<bool> DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress);

		/// <summary>
		/// Deletes the remote specified file.
		/// </summary>
		/// <param name="file">File.</param>
		void Delete(string file);
	}
}
