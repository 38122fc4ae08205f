/*
 * Checks SEC messaging at three levels. Each data model round-trips through Serialize and
 * Deserialize at its fixed size, the chunk decoder resynchronises after stray bytes, and SECDriver
 * exchanges requests with a scripted TCP peer. Frame builds replies the way the SEC sends them.
 * The peer thread reads five requests in order, records each one and answers with a scripted
 * reply. The test then compares the recorded request ids and the written payload with the driver
 * calls it made.
 */
namespace Calsatra.Tests.Sec
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Calsatra.Core.Common;
    using Calsatra.Driver.AD2CP.Common;
    using Calsatra.Driver.AD2CP.SEC;
    using Calsatra.Driver.Link;
    using Xunit;

    public class SecMessageTests
    {
        [Fact]
        public void EachMessageSerializesAndDeserializesToTheSameValues()
        {
            var board = new BoardInfo { FwVersion = "1.9.2", FwRepoVersion = "2213.1", MacAddr = new byte[] { 0, 0x1E, 0xAC, 1, 2, 3 } };
            var boardBytes = board.Serialize();
            var board2 = new BoardInfo();
            board2.Deserialize(boardBytes);
            // The serialized length equals the size constant, so each message has a fixed layout
            // whatever its field contents.
            Assert.Equal(SECDataModelExtension.SizeOfBoardInfo, boardBytes.Length);
            Assert.Equal((board.FwVersion, board.FwRepoVersion), (board2.FwVersion, board2.FwRepoVersion));
            Assert.Equal(board.MacAddr, board2.MacAddr);

            var cfg = new SECConfiguration { IPv4Addr = 0x0100007F, IPv4Netmask = 0x00FFFFFF, HostName = "Sig1000 north", EnableTelnet = 1 };
            var cfgBytes = cfg.Serialize();
            var cfg2 = new SECConfiguration();
            cfg2.Deserialize(cfgBytes);
            Assert.Equal(SECDataModelExtension.SizeOfSECConfiguration, cfgBytes.Length);
            Assert.Equal((cfg.IPv4Addr, cfg.IPv4Netmask, cfg.HostName, cfg.EnableTelnet), (cfg2.IPv4Addr, cfg2.IPv4Netmask, cfg2.HostName, cfg2.EnableTelnet));

            var ptp = new PTPStatus { Enabled = 1, Synchronized = 1, MasterIPv4Addr = 0x0A01A8C0 };
            var ptpBytes = ptp.Serialize();
            var ptp2 = new PTPStatus();
            ptp2.Deserialize(ptpBytes);
            Assert.Equal(SECDataModelExtension.SizeOfPTPStatus, ptpBytes.Length);
            Assert.Equal((ptp.Enabled, ptp.Synchronized, ptp.MasterIPv4Addr), (ptp2.Enabled, ptp2.Synchronized, ptp2.MasterIPv4Addr));

            // The message has trailing spaces, and the check expects them to survive the round
            // trip.
            var upgrade = new BundeFwUpgradeStatus { BbpStatus = new FwUpgradeStatus { Progress = 100, Message = "CALSATRA AS     " } };
            var upgradeBytes = upgrade.Serialize();
            var upgrade2 = new BundeFwUpgradeStatus();
            upgrade2.Deserialize(upgradeBytes);
            Assert.Equal(SECDataModelExtension.SizeOfBundeFwUpgradeStatus, upgradeBytes.Length);
            Assert.Equal((100, "CALSATRA AS     "), (upgrade2.BbpStatus.Progress, upgrade2.BbpStatus.Message));
        }

        // A SEC frame as the SEC sends it: CommandHeader {A5, 10, id, size, data checksum, header checksum} + data.
        private static byte[] Frame(ushort id, byte[] data, bool badHeaderChecksum = false)
        {
            // The data checksum is set first, because the header checksum is computed over a
            // header that already contains it.
            var header = new CommandHeader(id, (ushort)data.Length) { DataChecksum = data.CalculateCalsatraChecksum().GetValueOrDefault() };
            // The checksum covers the serialized header except its last two bytes, which is where
            // the header checksum field is written.
            var checksum = CalsatraChecksum.CalculateCalsatraChecksum(header.Serialize(), 0, CommandHeader.SizeOfPacket - 2).Value;
            // Adding one produces a header checksum that cannot match, for the refused-frame case.
            header.HeaderChecksum = (ushort)(badHeaderChecksum ? checksum + 1 : checksum);
            return header.Serialize().Concat(data).ToArray();
        }

        [Fact]
        public void CommandDecoderSkipsAStraySyncByteBeforeAFrame()
        {
            var frame = Frame((ushort)Response.Success, new byte[] { 1, 2, 3 });
            // A sync byte followed by 0x00 looks like the start of a frame but is not one; the
            // decoder must drop these two bytes and find the real frame.
            var data = new byte[] { CommandHeader.SyncByte, 0x00 }.Concat(frame).ToArray();
            var decoder = new CommandChunkDecoder(1024);
            decoder.AppendData(data, 0, data.Length);

            var block = decoder.GetNextChunk();
            Assert.NotNull(block);
            // The returned chunk is exactly the frame, header plus data, without the two stray
            // bytes.
            Assert.Equal(frame, block.Data);
        }

        [Fact]
        public void SecDriverExchangesFramedMessagesAndRefusesABadHeaderChecksum()
        {
            var served = new SECConfiguration { IPv4Addr = 0x0100007F, IPv4Netmask = 0x00FFFFFF, HostName = "north", EnableTelnet = 0 };
            // Records each request's id and data as the peer reads them, for checks after the peer
            // thread ends.
            var requests = new BlockingCollection<(ushort Id, byte[] Data)>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var sec = new System.Threading.Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new BinaryReader(stream);
                    // Exactly five exchanges, matching the five driver calls below in the same
                    // order.
                    for (var n = 0; n < 5; n++)
                    {
                        var header = new CommandHeader();
                        // Reads the fixed-size header first, then exactly DataSize bytes of data.
                        header.Deserialize(reader.ReadBytes(CommandHeader.SizeOfPacket));
                        var data = reader.ReadBytes(header.DataSize);
                        requests.Add((header.Id, data));
                        byte[] reply;
                        // Replies in request order: board info, the served config, an empty
                        // success for the set, an Error response carrying "busy", and finally the
                        // config with a wrong header checksum.
                        if (n == 0) reply = Frame((ushort)Response.Success, new BoardInfo { FwVersion = "1.9", FwRepoVersion = "2213", MacAddr = new byte[6] { 1, 2, 3, 4, 5, 6 } }.Serialize());
                        else if (n == 1) reply = Frame((ushort)Response.Success, served.Serialize());
                        else if (n == 2) reply = Frame((ushort)Response.Success, new byte[0]);
                        else if (n == 3) reply = Frame((ushort)Response.Error, System.Text.Encoding.ASCII.GetBytes("busy"));
                        else reply = Frame((ushort)Response.Success, served.Serialize(), badHeaderChecksum: true);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }) { IsBackground = true };
            sec.Start();

            // Both drivers below share this one link.
            var link = new TcpLink(new IPEndPoint(IPAddress.Loopback, port), SessionManagementType.CrossThreadNested);
            using (var driver = new SECDriver(link, 10))
            using (link.Connect())
            {
                var board = driver.GetBoardInfo();
                Assert.Equal("2213", board.FwRepoVersion);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, board.MacAddr);

                var cfg = driver.GetNetworkConfig();
                Assert.Equal("north", cfg.HostName);
                cfg.EnableTelnet = 1;
                driver.SetNetworkConfig(cfg);

                // The Error reply's data text becomes the exception message.
                var ex = Assert.Throws<SECDriverException>(() => driver.GetPTPStatus());
                Assert.Equal("busy", ex.Message);
                // The fifth reply carries the bad header checksum; this second driver, built with
                // 1 instead of 10, ends in TimeoutException instead of returning a config.
                Assert.Throws<TimeoutException>(() => new SECDriver(link, 1).GetNetworkConfig());
            }
            // Waits at most five seconds for the peer thread, which is a background thread and so
            // cannot keep the process alive.
            sec.Join(5000);
            listener.Stop();

            var sent = requests.ToArray();
            Assert.Equal(new[] { Commands.CommandGetBoardinfo, Commands.CommandGetNetworkcfg, Commands.CommandSetNetworkcfg, Commands.CommandGetPtpstatus, Commands.CommandGetNetworkcfg },
                         sent.Select(x => x.Id).ToArray());
            var written = new SECConfiguration();
            // The third request carries SetNetworkConfig's payload: the host name and address are
            // as served, and only EnableTelnet has changed, to 1.
            written.Deserialize(sent[2].Data);
            Assert.Equal(("north", (byte)1, served.IPv4Addr), (written.HostName, written.EnableTelnet, written.IPv4Addr));
        }
    }
}
