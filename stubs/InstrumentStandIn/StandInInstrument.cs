// Stand-in for the instrument (a device): listens on the address it is given, on the driver's fixed ports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.SEC;

namespace Calsatra.InstrumentStandIn
{
    /// <summary>
    /// A plain stand-in for a Signature500 instrument, so that the driver (Calsatra.Driver's Instrument) and SeaConfig run
    /// against it: TCP 9000 command channel (login, $PNOR framed commands), TCP 9001 the terminal (the same session, plain
    /// commands answered plain), TCP 9002 binary AD2CP average records while a test measurement runs, TCP 9003 SEC messages
    /// (the driver's Commands and SECDataModelExtension), FTP on 21 over the recorder folder (Debian's python3-pyftpdlib as a
    /// child process) and HTTP on 80 for the support file. Start and Stop it in-process or run the program.
    /// </summary>
    public partial class StandInInstrument : IDisposable
    {
        public const int CommandPort = 9000;
        public const int TerminalPort = 9001;
        public const int DataPort = 9002;
        public const int SecPort = 9003;
        public const int FtpPort = 21;
        public const int HttpPort = 80;
        public const string Username = "calsatra";

        private readonly IPAddress address;
        private readonly string password;
        private readonly object sync = new object();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly List<Stream> dataStreams = new List<Stream>();
        private readonly List<string> log = new List<string>();
        private Process ftp;
        private FileStream machineLock;
        private volatile bool running;

        private readonly BoardInfo board = new BoardInfo { FwVersion = "2.5.1", FwRepoVersion = "2717", MacAddr = new byte[] { 2, 0, 0, 0, 0, 1 } };
        private readonly SECConfiguration network;
        private int fileOffset;
        private FileStream upload;

        /// <summary>The recorder folder, served over FTP and by LISTFILES/DOWNLOAD.</summary>
        public string Recorder { get; private set; }

        public StandInInstrument(IPAddress address, string recorder, string password = "")
        {
            this.address = address;
            this.password = password ?? "";
            Recorder = Directory.CreateDirectory(recorder).FullName;
            network = new SECConfiguration { IPv4Addr = BitConverter.ToUInt32(address.GetAddressBytes(), 0), IPv4Netmask = 0x000000FF, HostName = "StandIn" };
            table = new ValueTable(Path.Combine(AppContext.BaseDirectory, "Settings", "limits.txt"), "Signature500,500,2217.7,500,NARROW,False");
            SetIdentity();
            table.KeepAsDefaults();
            Log("Power on");
        }

        /// <summary>
        /// Starts listening. The ports are fixed, so one stand-in runs on a machine at a time: Start waits up to
        /// five minutes for a lock file that the running one holds (test runs of several checkouts may overlap).
        /// </summary>
        public void Start()
        {
            var until = DateTime.Now.AddMinutes(5);
            while (machineLock == null)
            {
                try { machineLock = new FileStream(Path.Combine(Path.GetTempPath(), "calsatra-instrument-standin.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (DateTime.Now < until) { Thread.Sleep(200); }
            }
            running = true;
            Listen(CommandPort, ServeCommands);
            Listen(TerminalPort, ServeCommands);
            Listen(DataPort, client => { lock (sync) dataStreams.Add(client.GetStream()); });
            Listen(SecPort, ServeSec);
            Listen(HttpPort, ServeHttp);
            new Thread(StreamData) { IsBackground = true, Name = "StandIn data" }.Start();
            StartFtp();
        }

        public void Stop()
        {
            running = false;
            lock (sync)
            {
                listeners.ForEach(x => x.Stop());
                clients.ForEach(x => x.Close());
                listeners.Clear();
                clients.Clear();
                dataStreams.Clear();
                upload?.Dispose();
            }
            if (ftp != null && !ftp.HasExited)
            {
                ftp.Kill();
                ftp.WaitForExit(5000);
            }
            machineLock?.Dispose();
            machineLock = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen(int port, Action<TcpClient> serve)
        {
            var listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            lock (sync) listeners.Add(listener);
            new Thread(() =>
            {
                while (running)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    lock (sync) clients.Add(client);
                    new Thread(() =>
                    {
                        try { serve(client); }
                        catch (Exception) { }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "StandIn " + port }.Start();
        }

        private byte[] LogBytes()
        {
            lock (log) return Encoding.ASCII.GetBytes(string.Join("\n", log) + "\n");
        }

        private void Log(string message)
        {
            lock (log) log.Add(Clock.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture) + " : " + message);
        }

        #region Data (TCP 9002)

        private void StreamData()
        {
            while (running)
            {
                Thread.Sleep(500);
                byte[] record = null;
                lock (sync)
                {
                    if (mode == BBPMode.MeasurementMode && !confirm)
                        record = AverageRecord();
                    if (record == null)
                        continue;
                    foreach (var stream in dataStreams.ToList())
                    {
                        try { stream.Write(record, 0, record.Length); }
                        catch (Exception) { dataStreams.Remove(stream); }
                    }
                }
            }
        }

        /// <summary>One average record (AD2CP 0x16, made with Calsatra.Core's serializer) in the present GETAVG configuration.</summary>
        public byte[] AverageRecord()
        {
            int nb, nc;
            float cs, bd;
            if (!int.TryParse(table.Get("GETAVG", "NB"), out nb) || nb < 1) nb = 4;
            if (!int.TryParse(table.Get("GETAVG", "NC"), out nc) || nc < 1) nc = 20;
            if (!float.TryParse(table.Get("GETAVG", "CS"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cs)) cs = 2;
            if (!float.TryParse(table.Get("GETAVG", "BD"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bd)) bd = 0.5f;
            var now = DateTime.Now;
            var profile = new ProfileData { NBeams = nb, NCells = nc, Timestamp = now, CellSize = cs, BlankingDistance = bd, AmbiguityVelocity = 2.5f };
            profile.InitBeamCell(true, true, true, false, false, false, false, true, false);
            for (var i = 0; i < nb * nc; i++)
            {
                profile.Velocity[i] = 0.2f * (float)Math.Sin(now.Second / 10.0 + i);
                profile.Amplitude[i] = (byte)(80 - i % nc);
                profile.Correlation[i] = (byte)(95 - i % nc);
            }
            var sensor = new SensorData { Heading = now.Second * 6f, Pitch = 1.5f, Roll = -0.5f, Pressure = 20.3f, Temperature = 8.5f, SoundSpeed = 1480f, Battery = 15.1f, Acceleration = new DataVector<float>(0f, 0f, 1f) };
            return new AvgData { SensorData = sensor, ProfileData = profile }.SerializeV3().RawBytes;
        }

        #endregion

        #region SEC (TCP 9003)

        private void ServeSec(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new BinaryReader(stream);
            while (running)
            {
                var head = reader.ReadBytes(CommandHeader.SizeOfPacket);
                if (head.Length < CommandHeader.SizeOfPacket)
                    return;
                var header = new CommandHeader();
                header.Deserialize(head);
                var data = reader.ReadBytes(header.DataSize);
                if (data.Length < header.DataSize)
                    return;
                byte[] reply;
                if (header.Sync != CommandHeader.SyncByte
                    || header.HeaderChecksum != CalsatraChecksum.CalculateCalsatraChecksum(head, 0, CommandHeader.SizeOfPacket - 2).GetValueOrDefault()
                    || header.DataChecksum != data.CalculateCalsatraChecksum().GetValueOrDefault())
                    reply = SecFrame(Response.Error, Encoding.ASCII.GetBytes("Checksum error"));
                else
                    lock (sync) reply = Sec(header.Id, data);
                if (reply != null)
                    stream.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Sec(ushort id, byte[] data)
        {
            switch (id)
            {
                case Commands.CommandGetBoardinfo:
                    return SecFrame(Response.Success, board.Serialize());
                case Commands.CommandGetNetworkcfg:
                    return SecFrame(Response.Success, network.Serialize());
                case Commands.CommandSetNetworkcfg:
                    network.Deserialize(data);
                    return SecFrame(Response.Success, new byte[0]);
                case Commands.CommandGetAllcfg:
                    return SecFrame(Response.Success, board.Serialize().Concat(network.Serialize()).ToArray());
                case Commands.CommandGetPtpstatus:
                    return SecFrame(Response.Success, new PTPStatus().Serialize());
                case Commands.CommandGetFile:
                    // u8 start position (1 from the beginning) + path; the log in parts, an Error reply at its end
                    var text = LogBytes();
                    if (data.Length > 0 && data[0] == 1)
                        fileOffset = 0;
                    if (fileOffset >= text.Length)
                        return SecFrame(Response.Error, Encoding.ASCII.GetBytes("End of file"));
                    var part = text.Skip(fileOffset).Take(4096).ToArray();
                    fileOffset += part.Length;
                    return SecFrame(Response.Success, part);
                case Commands.CommandUpgrade:
                    // u16 meta: 1 start, 3 buffer, 2 end, 4 status; the upgrade is done at once
                    if (data.Length >= 2 && BitConverter.ToUInt16(data, 0) == 4)
                        return SecFrame(Response.Success, new BundeFwUpgradeStatus { BbpStatus = new FwUpgradeStatus { Progress = 100, Message = "CALSATRA AS" } }.Serialize());
                    return SecFrame(Response.Success, new byte[0]);
                case Commands.CommandLoadDisk:
                    // u8 meta: 1 start with the file name, 0 data, 0 alone ends; the file goes to the recorder
                    if (data.Length > 0 && data[0] == 1)
                    {
                        upload?.Dispose();
                        upload = File.Create(Path.Combine(Recorder, Path.GetFileName(Encoding.ASCII.GetString(data, 1, data.Length - 1))));
                    }
                    else if (data.Length > 1)
                        upload?.Write(data, 1, data.Length - 1);
                    else
                    {
                        upload?.Dispose();
                        upload = null;
                    }
                    return SecFrame(Response.Success, new byte[0]);
                case Commands.CommandReset:
                    return null;
                default:
                    return SecFrame(Response.Error, Encoding.ASCII.GetBytes("Unknown command"));
            }
        }

        /// <summary>A SEC message: CommandHeader {A5, 10, id, size, data checksum, header checksum} + data.</summary>
        private static byte[] SecFrame(Response id, byte[] data)
        {
            var header = new CommandHeader((ushort)id, (ushort)data.Length) { DataChecksum = data.CalculateCalsatraChecksum().GetValueOrDefault() };
            header.HeaderChecksum = CalsatraChecksum.CalculateCalsatraChecksum(header.Serialize(), 0, CommandHeader.SizeOfPacket - 2).GetValueOrDefault();
            return header.Serialize().Concat(data).ToArray();
        }

        #endregion

        #region HTTP (TCP 80)

        // GET /cgi-bin/cgi_getSupport: the support file, a .tar.gz holding the log under each name the driver saves it
        private void ServeHttp(TcpClient client)
        {
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = reader.ReadLine() ?? "";
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                var found = request.StartsWith("GET /cgi-bin/cgi_getSupport ");
                var body = found ? SupportFile() : new byte[0];
                var head = (found ? "HTTP/1.1 200 OK\r\nContent-Type: application/gzip" : "HTTP/1.1 404 Not Found")
                    + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
            }
        }

        private byte[] SupportFile()
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            using (var tar = new TarWriter(gzip))
            {
                foreach (var name in new[] { LogType.Instrument, LogType.Deployment, LogType.System }.Select(x => x.GetStringValue() + ".log"))
                    tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(LogBytes()) });
            }
            return output.ToArray();
        }

        #endregion

        #region FTP (TCP 21)

        // pyftpdlib with one user whose password may be empty (its command line asks for a non-empty one);
        // it ends when the stand-in's process is gone
        private const string FtpScript =
            "import os, sys, threading, time\n" +
            "parent = os.getppid()\n" +
            "def watch():\n" +
            "    while os.getppid() == parent: time.sleep(1)\n" +
            "    os._exit(0)\n" +
            "threading.Thread(target=watch, daemon=True).start()\n" +
            "from pyftpdlib.authorizers import DummyAuthorizer\n" +
            "from pyftpdlib.handlers import FTPHandler\n" +
            "from pyftpdlib.servers import FTPServer\n" +
            "a = DummyAuthorizer()\n" +
            "a.add_user(sys.argv[4], sys.argv[5], sys.argv[3], perm='elradfmwMT')\n" +
            "FTPHandler.authorizer = a\n" +
            "FTPServer((sys.argv[1], int(sys.argv[2])), FTPHandler).serve_forever()\n";

        private void StartFtp()
        {
            var start = new ProcessStartInfo("/usr/bin/python3") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { "-c", FtpScript, address.ToString(), FtpPort.ToString(), Recorder, Username, password })
                start.ArgumentList.Add(arg);
            ftp = Process.Start(start);
            ftp.ErrorDataReceived += (s, e) => { };
            ftp.OutputDataReceived += (s, e) => { };
            ftp.BeginErrorReadLine();
            ftp.BeginOutputReadLine();
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient(address.ToString(), FtpPort)) return; }
                catch (SocketException)
                {
                    if (ftp.HasExited)
                        break;
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The FTP server (python3-pyftpdlib) did not start on " + address + ":" + FtpPort);
        }

        #endregion
    }
}
