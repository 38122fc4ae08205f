namespace Calsatra.Tests.Driver
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Calsatra.Driver.AD2CP.BBP;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Parser.Command;
    using Calsatra.Driver.Link;
    using Xunit;

    [Collection("Driver.Helper")]
    public class NmeaFramingTests
    {
        /// <summary>
        /// Builds the line "$PNOR,content*XX\r\n", where XX is the XOR of every character after the
        /// '$' in two uppercase hex digits. A checksum argument replaces XX, which is how a wrong
        /// checksum is forced.
        /// </summary>
        private static string Nmea(string content, string checksum = null)
        {
            var inner = "PNOR," + content;
            var sum = inner.Aggregate(0, (acc, c) => acc ^ c);
            return "$" + inner + "*" + (checksum ?? sum.ToString("X2")) + "\r\n";
        }

        // An instrument on 127.0.0.1 that reads one command line and answers with the given lines.
        private static string Exchange(Action<ILinkSession> driver, params string[] reply)
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The instrument side accepts one client and reads one line, which ReadLine
                // returns without its CR LF. It writes all reply lines at once and returns the
                // line it read.
                var instrument = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var line = new StreamReader(stream, Encoding.ASCII).ReadLine();
                        var bytes = Encoding.ASCII.GetBytes(string.Concat(reply));
                        stream.Write(bytes, 0, bytes.Length);
                        return line;
                    }
                });

                var link = new TcpLink(new IPEndPoint(IPAddress.Loopback, port));
                try
                {
                    // The driver action runs inside one session, and the link is disposed even if
                    // the action throws.
                    using (var session = link.Connect())
                    {
                        driver(session);
                    }
                }
                finally
                {
                    link.Dispose();
                }
                // Result waits for the instrument task and rethrows any failure it had, wrapped in
                // an AggregateException.
                return instrument.Result;
            }
            finally
            {
                // The listener is stopped even when the exchange fails, which frees its port.
                listener.Stop();
            }
        }

        [Fact]
        public void Command_IsFramedWithItsChecksum()
        {
            var protocol = new BBPProtocol(SyntaxType.NmeaChecksum);
            Assert.Equal(Nmea("GETCLOCK"), protocol.Cmd2Str(CommandBuilder.Cmd("GETCLOCK")));
            Assert.Equal("$PNOR,GETCLOCK\r\n", new BBPProtocol(SyntaxType.Nmea).Cmd2Str(CommandBuilder.Cmd("GETCLOCK")));
            // the break is sent raw
            Assert.Equal("K1W%!Q\r\n", protocol.Cmd2Str(CommandBuilder.Break()));
        }

        [Fact]
        public void GetReply_OverTcp_FillsTheObject_AndAWrongChecksumIsRefused()
        {
            // The static Helper versions are set before the protocol is used. The collection
            // attribute keeps other tests from changing them at the same time.
            Helper.FirmwareVersion = new Version("2213.0");
            Helper.SecVersion = new Version("0.0");
            var protocol = new BBPProtocol(SyntaxType.NmeaChecksum) { ReadTimeout = TimeSpan.FromSeconds(5) };

            var id = new BBPId();
            // The instrument answers with the ID line and then OK.
            var sent = Exchange(s => protocol.Write(s, CommandBuilder.Get(id)),
                Nmea("ID,SN=100123,STR=\"Signature500\""), Nmea("OK"));
            // TrimEnd is needed because the instrument side read the line without its CR LF.
            Assert.Equal(Nmea("ID,SN,STR").TrimEnd(), sent);
            Assert.Equal((uint)100123, id.SerialNumber);
            Assert.Equal("Signature500", id.InstrumentName);

            var other = new BBPId();
            // A forced checksum of 00 makes the reply invalid, so Write throws.
            Assert.Throws<BBPException>(() => Exchange(s => protocol.Write(s, CommandBuilder.Get(other)),
                Nmea("ID,SN=100124,STR=\"Signature500\"", "00"), Nmea("OK")));
            // The rejected reply leaves the object unfilled, so its serial number stays 0.
            Assert.Equal((uint)0, other.SerialNumber);

            // an ERROR reply to a SET becomes a BBPException as well
            Assert.Throws<BBPException>(() => Exchange(s => protocol.Write(s, CommandBuilder.Set(new BBPIdSet { SerialNumber = 1 })),
                Nmea("ERROR")));
        }
    }
}
