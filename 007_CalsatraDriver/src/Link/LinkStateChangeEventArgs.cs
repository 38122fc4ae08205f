using System;
namespace Calsatra.Driver.Link
{
	/// <summary>
	/// Link state change event arguements which is passed forward when a link has a state change
	/// </summary>
	public class LinkStateChangeEventArgs : EventArgs
	{
		public ILinkProtocol LinkProtocol { get; private set; }

		/// <summary>
		/// Returns the current link state after the change
		/// </summary>
		public LinkStateChangeType LinkState { get; private set; }

        /// <summary>
        /// Both values are stored unchecked. LinkState is the state after the change, not before.
        /// </summary>
        public LinkStateChangeEventArgs(ILinkProtocol link, LinkStateChangeType state)
		{
			LinkProtocol = link;
			LinkState = state;
		}
	}
}
