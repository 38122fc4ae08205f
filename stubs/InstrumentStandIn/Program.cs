// Stand-in for the instrument (a device): the console program. dotnet run --project stubs/InstrumentStandIn [--password PW] [--recorder FOLDER]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Calsatra.InstrumentStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(x => x != name).Skip(1).FirstOrDefault();
            var recorder = Option("--recorder") ?? Path.Combine(Path.GetTempPath(), "calsatra-standin-recorder");
            var standIn = new StandInInstrument(IPAddress.Loopback, recorder, Option("--password") ?? "");
            if (!Directory.EnumerateFiles(standIn.Recorder).Any())
                File.WriteAllBytes(Path.Combine(standIn.Recorder, "S101234A001_StandIn.ad2cp"), Enumerable.Range(0, 10).SelectMany(x => standIn.AverageRecord()).ToArray());

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => standIn.Stop();
            standIn.Start();
            Console.WriteLine("Instrument stand-in (Signature500) on {0}: commands {1}, terminal {2}, data {3}, SEC {4}, FTP {5} over {6}, HTTP {7}. Ctrl+C stops it.",
                IPAddress.Loopback, StandInInstrument.CommandPort, StandInInstrument.TerminalPort, StandInInstrument.DataPort, StandInInstrument.SecPort,
                StandInInstrument.FtpPort, standIn.Recorder, StandInInstrument.HttpPort);
            stop.Wait();
            standIn.Stop();
            return 0;
        }
    }
}
