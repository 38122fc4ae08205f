// Calsatra.Driver.AD2CP.Network/Instrument/IInstrumentToken.cs

using System;
using System.Net;

namespace Calsatra.Driver.AD2CP.Instrument
{
	/// <summary>
	/// Instrument token ft230 protocol.
	/// See UDP protocol
	/// </summary>
	public interface IInstrumentToken
	{
		/// <summary>
		/// Gets or sets the mac address.
		/// </summary>
		/// <value>The mac address.</value>
		byte[] MacAddress { get; set; }

		/// <summary>
		/// Gets or sets the IP address.
		/// </summary>
		/// <value>The IP address.</value>
		IPAddress IpAddress { get; set; }

		/// <summary>
		/// Gets or sets the netmask.
		/// </summary>
		/// <value>The netmask.</value>
		IPAddress Netmask { get; set; }

		/// <summary>
		/// Gets or sets the serial number, e.g. AD2CP-392
		/// </summary>
		/// <value>The instrument serial number.</value>
		string SN { get; set; }

		/// <summary>
		/// Gets or sets the name of the nick.
		/// </summary>
		/// <value>The name of the nick.</value>
		string NickName { get; set; }

		/// <summary>
		/// Gets or sets the name of the instrument, e.g. AD2CP.
		/// </summary>
		/// <value>The name of the instrument.</value>
		string Name { get; set; }

		/// <summary>
		/// Gets or sets the frequency.
		/// </summary>
		/// <value>The frequency.</value>
		int Frequency { get; set; }

		/// <summary>
		/// Gets or sets the firmware version.
		/// </summary>
		/// <value>The firmware version.</value>
		Version FirmwareVersion { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Calsatra.Driver.AD2CP.Instrument.IInstrumentToken"/>
		/// password protected.
		/// </summary>
		/// <value><c>true</c> if password protected; otherwise, <c>false</c>.</value>
		bool PasswordProtected { get; set; }

		/// <summary>
		/// Gets instrument by this token.
		/// </summary>
		/// <returns>The instrument.</returns>
		IInstrument GetInstrument();

		/// <summary>
		/// Connect to the instrument by this token.
		/// </summary>
		/// <returns>The instrument.</returns>
		IInstrument Connect();
	}
}
