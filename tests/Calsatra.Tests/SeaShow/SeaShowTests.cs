/*
 * Exercises parts of the SeaShow program without its windows: licence keys, the directional wave
 * spectrum, loading and exporting data files, the startup page, demo mode, the log page and the
 * currents surface. Each data test calls NewDataFolder, which licenses a serial and points the
 * global PathManager.Paths at a new subfolder. The test then writes files built from ConfigChunks
 * and Record chunks for DataLoader to read. Appending more chunks and calling Update mimics an
 * instrument that is still writing. Licences go to the one file set up by the static constructor,
 * so a key added by one test stays until some test removes it.
 */
namespace Calsatra.Tests.SeaShow
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Metadata;
    using System.Reflection.Metadata.Ecma335;
    using System.Reflection.PortableExecutable;
    using System.Resources;
    using System.Security.Cryptography;
    using System.Text;
    using Calsatra.Convert.Pd;
    using Calsatra.DataModels.Pd;
    using Calsatra.SeaShow.GUI;
    using Calsatra.SeaShow.GUI.Charts;
    using Calsatra.SeaShow.GUI.Export;
    using Calsatra.SeaShow.GUI.ViewModels;
    using Calsatra.Spectrum;
    using Calsatra.WPFTools;
    using Xunit;
    using PdConfig = Calsatra.Core.Data.Pd.Models.PdConfig;

    // LicenseChecker keeps its keys in a static list: every test of this part runs in this one class, on a
    // licence file of its own.
    public class SeaShowTests
    {
        /// <summary>
        /// One folder serves the whole test run, and each data test makes its own subfolder inside
        /// it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "seashow-tests-" + Guid.NewGuid().ToString("N"));

        static SeaShowTests()
        {
            Directory.CreateDirectory(Folder);
            // The licence file is set before any LicenseChecker call, so the file read back by the
            // licence test lies in this folder.
            PathManager.LicenseFile = Path.Combine(Folder, "licenses.txt");
        }

        [Fact]
        public void LicenseCheckerAcceptsItsOwnKeysRefusesWrongOnesAndWavesNeedThePlusPKey()
        {
            string name, key, wavesName, wavesKey;
            // The bool selects the plain key or the wave-processing key; the wave-processing key's
            // name gets "+P" appended.
            LicenseChecker.GenerateKey("WPR 1234", false, out name, out key);
            LicenseChecker.GenerateKey("WPR 1234", true, out wavesName, out wavesKey);

            // the key is the MD5 of the reversed upper-case name, in upper-case hex
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes("4321 RPW"))), key);
            Assert.Equal("WPR 1234+P", wavesName);

            // Flips only the first hex digit: a key that starts with 0 gets 1, and any other key
            // gets 0, so the result differs from the right key in exactly one character.
            string wrongKey = (key[0] == '0' ? "1" : "0") + key.Substring(1);
            Assert.False(LicenseChecker.AddLicense(name, wrongKey));
            // A valid key under another serial is refused as well, because each key is tied to its
            // name.
            Assert.False(LicenseChecker.AddLicense("WPR 9999", key));
            Assert.True(LicenseChecker.AddLicense(name, key));
            // Adding the same pair a second time returns false.
            Assert.False(LicenseChecker.AddLicense(name, key));

            Assert.False(LicenseChecker.IsDemo());
            Assert.True(LicenseChecker.CheckSerial("WPR 1234"));
            Assert.False(LicenseChecker.CheckSerial("WPR 9999"));
            // The plain key opens the serial's data but does not grant wave processing.
            Assert.False(LicenseChecker.HasWaveProcessingLicense("WPR 1234"));

            Assert.True(LicenseChecker.AddLicense(wavesName, wavesKey));
            Assert.True(LicenseChecker.HasWaveProcessingLicense("WPR 1234"));

            // the "+P" key alone also opens the data of its serial
            LicenseChecker.GenerateKey("WPR 5678", true, out wavesName, out wavesKey);
            Assert.True(LicenseChecker.AddLicense(wavesName, wavesKey));
            Assert.True(LicenseChecker.CheckSerial("WPR 5678"));

            // the licence file holds the pairs as "name" "key" lines, read back by Parse
            var pairs = LicenseChecker.Parse(File.ReadAllText(PathManager.LicenseFilePath));
            Assert.Contains(pairs, p => p.Name == "WPR 1234" && p.License == key);

            // Licences are removed by key; once the +P key is gone, serial 5678 has no licence
            // left.
            Assert.True(LicenseChecker.RemoveLicense(wavesKey));
            Assert.False(LicenseChecker.CheckSerial("WPR 5678"));
        }

        [Fact]
        public void SpectrumCalculatorPeaksAtTheDirectionOfTheFourierCoefficients()
        {
            // a narrow spread around the mathematical angle 30 degrees (compass 60 degrees)
            double theta = 30 * Math.PI / 180, r1 = 0.8, r2 = 0.6;
            // All three frequencies get the same coefficients: first harmonic r1 at theta and
            // second harmonic r2 at 2 theta. So every column of the spectrum should peak in the
            // same row.
            var fcoef = new WaveFourierCoefData
            {
                A1 = Enumerable.Repeat(r1 * Math.Cos(theta), 3).ToArray(),
                B1 = Enumerable.Repeat(r1 * Math.Sin(theta), 3).ToArray(),
                A2 = Enumerable.Repeat(r2 * Math.Cos(2 * theta), 3).ToArray(),
                B2 = Enumerable.Repeat(r2 * Math.Sin(2 * theta), 3).ToArray()
            };
            var energy = new WaveSpectrumData { Energy = new[] { 0.5, 2.0, 1.0 } };

            // 72 direction rows, each covering 5 degrees of the circle.
            var calculator = new SpectrumCalculator(72);
            double[,] s = calculator.CalculateSpectrum(fcoef, energy);
            Assert.Equal(72, s.GetLength(0));
            Assert.Equal(3, s.GetLength(1));

            for (int f = 0; f < 3; f++)
            {
                // Finds the row holding the largest value in column f.
                int peak = Enumerable.Range(0, 72).OrderByDescending(d => s[d, f]).First();
                Assert.Equal(12, peak); // row 12 of 72 = 60 degrees
            }

            // The normalized values keep the energy ratio: column 1, with energy 2.0, peaks at
            // 1.0, and column 2, with energy 1.0, peaks at 0.5.
            s = calculator.Normalize();
            Assert.Equal(1.0, s[12, 1], 9);
            Assert.Equal(0.5, s[12, 2], 9);
        }
    
        /// <summary>
        /// Base time for every record written by the data tests.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2021, 3, 15, 12, 0, 0);

        [Fact]
        public void DataLoaderReadsTheFolderAndRefusesAnInstrumentWithoutLicence()
        {
            string folder = NewDataFolder("WPR 4242");
            // The first file is configured for the licensed serial; the second file belongs to a
            // serial with no licence.
            Write(folder, "data_0000.wpr", ConfigChunks("WPR 4242"), Record(T0, 10.5), Record(T0.AddMinutes(10), 11.25));
            Write(folder, "data_0001.wpr", ConfigChunks("WPR 0001"), Record(T0.AddMinutes(20), 12.0));

            var loader = new DataLoader(folder);
            var refused = new List<string>();
            string file = null;
            // LicenseError reports the refused serial through BoadId.
            loader.LicenseError += (s, e) => refused.Add(e.BoadId);
            loader.DataFileChanged += (s, e) => file = e.NewFile;
            loader.Load();

            // Only WPR 0001 is refused, because NewDataFolder licensed WPR 4242.
            Assert.Equal(new[] { "WPR 0001" }, refused);
            // The last file read is still reported as the current file, even though its data was
            // refused.
            Assert.Equal(Path.Combine(folder, "data_0001.wpr"), file);
            // The serial number and configuration remain those of the licensed file.
            Assert.Equal("WPR 4242", loader.SerialNumber);
            Assert.Equal(2, loader.InstrumentConfiguration.GetNCells());

            // Over the whole time range only the two records of the licensed file come back; the
            // refused file's record at T0 plus 20 minutes is absent.
            var sensors = loader.GetSeries<SensorData>(DateTime.MinValue, DateTime.MaxValue).ToList();
            Assert.Equal(new[] { T0, T0.AddMinutes(10) }, sensors.Select(x => x.Timestamp));
            Assert.Equal(new double?[] { 10.5, 11.25 }, sensors.Select(x => x.Temperature));

            // The window from T0 plus 5 minutes to T0 plus 15 minutes holds only the record at T0
            // plus 10.
            var profile = Assert.Single(loader.GetSeries<ProfileData>(T0.AddMinutes(5), T0.AddMinutes(15)));
            Assert.Equal(new[] { 0.1, -0.2, 0.3, 0.4, 0.5, -0.6 }, profile.Velocity);
            Assert.Equal(PdCoordinateSystem.ENU, profile.OriginalCoordinateSystem);
        }

        [Fact]
        public void SensorExporterWritesTheDataThatArrivesAfterTheStart()
        {
            string folder = NewDataFolder("WPR 4343");
            string file = Path.Combine(folder, "data_0000.wpr");
            Write(folder, "data_0000.wpr", ConfigChunks("WPR 4343"), Record(T0, 10.5));

            var loader = new DataLoader(folder);
            // The exporter only needs to subscribe to the loader, so the test keeps no reference
            // to it.
            new SensorExporter(loader);
            loader.Load();
            // After the first load there is no export file, so the record already present at the
            // start is not exported.
            Assert.False(File.Exists(PathManager.Paths.SensorExportPath));

            // the instrument appends to its file; a chunk cut at the end of a read completes on the next one
            byte[] next = Record(T0.AddMinutes(10), 11.25).Concat(Record(T0.AddMinutes(20), 12)).ToArray();
            // Only the first 150 of the appended bytes are written before the first Update; the
            // rest follows before the second one.
            using (var fs = new FileStream(file, FileMode.Append))
                fs.Write(next, 0, 150);
            loader.Update();
            using (var fs = new FileStream(file, FileMode.Append))
                fs.Write(next, 150, next.Length - 150);
            loader.Update();

            string[] lines = File.ReadAllLines(PathManager.Paths.SensorExportPath);
            // There is one line per record that arrived after the start; the lines differ only in
            // time and temperature, printed as 11.25 and 12.00.
            Assert.Equal(new[]
            {
                "03 15 2021 12 10 00 00000000 00000000  12.5 1500.5 123.5  -4.5   2.5   0.000  11.25     0     0",
                "03 15 2021 12 20 00 00000000 00000000  12.5 1500.5 123.5  -4.5   2.5   0.000  12.00     0     0"
            }, lines);
            // single.sen in the Export folder holds only the newest line, followed by CRLF.
            Assert.Equal(lines[1] + "\r\n", File.ReadAllText(Path.Combine(folder, "Export", "single.sen")));
        }

        [Fact]
        public void AppsStartupUriNamesAPageOfTheProgramsCompiledResources()
        {
            Assembly program = typeof(PathManager).Assembly;
            var names = new List<string>();
            // The program's compiled WPF resources sit in the manifest resource named after the
            // assembly plus .g.resources, and each entry key is a resource path.
            using (var reader = new ResourceReader(program.GetManifestResourceStream(program.GetName().Name + ".g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                    names.Add((string)entry.Key);
            }

            // WPF resolves a relative StartupUri against App's own BAML (App.xaml's location), or against the
            // application root when App has none; the page is its BAML, named in lower case
            const string App = "src/App.xaml";
            var root = new Uri("http://application/");
            // Example: if src/app.baml is present and StartupUri is Page.xaml, the target resolves
            // to src/Page.xaml; if it is absent, the target resolves to Page.xaml at the root.
            Uri appBase = names.Contains(Path.ChangeExtension(App, ".baml").ToLowerInvariant()) ? new Uri(root, App) : root;
            string target = new Uri(appBase, StartupUri(program)).AbsolutePath.TrimStart('/');
            // The target, with its extension changed to .baml and lower-cased, must be one of the
            // resource keys.
            Assert.Contains(Path.ChangeExtension(target, ".baml").ToLowerInvariant(), names);
        }

        // the string App.InitializeComponent sets StartupUri from (its first ldstr), read from the program's IL
        private static string StartupUri(Assembly program)
        {
            using (var pe = new PEReader(File.OpenRead(program.Location)))
            {
                MetadataReader md = pe.GetMetadataReader();
                // Single throws unless exactly one type is named App, so an ambiguous or missing
                // App fails the test.
                TypeDefinition app = md.TypeDefinitions.Select(md.GetTypeDefinition).Single(t => md.GetString(t.Name) == "App");
                MethodDefinition init = app.GetMethods().Select(md.GetMethodDefinition).Single(m => md.GetString(m.Name) == "InitializeComponent");
                byte[] il = pe.GetMethodBody(init.RelativeVirtualAddress).GetILBytes();
                // 0x72 is the ldstr opcode; its first occurrence in the method's IL bytes is taken
                // as that instruction.
                int ldstr = Array.IndexOf(il, (byte)0x72);
                // The four bytes after ldstr form a metadata token. Masking off its top byte
                // leaves the offset into the user-string heap, and that offset is read back as the
                // string.
                return md.GetUserString(MetadataTokens.UserStringHandle(BitConverter.ToInt32(il, ldstr + 1) & 0xFFFFFF));
            }
        }

        [Fact]
        public void WithoutLicenceTheDemoStartShowsTheDemoDataShippedBesideTheProgram()
        {
            LicenseChecker.IsDemo();
            // ToList takes a snapshot, so removing licences does not change the sequence being
            // looped over.
            foreach (var pair in LicenseChecker.Licenses.ToList())
                LicenseChecker.RemoveLicense(pair.License);
            // Once every licence has been removed, IsDemo returns true.
            Assert.True(LicenseChecker.IsDemo());

            // as MainWindow starts in demo mode
            PathManager.Paths = new PathManager(PathManager.DemoFolderPath);
            var loader = new DataLoader(PathManager.DemoFolderPath) { Demo = true };
            loader.Load();

            // The loader's current file is the demo file named by the replaced global paths.
            Assert.Equal(PathManager.Paths.DemoFilePath, loader.CurrentFile);
            Assert.Equal("DEMO", loader.SerialNumber);

            // the pages' time span ends at the demo data: the last day holds all of it
            DateTime from, to;
            // The period ends at loader.Now; every record of the demo data falls within that last
            // day.
            TimeSpanSelector.GetPeriod(TimeSpanType.LastDay, loader.Now, out from, out to);
            var profiles = loader.GetSeries<ProfileData>(from, to).ToList();
            // The demo data holds six profiles, six sensor records, and one wave record with its
            // coefficients and spectrum.
            Assert.Equal(6, profiles.Count);
            Assert.Equal(6, loader.GetSeries<SensorData>(from, to).Count());
            Assert.Equal(1.25, Assert.Single(loader.GetSeries<WaveData>(from, to)).Hm0);
            Assert.Single(loader.GetSeries<WaveFourierCoefData>(from, to));
            Assert.Single(loader.GetSeries<WaveSpectrumData>(from, to));

            // the Currents page's surface has a column for the newest profile only before the span's end
            Assert.True(profiles.Last().Timestamp < to);

            // and the Documentation page's link opens the page shipped beside the program
            Assert.Contains("Content-Type: text/html", File.ReadAllText(PathManager.DocFilePath));
        }

        [Fact]
        public void TheLogPageShowsTheFirstLinesLoggedBeforeItListened()
        {
            // as MainWindow: the appender joins the program's log, the start is logged, then the Log page is made
            var repository = log4net.LogManager.CreateRepository(Guid.NewGuid().ToString("N"));
            var appender = new LogEventAppender();
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(repository, appender);
            log4net.LogManager.GetLogger(repository.Name, "Calsatra.SeaShow.GUI.MainWindow").Info("SeaShow started on \"data\"");
            log4net.LogManager.GetLogger(repository.Name, "Calsatra.SeaShow.GUI.DataLoader").Warn("No data file");

            var page = new LogViewModel(appender);
            // Events are listed newest first: the warning, logged second, heads the list, and both
            // events were logged before the page existed.
            Assert.Equal(new[] { "No data file", "SeaShow started on \"data\"" }, page.Events.Select(e => e.Message));
            // Events[1] is the older event, which came from the MainWindow logger.
            Assert.Equal("Calsatra.SeaShow.GUI.MainWindow", page.Events[1].LogSource);
        }

        [Fact]
        public void TheCurrentsAtTheSelectedPointFollowANewProfile()
        {
            string folder = NewDataFolder("WPR 4545");
            Write(folder, "data_0000.wpr", ConfigChunks("WPR 4545"), Record(T0, 10.5));
            var loader = new DataLoader(folder);
            loader.Load();

            // as CurrentsViewModel.Reload and Compose, then the X-Z / Z-Y lists of the point selected at the second cell
            var surface = new CurrentSurface(loader);
            // One hour on each side of T0 takes in the single record.
            surface.LoadProfileData(T0.AddHours(-1), T0.AddHours(1), false);
            surface.Compose(CurrentData.VelocityEast);
            // Points at the middle of the second cell: with 1 m cells this is YRange.Min plus 1.5
            // m.
            double secondCell = surface.YRange.Min + 1.5 * loader.InstrumentConfiguration.GetCellSize();
            // XZ point keys are timestamps, and so far there is only the profile at T0.
            Assert.Equal(new[] { T0 }, surface.GetDataPointsOnXZ(secondCell).Select(p => (DateTime)p.Key));
            // There is no profile at T0 plus 10 minutes yet, so the ZY list is empty.
            Assert.Empty(surface.GetDataPointsOnZY(T0.AddMinutes(10)));

            // the instrument writes the next profile; the page reloads the same surface
            using (var fs = new FileStream(Path.Combine(folder, "data_0000.wpr"), FileMode.Append))
                fs.Write(Record(T0.AddMinutes(10), 11.25, new[] { 0.7, -0.9, 0.3, 0.4, 0.5, -0.6 }));
            loader.Update();
            surface.LoadProfileData(T0.AddHours(-1), T0.AddHours(1), false);
            surface.Compose(CurrentData.VelocityEast);
            // At the second cell the XZ list now holds -0.2 from the T0 profile and -0.9 from the
            // new one, after rounding to three decimals.
            Assert.Equal(new[] { -0.2, -0.9 }, surface.GetDataPointsOnXZ(secondCell).Select(p => Math.Round(p.Value, 3)));
            // The ZY keys at T0 plus 10 minutes are that profile's east values for cells one and
            // two, 0.7 and then -0.9, which are the first two entries of its velocity array.
            Assert.Equal(new[] { 0.7, -0.9 }, surface.GetDataPointsOnZY(T0.AddMinutes(10)).Select(p => Math.Round((double)p.Key, 3)));
        }

        /// <summary>
        /// Licenses the serial, creates a fresh subfolder with its export folder, and replaces the
        /// global PathManager.Paths with paths for that subfolder. Later exports and the loader use
        /// these paths, so every test must call this before building its loader.
        /// </summary>
        private static string NewDataFolder(string serial)
        {
            string name, key;
            LicenseChecker.GenerateKey(serial, false, out name, out key);
            LicenseChecker.AddLicense(name, key);

            string folder = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
            PathManager.Paths = new PathManager(folder);
            Directory.CreateDirectory(PathManager.Paths.ExportFolderPath);
            return folder;
        }

        private static void Write(string folder, string file, params byte[][] chunks)
        {
            // Joins the chunks in order into a single file, replacing any existing file of that
            // name.
            File.WriteAllBytes(Path.Combine(folder, file), chunks.SelectMany(c => c).ToArray());
        }

        // hardware, head and user configuration of a 3-beam 600 kHz instrument with 2 cells of 1 m in ENU
        private static byte[] ConfigChunks(string serial)
        {
            var config = new PdConfig();
            Encoding.ASCII.GetBytes(serial).CopyTo(config.GetHardwareConfig(), 4); // serial number
            config.GetUserConfig()[18] = 3;                                         // beams
            BitConverter.GetBytes((ushort)600).CopyTo(config.GetHeadConfig(), 6);   // 600 kHz
            config.SetNCells(2);
            config.SetCellSize(1f);
            config.SetMeasurementInterval(600);                                     // a profile every 10 minutes
            config.Update();
            // The three configuration blocks are joined in the order hardware, head, user.
            return config.GetHardwareConfig().Concat(config.GetHeadConfig()).Concat(config.GetUserConfig()).ToArray();
        }

        private static byte[] Record(DateTime time, double temperature, double[] velocity = null)
        {
            // Every sensor field except timestamp and temperature is fixed, which is why the
            // exported lines differ only in those fields.
            var sensor = new SensorData
            {
                Timestamp = time, Error = 0, Status = 0, Analog = new ushort?[2], Battery = 12.5, SoundSpeed = 1500.5,
                Heading = 123.5, Pitch = -4.5, Roll = 2.5, Temperature = temperature
            };
            // Six velocities and amplitudes cover 3 beams times 2 cells; without a velocity
            // argument, every record carries the same default profile.
            var profile = new ProfileData
            {
                NBeams = 3, NCells = 2, Velocity = velocity ?? new[] { 0.1, -0.2, 0.3, 0.4, 0.5, -0.6 }, Amplitude = new byte[] { 1, 2, 3, 4, 5, 6 }
            };
            // The sensor data and profile are serialized together into one record chunk.
            return PdSerializer.SerilizeAsAWAC(sensor, profile);
        }
    }
}
