/*
 * Runs each virtual instrument made from the vConfig files through connection and default-plan
 * set-up, and checks that a DVL firmware version turns one into a DVL that can start a deployment.
 * The constructor copies the files into a fresh temporary folder that discovery then scans, and
 * Dispose deletes that folder, so each test works on its own copy.
 */
namespace Calsatra.Tests.SeaConfigCore
{
    using System;
    using System.IO;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Parser.Command;
    using Calsatra.Driver.AD2CP.Validator;
    using Calsatra.SeaConfig.Core;
    using Calsatra.SeaConfig.Core.DeployWizardModel;
    using Calsatra.SeaConfig.Core.Model;
    using Calsatra.SeaConfig.Core.ViewModel;
    using Calsatra.SeaConfig.Core.VirtualModel;
    using Xunit;

    // The discovery window's Connect on a virtual instrument, then the main window's InitWithInstrument, without
    // their windows: the shipped vConfig files are the virtual instruments. Helper.FirmwareVersion is global.
    [Collection("Driver.Helper")]
    public class VirtualInstrumentTests : IDisposable
    {
        /// <summary>
        /// The folder name is unique per class instance, and xUnit makes a new instance for each
        /// test, so the two tests never share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "virtual-" + Guid.NewGuid().ToString("N"));
        private readonly string settings = Path.Combine(AppContext.BaseDirectory, "Settings");

        public VirtualInstrumentTests()
        {
            Directory.CreateDirectory(folder);
            // Only files whose names start with vConfig_ are copied, so discovery in this folder
            // finds the virtual instruments and nothing else from Settings.
            foreach (var file in Directory.GetFiles(settings, "vConfig_*"))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EachShippedVirtualInstrument_Connects_AndGivesADefaultPlanTheWizardAccepts()
        {
            var ruleManager = new RuleManager();
            // The limits file feeds the rule manager that ModelFactory.HasLimits later checks each
            // default plan against.
            ruleManager.LoadRule(new FileStream(Path.Combine(settings, "limits.txt"), FileMode.Open, FileAccess.Read));
            var tokens = new VirtualInstrumentDiscovery(folder).Discover();
            // There is one token per copied vConfig file, so this count fixes the number of
            // shipped virtual instruments at six.
            Assert.Equal(6, tokens.Count);
            foreach (var token in tokens)
            {
                // DiscoverInstrumentWindow.button_Connect_OnClick
                Helper.FirmwareVersion = token.FirmwareVersion;
                // GetInstrument is called only after the global firmware version has been set from
                // this token.
                var instrument = token.GetInstrument();
                instrument.SetCredentials("calsatra", "");
                instrument.Connect(false, true);
                var state = instrument.BbpStateEx;
                Assert.Equal(BBPMode.CommandMode, state.Mode);
                // The instrument clock may be at most one second ahead of now and at most a minute
                // behind.
                Assert.InRange((DateTime.Now - state.CurrentTime).TotalSeconds, -1, 60);
                Assert.False(instrument.Deployed);
                Assert.False(instrument.IsAnyDvl());
                Assert.Equal(token.FirmwareVersion, instrument.GetToken().FirmwareVersion);

                // MainWindow.InitWithInstrument: RegisterServices, the instrument panel; the wizard on this instrument
                var ad2cp = instrument.Configuration;
                var defaults = instrument.GetDefaultConfig();
                new DeploymenConfigExtension().Init(defaults, InstrumentId.GetType(ad2cp.BBPInfo.Id.InstrumentName));
                Assert.EndsWith(" kHz", new InstrumentInfoViewModel(instrument).Frequency);
                var modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cp), ruleManager);
                // The instrument name is the failure message, so a failing check names the virtual
                // instrument whose defaults break the limits.
                Assert.True(modelFactory.HasLimits(defaults), ad2cp.BBPInfo.Id.InstrumentName);
                // The default config has two plan entries, and its first profile has at least one
                // cell and at least one ping.
                Assert.Equal(2, defaults.PlanConfig.Length);
                Assert.True(defaults.ProfileConfig[0].NCells > 0 && defaults.ProfileConfig[0].NPings > 0);
            }
        }

        [Fact]
        public void AVirtualInstrumentWithDvlFirmware_IsADvl_AndDeployedAfterStartingADeployment()
        {
            // Takes the 500 kHz entry of the configs read from the copied folder; the firmware
            // version is changed only on this object in memory.
            var config = VirtualModelHelper.GetVInstrumentConfig(folder)[new VirtualInstrumentConfigKey { Frequency = 500 }];
            config.HardwareInfo.Hardware.FWVersion = 4045;
            var instrument = new VirualInstrumentToken(config).Connect();
            Assert.True(instrument.IsAnyDvl());     // the discovery window refuses it

            // Even a DVL starts a deployment with its default config; afterwards Deployed is set
            // and the state reports DeploymentMode.
            instrument.StartDeployment(DateTime.Now, instrument.GetDefaultConfig(), null);
            Assert.True(instrument.Deployed);
            Assert.Equal(BBPMode.DeploymentMode, instrument.BbpStateEx.Mode);
        }
    }
}
