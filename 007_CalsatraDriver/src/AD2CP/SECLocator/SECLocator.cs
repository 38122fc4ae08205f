/*
 * Discovers instruments by broadcasting a GetIdentities request through Protocol on a background
 * task and turning each OK reply into a SECLocationToken. Replies are de-duplicated by sender
 * identity. They are accepted only when the payload matches one of three known identity packet
 * sizes; other replies are only logged.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Common.Logging;
using Calsatra.Core.Data.AD2CP.Block;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class SECLocator : ISECLocator
    {
        private readonly ILog log = LogManager.GetLogger(typeof(SECLocator));

        /// <summary>
        /// The timeout applies to each network interface in turn, so with more than one interface
        /// the task runs correspondingly longer.
        /// </summary>
        public Task<List<SECLocationToken>> LocateAsync(double waitTimeoutInSeconds = 3.0)
        {
            return Task.Run(() =>
                {
                    using (var protocol = new Protocol())
                    {
                        var locationTokens = new List<SECLocationToken>();

                        var responses = protocol.Write(MessageCommand.GetIdentities, System.TimeSpan.FromSeconds(waitTimeoutInSeconds));

                        foreach (var result in responses)
                        {
                            // A sender heard through several interfaces replies more than once.
                            // Only replies already turned into tokens count here, so an Error
                            // followed by an OK from the same sender still yields a token.
                            if (locationTokens.Exists(x=>x.Id.Equals(result.FromId)))
                            {
                                log.InfoFormat("Duplicate response from SECLocationToken with Id{0}",result.FromId);
                                continue;
                            }
                            if (result.Result == Result.OK)
                            {
                                // The three size branches do the same work; only the accepted
                                // payload length differs.
                                if (result.data.Length == SECIdentityPacket.SizeOfPacketv1)
                                {
                                    var secIdentityPacket = new SECIdentityPacket();
                                    secIdentityPacket.Deserialize(result.data);
                                    var cr = new SECLocationToken(result.FromId, secIdentityPacket);
                                    locationTokens.Add(cr);
                                }
                                else if (result.data.Length == SECIdentityPacket.SizeOfPacketv2)
                                {
                                    var secIdentityPacket = new SECIdentityPacket();
                                    secIdentityPacket.Deserialize(result.data);
                                    var cr = new SECLocationToken(result.FromId, secIdentityPacket);
                                    locationTokens.Add(cr);
                                }
                                else if (result.data.Length == SECIdentityPacket.SizeOfPacketv4)
                                {
                                    var secIdentityPacket = new SECIdentityPacket();
                                    secIdentityPacket.Deserialize(result.data);
                                    var cr = new SECLocationToken(result.FromId, secIdentityPacket);
                                    locationTokens.Add(cr);
                                }
                                else
                                {
                                    // The message always quotes the v2 size as the expected one,
                                    // whatever size was received.
                                    log.WarnFormat("GetIdentities size mismatch ({0} vs. {1})", result.data.Length, SECIdentityPacket.SizeOfPacketv2);
                                }
                            }
                            else if(result.Result == Result.Error)
                            {
                                log.WarnFormat("Instrument is found but it reply Error:{0}",Encoding.ASCII.GetString(result.data));
                            }
                            else
                            {
                                log.WarnFormat("Unexpected result received:{0}", result.Result);
                            }
                        }
                        return locationTokens;
                    }
                });
        }
    }
}
