// Stand-in for the instrument (a device): the command channel (TCP 9000), as the driver's BBPDriver/BBPCommandDriver talk to it,
// and the terminal (TCP 9001), as SeaConfig's TerminalWindow talks to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Nmea;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.InstrumentStandIn
{
    public partial class StandInInstrument
    {
        private readonly ValueTable table;
        private BBPMode mode = BBPMode.CommandMode;
        private bool confirm;
        private string lastError = "No error";
        private TimeSpan clockOffset;
        private bool plain;

        // the instrument's clock: the host's, moved by SETCLOCK
        private DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
        }

        /// <summary>
        /// The identity, firmware and board revisions, beam count and recorder sizes are fixed
        /// values here, set once and not read from any hardware.
        /// </summary>
        private void SetIdentity()
        {
            table.Set("GETHW", "BOOT", (ushort)1008);
            table.Set("GETHW", "FW", (ushort)2217);
            table.Set("GETHW", "FWMINOR", (ushort)7);
            table.Set("GETHW", "FPGA", (ushort)999);
            foreach (var board in new[] { "DIGITAL", "INTERFACE", "ANALOG", "ANALOG2", "SENSOR" })
                table.Set("GETHW", board, "REV A");
            table.Set("BOARDSENSGET", "AV", (ushort)23);
            table.Set("BOARDSENSGET", "NB", (byte)5);
            table.Set("BOARDSENSGET", "HF", 500);
            table.Set("ID", "SN", 101234u);
            table.Set("ID", "STR", "Signature500");
            table.Set("RECSTAT", "SS", 512);
            table.Set("RECSTAT", "CS", 32768);
            table.Set("RECSTAT", "FC", 1900000);
            table.Set("RECSTAT", "TC", 1950000);
            table.Set("RECSTAT", "VS", 63897600);
            table.Set("LOADNVOL", "FC", 0);
            table.Set("READABSPRESSURE", "VAL", 10.1325);
        }

        // A reply line as the instrument frames it: $PNOR,<content>*HH CRLF; a plain command (typed in the terminal) gets plain lines
        private string Frame(string content)
        {
            return (plain ? content : (BBPDefines.NmeaId + content).ToNmeaWoEol(true)) + BBPDefines.Eol;
        }

        private string Ok
        {
            get { return Frame(BBPDefines.OkStr); }
        }

        private void ServeCommands(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            Write(stream, "\r\nUsername: ");
            var user = reader.ReadLine();
            Write(stream, "Password: ");
            var pass = reader.ReadLine();
            if (user != Username || pass != password)
            {
                Write(stream, "\r\nLogin failed\r\n");
                return;
            }
            Write(stream, "\r\nCalsatra Command Interface\r\n");
            string line;
            while (running && (line = reader.ReadLine()) != null)
            {
                byte[] reply;
                lock (sync) reply = Execute(line);
                if (reply != null)
                    stream.Write(reply, 0, reply.Length);
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private byte[] Execute(string line)
        {
            plain = false;
            if (line.Contains("K1W%!Q"))
            {
                // break: confirm first when measuring or deployed (the driver then sends MC)
                confirm = mode != BBPMode.CommandMode;
                return Encoding.ASCII.GetBytes(Frame(confirm ? BBPDefines.ConfirmStr : BBPDefines.OkStr));
            }
            if (line.StartsWith("BBPWAKEUP"))
                return Encoding.ASCII.GetBytes(Ok);
            if (line.Trim().Length == 0)
                return null;
            plain = !line.StartsWith("$");
            if (!plain && !line.IsValidChecksumOnNmea())
                return Error("Checksum error");
            try
            {
                return Command(plain ? line.Trim() : line.GetInnerNmeaContent(BBPDefines.NmeaId));
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        private byte[] Error(string message)
        {
            lastError = message;
            return Encoding.ASCII.GetBytes(Frame(BBPDefines.ErrorStr));
        }

        private byte[] Command(string content)
        {
            var args = Arguments(content);
            var name = args[0].Key;
            var reply = new StringBuilder();
            switch (name)
            {
                case "MC":
                case "RM":
                    Log("Measurement stopped");
                    mode = BBPMode.CommandMode;
                    confirm = false;
                    break;
                case "START":
                    Log("Measurement started");
                    mode = BBPMode.MeasurementMode;
                    break;
                case "DEPLOY":
                    var time = DateTime.ParseExact(Value(args, "TIME").Trim('"'), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    Log("Deployment started " + Value(args, "TIME"));
                    mode = BBPMode.DeploymentMode;
                    reply.Append(Frame("DEPLOY," + (int)Math.Max(0, (time - Clock).TotalSeconds)));
                    break;
                case "INQ":
                    reply.Append(Frame("INQ," + (confirm ? (int)BBPState.ConfirmationMode : mode == BBPMode.CommandMode ? (int)BBPState.CommandMode : (int)BBPState.MeasurementMode)));
                    break;
                case "GETERROR":
                case "GETERRORSTR":
                    reply.Append(Frame(name + ",\"" + lastError + "\""));
                    break;
                case "SETDEFAULT":
                    table.Reset("LOADNVOL", "ID");
                    break;
                case "SETCLOCK":
                    var clock = new[] { "YEAR", "MONTH", "DAY", "HOUR", "MINUTE", "SECOND" }.Select(x => int.Parse(Value(args, x))).ToArray();
                    clockOffset = new DateTime(clock[0], clock[1], clock[2], clock[3], clock[4], clock[5]) - DateTime.Now;
                    break;
                case "ERASE":
                case "FORMAT":
                    foreach (var entry in new DirectoryInfo(Recorder).GetFileSystemInfos())
                    {
                        if (entry is DirectoryInfo folder)
                            folder.Delete(true);
                        else
                            entry.Delete();
                    }
                    break;
                case "SAVELOG":
                    // the log into the recorder under the file name given (the driver then fetches it over FTP); one log serves every NAME
                    File.WriteAllBytes(Path.Combine(Recorder, Path.GetFileName(Value(args, "FN").Trim('"'))), LogBytes());
                    break;
                case "ADDLICENSE":
                    // the stand-in cannot check a key: every key is refused
                    return Error("License key not valid");
                case "ADDLOG":
                    Log(Value(args, "MSG").Trim('"'));
                    break;
                case "ADDLINE":
                    using (var file = new FileStream(Path.Combine(Recorder, Path.GetFileName(Value(args, "FN").Trim('"'))), FileMode.Append))
                    {
                        var bytes = Convert.FromBase64String(Value(args, "DATA").Trim('"'));
                        file.Write(bytes, 0, bytes.Length);
                    }
                    break;
                case "LISTLICENSE":
                    // The same two licenses are listed whatever was sent before, since ADDLICENSE
                    // refuses every key.
                    reply.Append(Frame("LISTLICENSE,KEY=\"STANDIN-AVG\",DESC=\"Average mode\",TYPE=" + (int)License.AverageMode));
                    reply.Append(Frame("LISTLICENSE,KEY=\"STANDIN-BURST\",DESC=\"Burst mode\",TYPE=" + (int)License.BurstMode));
                    break;
                case "BEAMCFGLIST":
                    reply.Append(string.Concat(BeamLines()));
                    break;
                case "PRINTLOG":
                    lock (log) reply.Append(string.Concat(log.Select(Frame)));
                    break;
                case "GETALL":
                    foreach (var token in new[] { "ID", "GETHW", "BOARDSENSGET", "GETPLAN", "GETAVG", "GETBURST", "GETUSER", "GETINST" })
                        reply.Append(Frame(table.Answer(token, new string[0])));
                    reply.Append(string.Concat(BeamLines()));
                    break;
                case "LISTFILES":
                    foreach (var file in new DirectoryInfo(Recorder).GetFiles().OrderBy(x => x.Name))
                        reply.Append(Frame(Value(args, "OPT") == null ? file.Name : string.Format(CultureInfo.InvariantCulture,
                            "-rw-r--r-- 1 root {0} {1:MMM dd HH:mm yyyy} {2}", file.Length, file.LastWriteTime, file.Name)));
                    break;
                case "DOWNLOAD":
                    return Download(Value(args, "FN").Trim('"'), int.Parse(Value(args, "SA")), int.Parse(Value(args, "LEN")));
                default:
                    if (name == "GETSTATE")
                    {
                        table.Set(name, "MODE", !confirm ? mode : mode == BBPMode.DeploymentMode ? BBPMode.ConfirmationDeploymentMode : BBPMode.ConfirmationMeasurementMode);
                        table.Set(name, "CURRTIME", Clock);
                        // The wake-up reason is always Break here, whatever happened before.
                        table.Set(name, "WAKEUP", BBPWakeupReason.Break);
                    }
                    if (name == "GETCLOCK")
                    {
                        var now = Clock;
                        foreach (var part in new[] { ("YEAR", now.Year), ("MONTH", now.Month), ("DAY", now.Day), ("HOUR", now.Hour), ("MINUTE", now.Minute), ("SECOND", now.Second) })
                            table.Set(name, part.Item1, part.Item2);
                    }
                    if (table.Contains(name) || name.StartsWith("GET") || name.EndsWith("GET"))
                    {
                        // a GET: the token and the asked keys
                        reply.Append(Frame(table.Answer(name, args.Skip(1).Select(x => x.Key).ToList())));
                        break;
                    }
                    var idx = char.IsDigit(name[name.Length - 1]) ? name[name.Length - 1] - '0' : 0;
                    var target = table.TokenOfSet(idx > 0 ? name.Substring(0, name.Length - 1) : name, idx);
                    if (target != null)
                        foreach (var arg in args.Skip(1).Where(x => x.Value != null))
                            table.Entry(target)[arg.Key] = arg.Value;
                    break;
            }
            return Encoding.ASCII.GetBytes(reply.Append(Ok).ToString());
        }

        private IEnumerable<string> BeamLines()
        {
            var beams = int.Parse(table.Get("BOARDSENSGET", "NB"));
            // The beam geometry is fixed and only the count comes from NB. Beams 1 to 4 tilt 25
            // degrees with PHI 0, -90, -180 and -270, and beam 5 gets THETA=0, PHI=0. For example,
            // beam 3 gives THETA=25, PHI=-180.
            for (var beam = 1; beam <= beams; beam++)
                yield return Frame(string.Format(CultureInfo.InvariantCulture, "BEAMCFGLIST,BEAM={0},THETA={1},PHI={2},FREQ=500,BW=0,BRD=0,HWBEAM={0},ZNOM=3.5,DIA=0.03",
                    beam, beam == 5 ? 0 : 25, beam == 5 ? 0 : (beam - 1) * -90));
        }

        // DOWNLOAD,FN,SA,LEN,CRC=1: <n> CRLF, n bytes, <crc16-xmodem> CRLF, OK
        private byte[] Download(string fileName, int offset, int length)
        {
            var content = File.ReadAllBytes(Path.Combine(Recorder, Path.GetFileName(fileName)));
            var part = content.Skip(offset).Take(length).ToArray();
            return Encoding.ASCII.GetBytes(part.Length + "\r\n").Concat(part)
                .Concat(Encoding.ASCII.GetBytes(CRC.CRC16_XMODEM(part) + "\r\n" + Ok)).ToArray();
        }

        private static string Value(List<KeyValuePair<string, string>> args, string key)
        {
            return args.Skip(1).Where(x => x.Key == key).Select(x => x.Value).FirstOrDefault();
        }

        // NAME,KEY=VALUE,KEY... split at the commas outside quotes; a key without '=' has no value
        private static List<KeyValuePair<string, string>> Arguments(string content)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in content)
            {
                if (c == '"')
                    quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            tokens.Add(current.ToString());
            return tokens.Select(t =>
            {
                var eq = t.IndexOf('=');
                return eq < 0 ? new KeyValuePair<string, string>(t, null) : new KeyValuePair<string, string>(t.Substring(0, eq), t.Substring(eq + 1));
            }).ToList();
        }
    }
}
