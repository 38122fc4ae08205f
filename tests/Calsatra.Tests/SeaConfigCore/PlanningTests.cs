namespace Calsatra.Tests.SeaConfigCore
{
    using System;
    using System.IO;
    using System.Linq;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Instrument;
    using Calsatra.Driver.AD2CP.Validator;
    using Calsatra.SeaConfig.Core;
    using Calsatra.SeaConfig.Core.DeployWizardModel;
    using Calsatra.SeaConfig.Core.Service;
    using Calsatra.SeaConfig.Core.VirtualModel;
    using Calsatra.Windows.PerformanceEstimator;
    using Xunit;

    // The offline deployment wizard without its window: the shipped virtual instruments and limits, the model factory,
    // the processor and the view models the wizard makes. Helper.FirmwareVersion and the wizard mediator are global.
    [Collection("Driver.Helper")]
    public class PlanningTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "planning-" + Guid.NewGuid().ToString("N"));
        private readonly CoreContext context;
        private readonly RuleManager ruleManager = new RuleManager();
        private AD2CPConfiguration ad2cp;
        private ModelFactory modelFactory;
        private AppDeployConfigProcessor processor;

        public PlanningTests()
        {
            // as the program's start: the Settings shipped beside the program go to the application's settings folder
            context = CoreContext.GetDefault(AppContext.BaseDirectory, Path.Combine(folder, "app"), Path.Combine(folder, "user"));
            Directory.CreateDirectory(context.VirtualConfigFolderPath);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Settings")))
            {
                File.Copy(file, Path.Combine(context.AppSettingsFolderPath, Path.GetFileName(file)));
            }
            ruleManager.LoadRule(new FileStream(context.LimitsFilePath, FileMode.Open, FileAccess.Read));
        }

        public void Dispose()
        {
            processor?.Dispose();
            Directory.Delete(folder, true);
        }

        // DeploymentWizardWindow: the defined configuration of a family, the model factory, the default plan, processed
        private AppBasedDeployConfig NewPlan(int frequency)
        {
            var vConfig = VirtualModelHelper.GetVInstrumentConfig(context.VirtualConfigFolderPath)[new VirtualInstrumentConfigKey { Frequency = frequency }];
            ad2cp = new AD2CPConfiguration
            {
                BBPInfo = vConfig.HardwareInfo,
                BoardInfo = vConfig.BoardInfo,
                RecorderState = vConfig.RecorderState,
                SECConfiguration = vConfig.SECConfiguration,
                Licenses = vConfig.Licenses
            };
            modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cp), ruleManager);
            var plan = modelFactory.CreateDefaultApplicationDeployConfig(true);
            processor = new AppDeployConfigProcessor(ad2cp, plan, modelFactory);
            WizardViewModel.mediatorInstance.NotifyColleagues("ProcessDeployConfig", null, null);
            return plan;
        }

        [Fact]
        public void DefaultSignature1000AveragePlan_GivesDurationPowerMemoryAndPrecision()
        {
            var plan = NewPlan(1000);
            Assert.Equal(InstrumentType.Signature1000, plan.InstrumentId.InstrumentType);
            Assert.Equal(Application.Avg, plan.ApplicationConfig[0].Application);
            Assert.True(modelFactory.HasLimits(plan.DeploymentConfig));
            var profile = plan.DeploymentConfig.ProfileConfig[0];
            Assert.True(profile.NPings > 0 && profile.NCells > 0);

            // the wizard's profile page takes its ranges from the limits file
            var page = new ProfileViewModel(ad2cp, plan.DeploymentConfig.PlanConfig[0], profile, plan.DeploymentConfig.TmAvgConfig[0], null, null,
                plan.DeploymentConfigExtensions[0], plan.ApplicationConfig[0], modelFactory.Get(Application.Avg, 0), ProfileMode.RegularSingle, false, context);
            Assert.Equal(0.2f, page.CellSize.Min);
            Assert.Equal(4f, page.CellSize.Max);
            page.Dispose();

            var total = new ToltalConseqVM(plan, ad2cp);
            var mode = new ProfileConsqVM(ad2cp, plan, 0);
            total.AddModeConseqVM(mode);
            var estimator = PerformanceEstimator.With(ad2cp.BBPInfo, plan.DeploymentConfig, plan.BatteryCombo.Voltage, plan.AhrsInstalled, true);
            Assert.Equal(estimator.GetDurationBy(plan.BatteryCombo.Volume), total.EstimatedLength);
            Assert.InRange(total.EstimatedLength, 1, 10000);
            Assert.InRange(total.EnergyConsumption, 0.001, plan.BatteryCombo.Volume);
            Assert.Equal(estimator.GetMemoryUsageAvg(0, 30 * 24f), total.MemoryUsage, 3);
            Assert.True(total.MemoryUsage > 0);
            Assert.InRange(mode.HorVelPrecision, 0.01, 100);
            total.Dispose();
        }

        [Fact]
        public void ChangingTheAveragingInterval_ChangesTheMemoryEstimate()
        {
            var plan = NewPlan(1000);
            var page = new ProfileViewModel(ad2cp, plan.DeploymentConfig.PlanConfig[0], plan.DeploymentConfig.ProfileConfig[0], plan.DeploymentConfig.TmAvgConfig[0], null, null,
                plan.DeploymentConfigExtensions[0], plan.ApplicationConfig[0], modelFactory.Get(Application.Avg, 0), ProfileMode.RegularSingle, false, context);
            var mode = new ProfileConsqVM(ad2cp, plan, 0);
            var before = mode.MemoryUsage;

            page.AverageInterval.Value = 600;
            WizardViewModel.mediatorInstance.NotifyColleagues("ProcessDeployConfig", null, null);   // the window's answer to "ModeParameterChanged"
            Assert.Equal(600, plan.DeploymentConfig.ProfileConfig[0].AverageInterval);
            Assert.NotEqual(before, mode.MemoryUsage);
            page.Dispose();
            mode.Dispose();
        }

        [Fact]
        public void SavedPlan_LoadsBackEqual_AFileWithAWrongMd5IsRefused()
        {
            var plan = NewPlan(1000);
            plan.DeploymentConfig.PlanConfig[0].Filename = "S101000A001_Harbour";
            var service = new DeployFileService(context);
            var path = Path.Combine(folder, "harbour.deploy");
            service.SaveToFile(plan, path);
            var lines = File.ReadAllLines(path);
            Assert.StartsWith("#$DeployFileVersion,4,", lines[0]);
            Assert.Equal(new[] { "SETDEFAULT,ALL", "SETPLAN", "SETAVG", "SETTMAVG", "SETALTERNATE", "SAVE,ALL" },
                lines.Where(l => !l.StartsWith("#")).Select(l => l.StartsWith("SETDEFAULT") || l.StartsWith("SAVE") ? l : l.Split(',')[0]));
            Assert.Equal("1000", service.FindInFile(path, "HeadFrequency"));

            var loaded = service.LoadFromFile<AppBasedDeployConfig>(path);
            Assert.Equal(plan.InstrumentId, loaded.InstrumentId);
            Assert.Equal(plan.DeploymentConfig.ProfileConfig[0].AverageInterval, loaded.DeploymentConfig.ProfileConfig[0].AverageInterval);
            Assert.Equal(plan.BatteryCombo.Volume, loaded.BatteryCombo.Volume);
            var again = Path.Combine(folder, "again.deploy");
            service.SaveToFile(loaded, again);
            Assert.Equal(lines, File.ReadAllLines(again));

            // a SET line changed after saving: the consistency check fails; a file marked for custom commands is not checked
            var changed = lines.Select(l => l.StartsWith("SETAVG,") ? l.Replace(",AI=120,", ",AI=60,") : l).ToArray();
            Assert.NotEqual(lines, changed);
            File.WriteAllLines(path, changed);
            var error = Assert.Throws<UnrecognizedContentException>(() => service.LoadFromFile<AppBasedDeployConfig>(path));
            Assert.Contains("Consistency check failed", error.Message);
            File.WriteAllLines(path, new[] { "#%AllowCustomCommands" }.Concat(changed));
            Assert.Equal(60, service.LoadFromFile<AppBasedDeployConfig>(path).DeploymentConfig.ProfileConfig[0].AverageInterval);
        }

        [Fact]
        public void PlanOverTheLimits_GetsAValidationResult()
        {
            NewPlan(1000);
            processor.Dispose();
            processor = null;
            // the plan as the model factory makes it (narrow band, the key the shipped limits hold)
            var plan = modelFactory.CreateDefaultApplicationDeployConfig(true).DeploymentConfig;
            using (var validator = new DeploymentConfigValidator(context.LimitsFilePath, ad2cp, plan, plan))
            {
                Assert.Empty(validator.ValidateDeploymentConfig(plan));
                plan.ProfileConfig[0].CellSize = 5;
                var result = Assert.Single(validator.ValidateDeploymentConfig(plan));
                Assert.Equal("CS", result.ParameterName);
                Assert.Equal(ResultType.Error, result.Type);
                Assert.Equal("ValueRange: AVG CS=5 is not in ([0.2;4])", result.Message);
            }
        }
    }
}
