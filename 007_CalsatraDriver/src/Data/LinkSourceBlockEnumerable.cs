/*
 * Feeds a block enumerator with bytes read from a link: Reset opens a session, ReadData polls it,
 * and Complete disposes it, so Reset must run before the first ReadData.
 */
using Calsatra.Core.Data.Block;
using Calsatra.Driver.Link;
using System;

namespace Calsatra.Driver.Data
{
    public class LinkSourceBlockEnumerable : BlockEnumerable
    {
        private ILink link;
        private ILinkSession session;
        private TimeSpan timeout;

        public LinkSourceBlockEnumerable(IBlockReader reader, ILink link, TimeSpan timeout) :
             base(reader) { this.link = link; this.timeout = timeout; }

        protected override void Reset()
        {
            this.session = link.Connect();
        }

        protected override void Complete()
        {
            this.session.Dispose();
            this.session = null;
        }

        /// <summary>
        /// Polls every 100 ms and returns the first available chunk, or null once the timeout has
        /// passed; with a 1 s timeout that is about ten polls.
        /// </summary>
        protected override byte[] ReadData()
        {
            DateTime start = DateTime.Now;
            while(true)
            {
                if (session.IsDataAvailable())
                {
                    return session.ReadAvailable();
                }
                if (DateTime.Now - start >= timeout)
                    return null;
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
