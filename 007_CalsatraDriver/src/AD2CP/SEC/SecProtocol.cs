/*
 * Frames driver commands and collects their replies. ExecuteCommand writes a CommandHeader holding
 * the command id, the payload length and two checksums, then writes the payload itself.
 * ReadResponseBlock polls the session and feeds every byte it reads into one BlockReader kept for
 * the life of the instance. It returns the response code from the header id of the first complete
 * command-response block, or null on timeout.
 */
using Calsatra.Core.Common;
using Calsatra.Core.Common.Chunk;

namespace Calsatra.Driver.AD2CP.SEC
{
    using System;
    using System.Linq;
    using AD2CP.Common;
    using Calsatra.Driver.Link;

    public class SecProtocol
    {
        private const int ReadBufferSize = 51200;

        private BlockReader blockReader;

        /// <summary>
        /// The data checksum is set first because it is part of the serialized header. The header
        /// checksum then covers every serialized byte except the last two. A checksum helper result
        /// of null leaves the field at 0.
        /// </summary>
        private CommandHeader GetCommandHeader(ushort id, byte[] data)
        {

            var header = new CommandHeader(id, (ushort)data.Length)
                             {
                                 DataChecksum = data.CalculateCalsatraChecksum().GetValueOrDefault()
                             };

            var headerdata = header.Serialize();
            header.HeaderChecksum = headerdata.Take(headerdata.Length - 2).ToArray().CalculateCalsatraChecksum().GetValueOrDefault();
            return header;
        }

        public void ExecuteCommand(ILinkSession session, ushort command, byte[] data)
        {
            var cmdHeader = this.GetCommandHeader(command, data);
            var sendData = cmdHeader.Serialize();
            session.Write(sendData, 0, sendData.Length);
            session.Write(data, 0, data.Length);
        }

        public Response? ReadResponseBlock(ILinkSession session, out byte[] content, TimeSpan maxWait)
        {
            content = null;
            // The reader is created lazily and then reused, so any buffered bytes carry over from
            // one call to the next.
            if (this.blockReader == null)
            {
                this.blockReader = new BlockReader(new CommandChunkDecoder(ReadBufferSize));
            }

            var time = DateTime.Now;
            // While no data is waiting, it sleeps 100 ms between checks. The loop ends once
            // maxWait has passed since the call began.
            do
            {
                if (session.IsDataAvailable())
                {
                    var data = new byte[ReadBufferSize];
                    var nResult = session.Read(data, 0, ReadBufferSize);
                    this.blockReader.AppendData(data, 0, nResult);

                    var block = this.blockReader.GetNextBlock(ReturnTypes.CommandResponse);
                    if (block != null)
                    {
                        var cmdHeader = new CommandHeader();
                        cmdHeader.Deserialize(block.GetCommandHeader());
                        content = block.GetCommandData();
                        return (Response)Enum.ToObject(typeof(Response), cmdHeader.Id); 
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
            } while (DateTime.Now - time < maxWait);

            return null;
        }
    }
}
