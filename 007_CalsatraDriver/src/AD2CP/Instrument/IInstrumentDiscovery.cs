// Calsatra.Driver.AD2CP.Network/Instrument/IInstrumentDiscovery.cs

using System;
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.Instrument
{
	/// <summary>
	/// Instrument token discovery.
	/// </summary>
	public interface IInstrumentDiscovery
	{
		/// <summary>
		/// Discover instrument tokens.
		/// </summary>
		/// <returns>The Instrument tokens.</returns>
		List<IInstrumentToken> Discover();

		/// <summary>
		/// Discover instrument tokens matching criteria.
		/// </summary>
		/// <returns>The Instrument tokens matching criteria.</returns>
		/// <param name="match">The match predicate.</param>
		List<IInstrumentToken> Discover(Predicate<IInstrumentToken> match);
	}
}
