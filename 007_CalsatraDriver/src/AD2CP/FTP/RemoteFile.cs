// Calsatra.Driver.AD2CP/FTP/RemoteFile.cs

using System;

namespace Calsatra.Driver.AD2CP.FTP
{
	/// <summary>
	/// A file on the instrument's recorder.
	/// </summary>
	public class RemoteFile
	{
		/// <summary>
		/// Values are stored as given with no validation; FTPDriverSession fills them from a
		/// listing entry's Name, Size and Modified.
		/// </summary>
		public RemoteFile(string name, long size, DateTime timestamp)
		{
			Name = name;
			Size = size;
			Timestamp = timestamp;
		}

		/// <summary>
		/// Gets the file name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the size in bytes.
		/// </summary>
		public long Size { get; private set; }

		/// <summary>
		/// Gets the last modification time.
		/// </summary>
		public DateTime Timestamp { get; private set; }
	}
}
