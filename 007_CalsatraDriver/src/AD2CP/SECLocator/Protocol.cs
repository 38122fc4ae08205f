/*
 * Sends discovery and configuration commands to instruments over UDP multicast and gathers their
 * replies. The constructor picks the usable IPv4 interfaces and derives this host's 32-bit
 * identity from a MAC address. Write then goes through the interfaces in turn: for each it opens a
 * bound multicast socket, sends a header plus an optional payload to the group endpoint, and
 * buffers every datagram that arrives within the given period. After all interfaces are done, the
 * buffered bytes are split into header-and-payload messages. Only messages addressed to this host,
 * from an expected sender and with a fitting reply code, become ProtocolResponse entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common.Logging;
using Calsatra.Core.Data.AD2CP.Block;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class Protocol : IDisposable
    {
        private readonly ILog log = LogManager.GetLogger(typeof(Protocol));
        public const int GroupPort = 20043;
        public const string GroupAddress = "225.78.84.75";
        public const string CalsatraId = "CALSATRA";
        /// <summary>
        /// ToIdent value that means every listener. GetHeader uses it when no target MAC is given,
        /// and Write then accepts replies from any sender.
        /// </summary>
        public const uint AllMembers = 0xffffffff;
        public static readonly IPAddress IpGroupAddress;
        public static readonly IPEndPoint DiscoverEndPoint;

        /// <summary>
        /// Filled once by the constructor; the position of an entry is sent as the header Param of
        /// the packets sent through that interface.
        /// </summary>
        private List<NetIface> iface = new List<NetIface>();

        /// <summary>
        /// Stays 0 when no interface qualifies. Replies are accepted only when their ToIdent equals
        /// this value.
        /// </summary>
        private readonly uint localId;
        private const int SendTimeout = 500;
        private const int ReceiveTimeout = 500;


        static Protocol()
        {
            IpGroupAddress = IPAddress.Parse(GroupAddress);
            DiscoverEndPoint = new IPEndPoint(IpGroupAddress, GroupPort);
        }

        /// <summary>
        /// Any first byte of 224 or more fails, so the reserved range above multicast is rejected
        /// as well.
        /// </summary>
        private bool isValidAddress(IPAddress iaddr)
        {
            // Valid if below the class D (multicast) range, which starts at 224
            return (short)(iaddr.GetAddressBytes()[0] & 0xFF) < 224;
        }


        private Socket CreateSocket(NetIface netIface)
        {
            // Each socket waits at most 500 ms on a blocking send or receive.
            var targetSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
                    {
                        SendTimeout = SendTimeout,
                        ReceiveTimeout = ReceiveTimeout
                    };
            // Joins the group on this interface's address so that datagrams sent to the group
            // reach this socket.
            targetSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(IpGroupAddress, netIface.ipAddress));
            // A multicast TTL of 2 lets packets pass one router, while unicast traffic from this
            // socket stays on the local subnet with TTL 1.
            targetSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
            targetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
            // Outgoing multicast leaves through this interface; the option takes the four address
            // bytes read as one Int32 by BitConverter.
            targetSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                BitConverter.ToInt32(netIface.ipAddress.GetAddressBytes(), 0));
            // Keeps this host's own outgoing datagrams out of the receive buffer.
            targetSocket.MulticastLoopback = false;
            targetSocket.Bind(new IPEndPoint(netIface.ipAddress, GroupPort));
            return targetSocket;
        }

        /// <summary>
        /// Keeps at most one IPv4 address per qualifying interface: the first one whose first byte
        /// is below 224. Loopback, PPP, non-multicast and down interfaces are skipped, and so are
        /// those whose description contains Bluetooth or Virtual.
        /// </summary>
        public Protocol()
        {
            byte[] physAddr = null;
            foreach (var interfaceTemp in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (interfaceTemp.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || !interfaceTemp.SupportsMulticast
                    || interfaceTemp.OperationalStatus != OperationalStatus.Up
                    || interfaceTemp.Description.Contains("Bluetooth")
                    || interfaceTemp.Description.Contains("Virtual")
                    || interfaceTemp.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                {
                    continue;
                } 
                foreach (var unicastIPAddressInformation in interfaceTemp.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily != AddressFamily.InterNetwork ||
                        !isValidAddress(unicastIPAddressInformation.Address)) continue;
                    iface.Add(new NetIface(interfaceTemp, unicastIPAddressInformation, unicastIPAddressInformation.Address));
                    // Overwritten for each accepted interface, so the local identity comes from
                    // the MAC of the last interface kept.
                    physAddr = interfaceTemp.GetPhysicalAddress().GetAddressBytes();
                    break;
                }
            }

            var mac = new short[6];
            if (physAddr != null)
            {
                // A MAC shorter than six bytes leaves the remaining entries at 0.
                for (var i = 0; i < 6 && i < physAddr.Length; ++i)
                {
                    mac[i] = (short)(physAddr[i]&0xff);
                }
                localId = GetIdent(mac);
            }
        }

        /// <summary>
        /// Packs MAC bytes 2 to 5 big-endian into a uint and ignores bytes 0 and 1. Example: 0x12,
        /// 0x34, 0x56, 0x78 at positions 2 to 5 give 0x12345678.
        /// </summary>
        uint GetIdent(short[] mac)
        {
            return (uint)(mac[5] + (mac[4] << 8) + (mac[3] << 16) + (mac[2] << 24));
        }

        /// <summary>
        /// Builds the header for one interface: Param carries the interface index, Size the fixed
        /// header size and DataSize the payload length. With no target MAC the message goes to
        /// AllMembers. Otherwise ToIdent is derived from the target's MAC exactly as localId is,
        /// which requires targetMac to have at least six bytes.
        /// </summary>
        private MessageHeader GetHeader(MessageCommand commandToSend, byte[] targetMac, ushort interfaceIndex, ushort dataSize)
        {
            var messageHeader = new MessageHeader
            {
                FromIdent = localId,
                Calsatra = CalsatraId,
                Param = interfaceIndex,
                Command = (ushort)commandToSend,
                Size = MessageHeader.SizeOfPacket,
                DataSize = dataSize
            };
            short[] mac = null;
            if (targetMac == null)
            {
                messageHeader.ToIdent = AllMembers;
            }
            else
            {
                mac = new short[6];
                for (var i = 0; i < 6; ++i)
                {
                    mac[i] = (short) (targetMac[i] & 0xff);
                }
                messageHeader.ToIdent = GetIdent(mac);
            }

            return messageHeader;
        }

        /// <summary>
        /// Blocks for about period on each interface, so with two interfaces and one second it
        /// takes at least two seconds. A SocketException on one interface is logged and that
        /// interface is skipped; any other exception ends the whole call.
        /// </summary>
        public ProtocolResponse[] Write(MessageCommand commandToSend, byte[] targetMac, byte[] data, TimeSpan period)
        {
            var allFromIds = new List<uint>();
            var responses = new List<ProtocolResponse>();
            // One 4096-byte receive buffer is reused for every datagram.
            var receivedData = new byte[4096];
            
            // The stream is shared by all interfaces, so after the loop the datagrams are parsed
            // as one continuous byte sequence.
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryReader = new BinaryReader(memoryStream, Encoding.ASCII))
                {
                    for (int idxIface = 0; idxIface < iface.Count; idxIface++)
                    {
                        try
                        {
                            using (var targetSocket = CreateSocket(iface[idxIface]))
                            {
                                var header = GetHeader(commandToSend, targetMac, (ushort)idxIface,
                                    data == null ? (ushort)0 : (ushort)data.Length);
                                // Records the identity each request was sent to; the parsing step
                                // below uses this list to decide whose replies are accepted.
                                if (allFromIds.Contains(header.ToIdent) == false)
                                {
                                    allFromIds.Add(header.ToIdent);
                                }
                                var sendData = new List<byte>();
                                sendData.AddRange(header.Serialize());
                                if (data != null)
                                {
                                    sendData.AddRange(data);
                                }
                                targetSocket.SendTo(sendData.ToArray(), 0, sendData.Count, SocketFlags.None,
                                    DiscoverEndPoint);

                                var start = DateTime.Now;

                                // Polls every 100 ms instead of blocking, so it keeps listening
                                // until period has passed even after replies stop.
                                do
                                {
                                    if (targetSocket.Available > 0)
                                    {
                                        var receivedLength = targetSocket.Receive(receivedData, receivedData.Length,
                                                                                  SocketFlags.None);
                                        memoryStream.Write(receivedData, 0, receivedLength);
                                    }
                                    else
                                    {
                                        Thread.Sleep(100);
                                    }
                                } while (DateTime.Now - start < period);
                            }
                        }
                        catch (SocketException e)
                        {
                            log.Warn("Network card is problematic. No data sent through this one:" + iface[idxIface].ipAddress?.ToString(), e); 
                        }
                        catch (Exception e)
                        {
                            log.Error("Sento failure: Data sent stop by the driver:" + iface[idxIface].ipAddress?.ToString(), e);
                            throw e;
                        }
                    }

                    memoryStream.Position = 0;
                    // Each message is a fixed-size header followed by DataSize bytes. Parsing
                    // stops at a header whose payload is not fully present, and trailing bytes
                    // shorter than a header are ignored.
                    while (memoryStream.Length - memoryStream.Position >= MessageHeader.SizeOfPacket)
                    {
                        var headerData = binaryReader.ReadBytes(MessageHeader.SizeOfPacket);
                        var messageHeader = new MessageHeader();
                        messageHeader.Deserialize(headerData);
                        if (memoryStream.Length - memoryStream.Position < messageHeader.DataSize)
                        {
                            break;
                        }
                        var returnData = binaryReader.ReadBytes((int)messageHeader.DataSize);

                        // A message counts only if it carries the CalsatraId marker and is
                        // addressed to this host's identity; any other message is skipped without
                        // logging.
                        if (messageHeader.Calsatra.Equals(CalsatraId) == true
                            && localId == messageHeader.ToIdent)
                        {
                            // After a broadcast request any sender is accepted; after a targeted
                            // one, only the instrument the request was addressed to.
                            if ((allFromIds.Contains(AllMembers) == true
                                 || allFromIds.Contains(messageHeader.FromIdent) == true))
                            {
                                // The decision rests on the request's enum name. For Get commands
                                // the reply code must be the request code plus one, so request
                                // code 4 expects reply 5; any other code is dropped without
                                // logging.
                                if (messageHeader.Command != (ushort)MessageCommand.Error && commandToSend.ToString().StartsWith("Get"))
                                {
                                    if (messageHeader.Command == ((ushort)commandToSend + 1))
                                    {
                                        responses.Add(new ProtocolResponse {Result = Result.OK, data = returnData, FromId = messageHeader.FromIdent});
                                    }
                                }
                                else if (messageHeader.Command != (ushort)MessageCommand.Error && commandToSend.ToString().StartsWith("Set"))
                                {
                                    // Set commands are acknowledged by reply code 0.
                                    if (messageHeader.Command == 0)
                                    {
                                        responses.Add(new ProtocolResponse {Result = Result.OK, data = returnData, FromId = messageHeader.FromIdent});
                                    }
                                }
                                else if (messageHeader.Command == (ushort)MessageCommand.Error)
                                {
                                    // Error replies are still returned as responses, with the
                                    // payload read as ASCII text for the message.
                                    log.WarnFormat("Instrument is found but it reply Error:{0}",Encoding.ASCII.GetString(returnData));
                                    responses.Add(new ProtocolResponse { data = returnData, ErrorMessage = Encoding.ASCII.GetString(returnData), FromId = messageHeader.FromIdent, Result = Result.Error });
                                }
                                else
                                {
                                    // Reached only when the reply is not Error and the request
                                    // name starts with neither Get nor Set. The exception leaves
                                    // Write and discards the responses already collected.
                                    var fe = new FormatException("Recieved unknown response " + messageHeader.Command);
                                    log.Error("Recieved unknown response " + messageHeader.Command, fe);
                                    throw fe;
                                }
                            }
                            else
                            {
                                log.Warn("Received message from unepxected target " + messageHeader.FromIdent);
                            }
                        }
                    }
                }
            }
            return responses.ToArray();
        }

        public ProtocolResponse[] Write(MessageCommand commandToSend, byte[] targetMac, byte[] data = null)
        {
            // Default wait of one second per interface.
            return Write(commandToSend, targetMac, data, TimeSpan.FromSeconds(1));
        }

        public ProtocolResponse[] Write(MessageCommand commandToSend, TimeSpan period)
        {
            // Broadcast to all members with no payload.
            return Write(commandToSend, null, null, period);
        }
        /// <summary>
        /// Has nothing to release, because Write creates and disposes its sockets within each call.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
