/*
 * Reads raw bytes from a link session on the background thread that Observable starts, passes each
 * chunk to observers as raw data, then feeds it to a block reader and decodes each complete block
 * into BaseData items that are pushed to observers one by one. The session is opened once per
 * thread run and disposed when the loop ends. The loop ends in two cases: the session is found to
 * be disposed, and observers get an error, or no observers remain after a pass.
 */
using Common.Logging;

using Calsatra.Core.Data;
using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.Link;

using System;
using System.Linq;
using System.Threading;

namespace Calsatra.Driver.Data
{
    public class DataObservable: Observable<BaseData>
    {
        private readonly ILog log = LogManager.GetLogger(typeof(DataObservable));
        /// <summary>
        /// Sentinel compared with each block's type; reaching a block of this type stops draining
        /// the reader for the current chunk.
        /// </summary>
        private static readonly DataBlockType Unknown = new DataBlockType(MainType.Unknown, 0, 0);
        private ILink link;
        private IBlockReader blockReader;
        private IDataBlockDecoder decoder;

        public DataObservable(ILink link, IBlockReader blockReader, IDataBlockDecoder decoder) : base()
        {
            this.link = link;
            this.blockReader = blockReader;
            this.decoder = decoder;
        }

        protected override void ThreadRun()
        {
            using (var session = link.Connect())
            {
                while (true)
                {
                    try
                    {
                        if (session.IsDataAvailable())
                        {
                            byte[] data = session.ReadAvailable();
                            if (data == null) continue;

                            NotifyRaw(data);
                            blockReader.Append(data);

                            DataBlock block;
                            // Next(false) returns null when no complete block is buffered, so this
                            // loop drains every complete block before the next poll; a chunk
                            // carrying two blocks yields both here.
                            while ((block = blockReader.Next(false)) != null && !block.Type.Equals(Unknown))
                            {
                                foreach (var obj in decoder.Deserialize(block))
                                {
                                    Notify(obj);
                                }
                            }
                        }
                    }
                    catch (ObjectDisposedException ode)
                    {
                        log.Error("Link session has been disposed externally when trying to read data. Data Observable stops listenning.", ode);
                        NotifyError(ode);
                        break;
                    }
                    // Checked after every pass, so the thread exits once all subscribers have
                    // disposed their Unsubscriber; a later Subscribe starts a new thread and opens
                    // a new session.
                    if (observers.Count == 0)
                        break;
                    // Short pause between polls of the session.
                    Thread.Sleep(15);
                }
            }
        }
    }
}
