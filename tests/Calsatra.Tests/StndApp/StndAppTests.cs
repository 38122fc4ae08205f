/*
 * Tests the stand-alone program's helpers: the telltale parser that turns two code bytes into a
 * labelled dictionary, the ellipse and ellipsoid fits that recover a centre from synthetic points,
 * the startup path that installs the log file adapter and saves and reloads settings across a
 * simulated restart, and a wizard page whose label comes from resources. Two tests change
 * process-wide state (LogManager.Adapter, Settings.Default and the entry assembly) and restore it
 * in finally blocks, so later tests see the original values. The startup test works in its own
 * folder under the temp path and deletes it when done.
 */
namespace Calsatra.Tests.StndApp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Calsatra.Core.Common.Shapes;
    using Calsatra.SeaConfig.Core;
    using Calsatra.SeaConfig.Core.DeployWizardModel;
    using Calsatra.SeaConfig.StndApp;
    using Calsatra.SeaConfig.StndApp.Properties;
    using Calsatra.Windows.Calibrator;
    using global::Common.Logging;
    using Newtonsoft.Json;
    using Xunit;

    public class StndAppTests
    {
        [Fact]
        public void TelltaleParserDecodesTwoCodesAndMasksValuesBeyondAByte()
        {
            // Transmit ID 0xC3: id 0xC2 = message 2, depth OK (bit 6), up-looking (bit 7);
            // data 0xB6 = battery 22 (10 + 22 * 0.25 V), profile OK, tilt class 2.
            var first = TelltaleParser.ParseTelltale(0xC3, 0xB6);
            Assert.Equal(15.5, first["Battery Voltage"]);
            Assert.Equal("Up", first["Orientation"]);
            Assert.Equal("Yes", first["Depth OK"]);
            Assert.Equal("Yes", first["Profile OK"]);
            Assert.Equal("Tilt > 10° and ≤ 20°", first["Tilt Level"]);
            // The low bit of the first byte is dropped (0xC3 becomes 0xC2, 0x01 becomes 0) and the
            // top two bits are flags, which leaves message 2 and message 0.
            Assert.Equal(2, first["Message ID"]);

            // Transmit ID 0x01: id 0; data 0x03: battery 0, profile not OK, tilt class 3.
            var second = TelltaleParser.ParseTelltale(0x01, 0x03);
            // 0x03 shifted right by 3 gives battery step 0, so the voltage is the bare 10 V; bit 2
            // is clear, so the profile is not OK; the low two bits 11 give tilt class 3.
            Assert.Equal(10.0, second["Battery Voltage"]);
            Assert.Equal("Down", second["Orientation"]);
            Assert.Equal("No", second["Depth OK"]);
            Assert.Equal("No", second["Profile OK"]);
            Assert.Equal("Tilt > 20°", second["Tilt Level"]);
            Assert.Equal(0, second["Message ID"]);

            // The parser never refuses a code: bits beyond the two bytes are masked off.
            Assert.Equal(first, TelltaleParser.ParseTelltale(0x1C3, 0x7B6));
        }

        [Fact]
        public void EllipseAndEllipsoidFitsRecoverTheHardIronCentre()
        {
            // A fixed seed keeps the half-unit jitter, and so the fitted result, the same on every
            // run.
            var random = new Random(7);
            var points = new List<Point>();
            var attitudes = new List<Attitude>();
            double angle = 0.6;
            for (int i = 0; i < 72; i++)
            {
                // Points lie on an ellipse with semi-axes 420 and 310, rotated by 0.6 rad, centred
                // at (150, -90) and with z held at 20; each attitude's first value is the angle of
                // the unrotated point, in degrees.
                double t = 2 * Math.PI * i / 72, ex = 420 * Math.Cos(t), ey = 310 * Math.Sin(t);
                points.Add(new Point(150 + ex * Math.Cos(angle) - ey * Math.Sin(angle) + random.NextDouble() - 0.5,
                                     -90 + ex * Math.Sin(angle) + ey * Math.Cos(angle) + random.NextDouble() - 0.5, 20));
                attitudes.Add(new Attitude(Math.Atan2(ey, ex) * 180 / Math.PI, 0, 0));
            }

            var ellipse = new EllipseFit();
            Assert.True(ellipse.Fit(points, attitudes));
            // Zero decimal places: the sub-unit noise may shift the fitted centre, but not by a
            // whole unit.
            Assert.Equal(150, ellipse.Center[0], 0);
            Assert.Equal(-90, ellipse.Center[1], 0);
            // RotatedEllipse holds one column per input point.
            Assert.Equal(points.Count, ellipse.RotatedEllipse.GetLength(1));
            // Four points are too few for a fit, and Fit reports this by returning false rather
            // than throwing.
            Assert.False(new EllipseFit().Fit(points.Take(4).ToList(), attitudes.Take(4).ToList()));

            var sphere = new List<Point>();
            for (int i = 0; i < 300; i++)
            {
                // A uniform u in [-1, 1] with s = sqrt(1 - u²) spreads points evenly over a unit
                // sphere; the sphere is then stretched to axes 500, 450 and 400 and moved to (-60,
                // 35, 210), and because there is no noise both centre and radii come back to three
                // decimals.
                double u = random.NextDouble() * 2 - 1, phi = random.NextDouble() * 2 * Math.PI, s = Math.Sqrt(1 - u * u);
                sphere.Add(new Point(-60 + 500 * s * Math.Cos(phi), 35 + 450 * s * Math.Sin(phi), 210 + 400 * u));
            }
            var ellipsoid = new EllipsoidFit();
            // Fit's return value is not used; the results are read from the center and radii
            // arrays afterwards.
            ellipsoid.Fit(sphere);
            Assert.Equal(new[] { -60.0, 35.0, 210.0 }, ellipsoid.center.Select(c => Math.Round(c, 3)));
            Assert.Equal(new[] { 500.0, 450.0, 400.0 }, ellipsoid.radii.Select(r => Math.Round(r, 3)));
        }

        [Fact]
        public void StartWritesTheLogFileSetsTheHistoriesAndRestoresSavedSettingsInAFreshProcess()
        {
            // A unique folder per run means the first start finds no log file and no saved
            // settings.
            string folder = Path.Combine(Path.GetTempPath(), "stndapp-start-" + Guid.NewGuid().ToString("N"));
            // LogManager.Adapter is process-wide, so the original is kept here and put back in
            // finally.
            var adapter = LogManager.Adapter;
            try
            {
                // first start, as App.SetCoreContext and OnStartup: the context, its folders, the log file, no saved settings
                var context = CoreContext.GetDefault(AppContext.BaseDirectory, Path.Combine(folder, "app"), Path.Combine(folder, "user"));
                Directory.CreateDirectory(context.AppLogFolderPath);
                Directory.CreateDirectory(context.SettingsPath);
                LogManager.Adapter = new LogFileLoggerFactoryAdapter(context);
                string logFile = Path.Combine(context.AppLogFolderPath, LogFileLoggerFactoryAdapter.FileName);
                // Installing the adapter does not create the file; it appears only when the first
                // message is written.
                Assert.False(File.Exists(logFile));
                LogManager.GetLogger(typeof(StndAppTests)).Info("Connected to 127.0.0.1");
                // The expected line format is the level in brackets, two spaces, the logger's full
                // type name, a dash and the message.
                Assert.Contains("[INFO]  Calsatra.Tests.StndApp.StndAppTests - Connected to 127.0.0.1", File.ReadAllText(logFile));

                // Settings.Default is process-wide, and Reset brings back the defaults so that
                // values from earlier runs cannot leak in.
                Settings.Default.Reset();
                AppStartup.LoadSettings(context);
                Assert.Empty(context.ConnectionHistory);
                Assert.Empty(context.CommandHistory);
                // With nothing saved, LoadSettings leaves both histories empty and the port and
                // baud rate at their defaults.
                Assert.Equal(("COM1", "9600"), (context.SerialPort, context.BaudRate));

                // the user connects (over a serial port, as MenuItem_Connect_OnClick saves it), sends a command, switches
                // recording off and closes the program (MainWindow_OnClosing)
                context.ConnectionHistory.Add("127.0.0.1");
                context.CommandHistory.Add("GETCLOCKSTR");
                Settings.Default.SerialPort = "/dev/ttyUSB0";
                Settings.Default.BaudRate = "115200";
                Settings.Default.RecordData = false;
                Settings.Default.Save();
                // Save and then GetFromWpfSettings write the current settings into the context's
                // JSON file, which is what the restart reads back.
                SerializedSettings.GetFromWpfSettings(context.WpfSettingsFilePath);
                var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(context.WpfSettingsFilePath));
                // The installation-kind setting is left out of the file, so a restarted process
                // never takes it from there.
                Assert.False(saved.ContainsKey(nameof(Settings.IsStandAloneInstallation)));

                // a fresh process of a new version: its user settings are the defaults and none is loaded yet
                Settings.Default.Reset();
                // A new context over the same folders stands for the restarted process;
                // LoadSettings must copy the saved values into both the context and
                // Settings.Default.
                var restarted = CoreContext.GetDefault(AppContext.BaseDirectory, Path.Combine(folder, "app"), Path.Combine(folder, "user"));
                AppStartup.LoadSettings(restarted);
                Assert.False(restarted.RecordData);
                Assert.False(Settings.Default.RecordData);
                Assert.Equal(new[] { "127.0.0.1" }, restarted.ConnectionHistory.Cast<string>());
                Assert.Equal(new[] { "GETCLOCKSTR" }, restarted.CommandHistory.Cast<string>());
                Assert.Equal(("/dev/ttyUSB0", "115200"), (restarted.SerialPort, restarted.BaudRate));
            }
            finally
            {
                // Runs even when an assertion fails, and restores the adapter and the settings
                // before the folder and its log file are removed.
                LogManager.Adapter = adapter;
                Settings.Default.Reset();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WizardEchoSounderLabelResolvesInTheProgramsResources()
        {
            // LocalizationHelper looks keys up in the running program's resources: the tests, which carry SeaConfig's
            var entry = Assembly.GetEntryAssembly();
            // The entry assembly is process-wide; it is pointed at the test assembly for this
            // lookup and restored in finally.
            Assembly.SetEntryAssembly(typeof(StndAppTests).Assembly);
            try
            {
                // The smallest plan that builds the page: an instrument type and a single empty
                // application configuration.
                var plan = new AppBasedDeployConfig
                {
                    InstrumentId = new InstrumentId { InstrumentType = InstrumentType.Signature500 },
                    ApplicationConfig = new[] { new ApplicationConfig() }
                };
                // The constructor accepts nulls for what this label does not need, and the page is
                // disposed before the entry assembly is restored.
                using (var page = new ApplicationViewModel(null, plan, null, true, null))
                {
                    Assert.Equal("Burst with echo sounder", page.EchosounderAppName);
                }
            }
            finally
            {
                Assembly.SetEntryAssembly(entry);
            }
        }
    }
}
