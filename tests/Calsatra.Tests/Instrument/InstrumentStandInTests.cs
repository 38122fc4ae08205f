namespace Calsatra.Tests.Instruments
{
    using System;
    using System.Collections.Concurrent;
    using System.Formats.Tar;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading;
    using Calsatra.Core.Data.Models;
    using Calsatra.Driver.AD2CP.BBP;
    using Calsatra.Driver.AD2CP.Common;
    using Calsatra.Driver.AD2CP.Instrument;
    using Calsatra.Driver.AD2CP.Parser.Command;
    using Calsatra.Driver.Driver.Instrument;
    using Calsatra.Driver.Link;
    using Calsatra.InstrumentStandIn;
    using Calsatra.SeaConfig.Core;
    using Calsatra.SeaConfig.Core.DeployWizardModel;
    using Calsatra.SeaConfig.Core.Service;
    using Retlang.Fibers;
    using Xunit;
    using Instrument = Calsatra.Driver.AD2CP.Instrument.impl.Instrument;

    // The driver's Instrument against the instrument stand-in on 127.0.0.1. The stand-in holds the driver's fixed ports and
    // Connect needs the global Helper.FirmwareVersion (SeaConfig sets its bundled firmware before connecting): one collection.
    [Collection("Driver.Helper")]
    public class InstrumentStandInTests : IDisposable
    {
        /// <summary>
        /// Only the path is made here. The tests write into this folder after StartStandIn, and the
        /// recursive delete in Dispose throws if the folder does not exist.
        /// </summary>
        private readonly string recorder = Path.Combine(Path.GetTempPath(), "calsatra-standin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The local folder is created as soon as the instance is, and it receives saved and
        /// downloaded files.
        /// </summary>
        private readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calsatra-local-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// This stays null until StartStandIn runs, which is why Dispose uses the null-conditional
        /// call.
        /// </summary>
        private StandInInstrument standIn;

        private void StartStandIn(string password = "")
        {
            Helper.FirmwareVersion = new Version("2217.7");
            Helper.SecVersion = new Version("0.0");
            standIn = new StandInInstrument(IPAddress.Loopback, recorder, password);
            standIn.Start();
        }

        /// <summary>
        /// Returns a connected Instrument that the caller must dispose. Connect reads the
        /// instrument's configuration using the global Helper versions set in StartStandIn.
        /// </summary>
        private static Instrument Connect(string password = "")
        {
            var instrument = new Instrument(IPAddress.Loopback);
            instrument.SetCredentials("calsatra", password);
            instrument.Connect();
            return instrument;
        }

        public void Dispose()
        {
            standIn?.Stop();
            Directory.Delete(recorder, true);
            Directory.Delete(local, true);
        }

        [Fact]
        public void ConnectReadsHardwareLimitsLicencesAndTheActiveConfiguration()
        {
            StartStandIn();
            using (var instrument = Connect())
            {
                var info = instrument.Configuration.BBPInfo;
                // FWMINOR is only asked once the SEC board info gave a SEC version of at least 2707
                Assert.Equal(new Version("2717.0"), Helper.SecVersion);
                Assert.Equal((2217, 7), (info.Hardware.FWVersion, info.Hardware.FWVersionMinor));
                Assert.Equal((500, (byte)5, "Signature500", 101234u), (info.Sensors.Frequency, info.Sensors.MaxBeams, info.Id.InstrumentName, info.Id.SerialNumber));
                // Five beam configurations: four tilted 25° and a fifth at 0°.
                Assert.Equal(new[] { 25.0, 25, 25, 25, 0 }, info.BeamConfigurations.Select(b => b.Theta));
                Assert.Equal("StandIn", instrument.GetNickName());
                // The licences come in this order, average mode then burst mode.
                Assert.Equal(new[] { (ushort)License.AverageMode, (ushort)License.BurstMode }, instrument.Licenses.Select(x => x.Feature));

                Assert.Equal("([1;65535])", instrument.DeploymentLimits.PlanLimits[0].ProfileInterval);
                // Each key is shown as frequency, bandwidth and multiplexor joined by spaces.
                Assert.Equal(new[] { "500 NARROW False", "500 BROAD False" },
                             instrument.GetDeployConfigLimitKey().Select(k => k.Frequency + " " + k.Bandwidth + " " + k.Multiplexor));

                var cfg = instrument.GetDefaultConfig();
                // The default configuration reports a profile interval of 600, 20 cells and 4
                // beams.
                Assert.Equal((600, 20, 4), (cfg.PlanConfig[0].ProfileInterval, cfg.ProfileConfig[0].NCells, cfg.ProfileConfig[0].NBeams));
                Assert.Contains("GETHW,BOOT=1008,FW=2217,FWMINOR=7", instrument.GetAllStr());
            }
        }

        [Fact]
        public void ADeploymentFileIsWrittenToTheInstrumentAndStarted()
        {
            StartStandIn();
            // The same service both saves the deployment to a local file and loads it back, so the
            // file format round trip is covered before anything reaches the instrument.
            var service = new DeployFileService(new CoreContext());
            var file = Path.Combine(local, "North1.deploy");
            using (var instrument = Connect())
            {
                var cfg = instrument.GetDefaultConfig();
                cfg.PlanConfig[0].Filename = "North1";
                cfg.PlanConfig[0].ProfileInterval = 300;
                // The deployment is tagged with the instrument's identity built from its
                // configuration, then loaded back from the file.
                service.SaveToFile(new AppBasedDeployConfig { DeploymentConfig = cfg, InstrumentId = InstrumentId.BuildFrom(instrument.Configuration) }, file);
                var deployment = service.LoadFromFile<AppBasedDeployConfig>(file);

                // Result blocks until the asynchronous save to the instrument is done.
                Assert.True(service.SaveToInstrumentAsync(instrument, deployment, deployment.ExtDeploymentConfig, null).Result);
                // The start is set two minutes ahead. The returned delay must lie between 60 and
                // 120 seconds, leaving room for time spent in between.
                var delay = instrument.StartDeployment(DateTime.Now.AddMinutes(2), deployment.DeploymentConfig, deployment.ExtDeploymentConfig);

                Assert.InRange(delay.TotalSeconds, 60, 120);
                Assert.True(instrument.Deployed);
                // The deploy file read back from the instrument keeps the 300 interval set above.
                Assert.Equal(300, service.LoadFromInstrument<AppBasedDeployConfig>(instrument, "North1.deploy").DeploymentConfig.PlanConfig[0].ProfileInterval);
            }
            // A new connection must still find the instrument deployed.
            using (var instrument = Connect())
            {
                // the break is answered CONFIRM while deployed; Stop confirms with MC
                Assert.True(instrument.Deployed);
                instrument.Stop();
                Assert.Equal(InstrumentState.CommandMode, instrument.GetInstrumentState());
                // The plan on the instrument shows MIAVG=300 and FN="North1", the values set in
                // the deployment.
                Assert.Contains("GETPLAN,MIAVG=300", instrument.GetAllStr());
                Assert.Contains("FN=\"North1\"", instrument.GetAllStr());
            }
        }

        [Fact]
        public void ATestMeasurementDeliversDecodedAverageRecordsUntilStopped()
        {
            StartStandIn();
            // Records arrive on the fiber thread, so a BlockingCollection lets the test thread
            // wait for them.
            var records = new BlockingCollection<AvgData>();
            // The using order disposes the instrument before the fiber that delivers its records.
            using (var fiber = new PoolFiber())
            using (var instrument = Connect())
            {
                fiber.Start();
                instrument.AvgDataChannel.Subscribe(fiber, records.Add);
                var cfg = instrument.GetDefaultConfig();
                instrument.StartDeploymentTest(cfg);

                // Each record is awaited for up to 10 seconds.
                Assert.True(records.TryTake(out var first, 10000));
                Assert.True(records.TryTake(out var second, 10000));
                // The ushort casts are there so the tuple's types match those of the
                // configuration's cell and beam counts.
                Assert.Equal((cfg.ProfileConfig[0].NCells, cfg.ProfileConfig[0].NBeams), ((ushort)first.ProfileData.NCells, (ushort)first.ProfileData.NBeams));
                // The second record must carry a later timestamp than the first.
                Assert.True(second.ProfileData.Timestamp > first.ProfileData.Timestamp);

                // After Stop the instrument is neither deployed nor measuring, and is back in
                // command mode.
                instrument.Stop();
                Assert.False(instrument.Deployed);
                Assert.Equal(InstrumentState.CommandMode, instrument.GetInstrumentState());
            }
        }

        [Fact]
        public void RecorderFilesAreListedAndDownloadedAndTheSecLogIsReadToItsEnd()
        {
            StartStandIn();
            // 2500 bytes whose values wrap at 256 through the byte cast.
            var content = Enumerable.Range(0, 2500).Select(i => (byte)(i * 13)).ToArray();
            File.WriteAllBytes(Path.Combine(recorder, "S101234A002.ad2cp"), content);
            using (var instrument = Connect())
            {
                var file = Assert.Single(instrument.GetFiles());
                Assert.Equal(("S101234A002.ad2cp", content.Length), (file.Name, (int)file.Size));
                // First the file is fetched over FTP.
                Assert.True(instrument.DownloadFile(Path.Combine(local, "ftp.ad2cp"), file.Name));
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(local, "ftp.ad2cp")));

                // over the command channel: DOWNLOAD in CRC16-checked parts of 1024 bytes
                instrument.DownloadAsyncSerial(file.Name, Path.Combine(local, "bbp.ad2cp"), CancellationToken.None, new Progress<FileProgress>()).Wait();
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(local, "bbp.ad2cp")));

                // the SEC log comes in parts until the SEC answers Error at its end
                instrument.DownloadLog(LogType.Sec, Path.Combine(local, "sec.log"));
                Assert.Contains("Power on", File.ReadAllText(Path.Combine(local, "sec.log")));
            }
        }

        [Fact]
        public void AnUploadedFileArrivesWholeAndEraseAndFormatEmptyTheRecorder()
        {
            StartStandIn();
            // two full SEC blocks of 4096 bytes and a short one
            var content = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7 + i / 256)).ToArray();
            File.WriteAllBytes(Path.Combine(local, "apps.zip"), content);
            using (var instrument = Connect())
            {
                Assert.True(instrument.UploadFileAsync(Path.Combine(local, "apps.zip"), CancellationToken.None, new Progress<UpgradeProgress>()).Result);
                // The upload lands in the recorder folder under its own name.
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(recorder, "apps.zip")));

                // The uploaded file is the only one listed, and after EraseRecorder none are
                // listed.
                Assert.Single(instrument.GetFiles());
                instrument.EraseRecorder();
                Assert.Empty(instrument.GetFiles());
                // A new file is written before formatting, so the format is seen to empty the
                // recorder too.
                File.WriteAllBytes(Path.Combine(recorder, "S101234A003.ad2cp"), content);
                instrument.FormatRecorder(true);
                Assert.Empty(instrument.GetFiles());
            }
        }

        [Fact]
        public void TheClockIsSetLogsAndTheSupportFileAreFetchedAndALicenceKeyIsRefused()
        {
            StartStandIn();
            using (var instrument = Connect())
            {
                var time = new DateTime(2031, 5, 6, 7, 8, 9);
                instrument.SetTime(time);
                // The clock read back must lie within five seconds of the time set.
                Assert.InRange(instrument.GetTime(), time, time.AddSeconds(5));

                // LogWindow: a comment into the deployment log, then the log saved on the recorder and fetched over FTP
                instrument.WriteLog(LogType.Deployment, "North mooring");
                instrument.DownloadLog(LogType.Deployment, Path.Combine(local, "deployment.log"));
                // The log entry carries the year from the clock just set, then the comment.
                Assert.Contains("2031 : North mooring", File.ReadAllText(Path.Combine(local, "deployment.log")));

                // the driver joins folder and name with a backslash (Windows)
                var support = local + "\\" + instrument.GetSupportFile(local);
                string first;
                // The support file is read as a gzip-compressed tar archive. Only its first entry
                // is taken, as name, a space, then content.
                using (var tar = new TarReader(new GZipStream(File.OpenRead(support), CompressionMode.Decompress)))
                {
                    var entry = tar.GetNextEntry();
                    first = entry.Name + " " + new StreamReader(entry.DataStream).ReadToEnd();
                }
                File.Delete(support);
                // The first entry is INST4321.log, and it holds the comment written to the
                // deployment log.
                Assert.StartsWith("INST4321.log ", first);
                Assert.Contains("North mooring", first);

                // LicenseWindow marks the key on an Error answer; the list stays as it was
                var refused = Assert.Throws<BBPException>(() => instrument.AddLicense("1234-5678-9ABC-DEF0"));
                Assert.Equal(CommandResult.Error, refused.Response);
                // The two licences read at Connect are unchanged.
                Assert.Equal(2, instrument.Licenses.Count);
            }
        }

        [Fact]
        public void TheTerminalLogsInOnItsPortAndAnswersCommands()
        {
            StartStandIn("secret");
            var shown = new StringBuilder();
            // The subscription adds text on the fiber thread, so reads and appends share a lock on
            // the builder.
            string Shown()
            {
                lock (shown) return shown.ToString();
            }
            // Polls up to 100 times at 100 ms, which is about 10 seconds. It returns whatever has
            // been shown even if the text never came, and the caller's assertion reports the
            // failure.
            string Wait(string expected)
            {
                for (var i = 0; i < 100 && !Shown().Contains(expected); i++)
                    Thread.Sleep(100);
                return Shown();
            }
            // as TerminalWindow.Init: the user name on "Username", the password on "Password", then what arrives is shown
            var server = new LinkServer(new TcpLink(new IPEndPoint(IPAddress.Loopback, StandInInstrument.TerminalPort), SessionManagementType.NoNesting));
            // Stays true until the password has been sent, so only prompts seen during login get
            // answers.
            var login = true;
            using (var fiber = new PoolFiber())
            using (server.InDataChannel.Subscribe(fiber, e =>
            {
                var text = Encoding.ASCII.GetString(e.Data);
                byte[] answer = null;
                // The user name prompt may appear anywhere in the received text, while the
                // password prompt must start it.
                if (login && text.Contains("Username"))
                    answer = Encoding.ASCII.GetBytes("calsatra\r\n");
                else if (login && text.StartsWith("Password"))
                {
                    answer = Encoding.ASCII.GetBytes("secret\r\n");
                    login = false;
                }
                // Answers to prompts are written back and not shown. Everything else is added to
                // the shown text.
                if (answer != null)
                    server.QueForWriting(answer, 0, answer.Length);
                else
                    lock (shown) shown.Append(text);
            }))
            {
                fiber.Start();
                server.Start();
                Assert.Contains("Command Interface", Wait("Command Interface"));

                var command = Encoding.ASCII.GetBytes("INQ\r\n");
                server.QueForWriting(command, 0, command.Length);
                // The shown text must end with the INQ reply line followed by OK.
                Assert.EndsWith("INQ,2\r\nOK\r\n", Wait("OK\r\n"));
                // The server is stopped before the subscription and the fiber are disposed.
                server.Stop();
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            StartStandIn("secret");
            using (var instrument = new Instrument(IPAddress.Loopback))
            {
                instrument.SetCredentials("calsatra", "wrong");
                // A wrong password makes Connect throw InvalidCredentialException and leaves the
                // instrument unconnected.
                Assert.Throws<InvalidCredentialException>(() => instrument.Connect());
                Assert.False(instrument.Connected);
            }
            // The right password then connects, and the empty recorder lists no files.
            using (var instrument = Connect("secret"))
                Assert.Empty(instrument.GetFiles());
        }
    }
}
