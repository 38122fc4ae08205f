/*
 * Checks the deployment configuration validator against three rule sources: the limits file
 * shipped next to the tests, rules built from instrument limit answers parsed by the driver's
 * command parser, and a one-line rule held in memory. Each test sets Helper.FirmwareVersion before
 * validating, because validation reads that global. Configs carry two entries each for plans,
 * profiles and bursts, and a result's Idx is the position within that pair.
 */
namespace Calsatra.Tests.Validator
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Parser.Command;
    using Calsatra.Driver.AD2CP.Validator;
    using Xunit;

    // Helper.FirmwareVersion is global: the validator and RulesSerializer read it.
    [Collection("Driver.Helper")]
    public class DeployConfigValidatorTests
    {
        // the key of the shipped Settings/limits.txt
        private static readonly Key Sig500 = new Key("Signature500", 500, new Version("2217.7"), 500, Bandwidth.NARROW, false);

        /// <summary>
        /// Two of each config class; every other field keeps its class default until SetDefaults or
        /// the test fills it in.
        /// </summary>
        private static DeploymentConfig NewConfig()
        {
            return new DeploymentConfig
            {
                PlanConfig = new[] { new PlanConfig(), new PlanConfig() },
                ProfileConfig = new[] { new ProfileConfig(), new ProfileConfig() },
                BurstConfig = new[] { new BurstConfig(), new BurstConfig() },
            };
        }

        [Fact]
        public void ShippedLimits_DefaultsOfTheFileValidate()
        {
            Helper.FirmwareVersion = new Version("2217.7");
            var path = Path.Combine(AppContext.BaseDirectory, "Settings", "limits.txt");
            var factory = new ValidationFactory(File.OpenRead(path));
            var validator = factory.CreateValidator(Sig500);

            var cfg = NewConfig();
            // SetDefaults takes the config by ref and fills it from the file; the assertions
            // sample two values, plan 1's interval and profile 0's cell size.
            validator.SetDefaults(ref cfg);
            Assert.Equal(600, cfg.PlanConfig[1].ProfileInterval);
            Assert.Equal(2f, cfg.ProfileConfig[0].CellSize);

            // Defaults taken from the file must pass that file's own rules with no result at all,
            // not even a warning.
            Assert.True(validator.Validate(cfg));
            Assert.Empty(validator.GetResults().Results);
        }

        [Fact]
        public void InstrumentLimits_CellSizeAboveMaxAndIntervalBelowMinAreReported()
        {
            Helper.FirmwareVersion = new Version("2217.7");
            // the *LIM answers as the instrument gives them, parsed by the driver
            var planLim = new PlanConfigLimits();
            // ParseNamed fills the limit object from the answer text: MIAVG becomes the range 2 to
            // 65535 and FREQ the single value 500.
            CommandBuilder.Get(planLim).ParseNamed("GETPLANLIM,MIAVG=([2;65535]),FREQ=(500)");
            var avgLim = new ProfileConfigLimits();
            // Likewise CS becomes the range 0.5 to 4 and BW the two allowed strings.
            CommandBuilder.Get(avgLim).ParseNamed("GETAVGLIM,CS=([0.5;4]),BW=(\"NARROW\";\"BROAD\")");
            // The same limit objects serve both plans and both profiles.
            var limits = new BBPConfigLimits { PlanLimits = new[] { planLim, planLim }, ProfileLimits = new[] { avgLim, avgLim } };

            var defaults = NewConfig();
            foreach (var p in defaults.PlanConfig) { p.ProfileInterval = 600; p.Frequency = 500; }
            foreach (var p in defaults.ProfileConfig) { p.CellSize = 2; }
            var factory = new ValidationFactory();
            // The rules are built for Sig500 from the parsed limits and the given defaults, then
            // merged into a factory that starts with no rules.
            factory.MergeRuleDefinitions(RulesSerializer.RulesFromLimits(Sig500, limits, defaults));

            var cfg = NewConfig();
            foreach (var p in cfg.PlanConfig) { p.ProfileInterval = 600; p.Frequency = 500; }
            foreach (var p in cfg.ProfileConfig) { p.CellSize = 1; }
            var validator = factory.CreateValidator(Sig500);
            // A cell size of 1 lies within 0.5 to 4 and an interval of 600 within 2 to 65535, so
            // the config is valid.
            Assert.True(validator.Validate(cfg));

            // One error in each class, at different indices: profile 1's cell size is above 4 and
            // plan 0's interval is below 2.
            cfg.ProfileConfig[1].CellSize = 4.5f;
            cfg.PlanConfig[0].ProfileInterval = 1;
            Assert.False(validator.Validate(cfg));
            // Ordering by Idx puts the plan error at index 0 first and the cell-size error at
            // index 1 second.
            var invalid = validator.GetResults().InvalidResults().OrderBy(r => r.Idx).ToList();
            Assert.Equal(2, invalid.Count);

            Assert.Equal(0, invalid[0].Idx);
            Assert.Equal(nameof(PlanConfig), invalid[0].ClassName);
            Assert.Equal("MIAVG", invalid[0].ParameterName);
            Assert.Equal(nameof(PlanConfig.ProfileInterval), invalid[0].PropertyName);
            Assert.Equal("ValueRange: PLAN MIAVG=1 is not in ([2;65535])", invalid[0].Message);

            Assert.Equal(1, invalid[1].Idx);
            Assert.Equal("CS", invalid[1].ParameterName);
            Assert.Equal(ResultType.Error, invalid[1].Type);
            // The section label carries a suffix only from index 1 on: plan index 0 prints as
            // PLAN, profile index 1 as AVG1.
            Assert.Equal("ValueRange: AVG1 CS=4.5 is not in ([0.5;4])", invalid[1].Message);
        }

        [Fact]
        public void FirmwareDependentRule_SkippedForOlderFirmware_WarningLevelIsNoError()
        {
            // ALTISTART exists from firmware 2180.0 on; the rule is a warning
            var line = "Signature500,500,2217.7,500,NARROW,False,AltiStart,Warning,0.5,AVG,ALTISTART,([0.1;10])\n";
            // The single rule is parsed from an in-memory stream by the same stream constructor
            // that reads the shipped file.
            var factory = new ValidationFactory(new MemoryStream(Encoding.ASCII.GetBytes(line)));
            var validator = factory.CreateValidator(Sig500);
            var avg = new ProfileConfig { AltimeterStart = 20 };

            Helper.FirmwareVersion = new Version("2217.7");
            // At 2217.7 the rule applies; 20 lies outside 0.1 to 10, so Validate returns false
            // even though the only result is a warning.
            Assert.False(validator.Validate(avg));
            var result = Assert.Single(validator.GetResults().Results);
            Assert.Equal(ResultType.Warning, result.Type);
            Assert.True(result.Warning);
            Assert.StartsWith("AltiStart: AVG ALTISTART=20", result.Message);
            // InvalidResults leaves warnings out.
            Assert.Empty(validator.GetResults().InvalidResults());

            // Below 2180.0 the rule is skipped entirely: the same config then gives no result and
            // validates.
            Helper.FirmwareVersion = new Version("2170.0");
            Assert.True(validator.Validate(avg));
            Assert.Empty(validator.GetResults().Results);
        }
    }
}
