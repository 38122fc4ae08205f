/*
 * Drives the deployment planning core without any window, the way the deployment wizard does. The
 * constructor builds a temporary settings folder from the shipped Settings and loads its limits
 * into one RuleManager. NewPlan then makes a plan from a shipped virtual instrument through
 * ModelFactory, creates an AppDeployConfigProcessor for it, and sends "ProcessDeployConfig" over
 * the global wizard mediator. The tests read the resulting view models, estimates, saved deploy
 * files and validation results. The fields ad2cp, modelFactory and processor are shared between
 * NewPlan and the helpers, so a test must call NewPlan, or set them itself, before using them. The
 * processor is disposed in Dispose.
 */
namespace Calsatra.Tests.SeaConfigCore
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Instrument;
    using Calsatra.Driver.AD2CP.Validator;
    using Calsatra.SeaConfig.Core;
    using Calsatra.SeaConfig.Core.DeployWizardModel;
    using Calsatra.SeaConfig.Core.Misc;
    using Calsatra.SeaConfig.Core.Model;
    using Calsatra.SeaConfig.Core.Service;
    using Calsatra.SeaConfig.Core.VirtualModel;
    using Calsatra.Windows.PerformanceEstimator;
    using Xunit;

    // The offline deployment wizard without its window: the shipped virtual instruments and limits, the model factory,
    // the processor and the view models the wizard makes. Helper.FirmwareVersion and the wizard mediator are global.
    [Collection("Driver.Helper")]
    public class PlanningTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name per instance; xUnit creates a new instance for each test, so every
        /// test works in its own folder, which Dispose deletes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "planning-" + Guid.NewGuid().ToString("N"));
        private readonly CoreContext context;
        /// <summary>
        /// Loaded once in the constructor and handed to every ModelFactory the tests create, so all
        /// plans are checked against the same shipped limits.
        /// </summary>
        private readonly RuleManager ruleManager = new RuleManager();
        private AD2CPConfiguration ad2cp;
        private ModelFactory modelFactory;
        /// <summary>
        /// Kept in a field so Dispose can release it even when an assertion fails partway through a
        /// test.
        /// </summary>
        private AppDeployConfigProcessor processor;

        public PlanningTests()
        {
            // as the program's start: the Settings shipped beside the program go to the application's settings folder
            context = CoreContext.GetDefault(AppContext.BaseDirectory, Path.Combine(folder, "app"), Path.Combine(folder, "user"));
            // The folders start empty, so File.Copy without overwrite cannot collide with an
            // existing file.
            Directory.CreateDirectory(context.VirtualConfigFolderPath);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Settings")))
            {
                File.Copy(file, Path.Combine(context.AppSettingsFolderPath, Path.GetFileName(file)));
            }
            // Read only after the copy, since LimitsFilePath points into the settings folder that
            // the loop has just filled.
            ruleManager.LoadRule(new FileStream(context.LimitsFilePath, FileMode.Open, FileAccess.Read));
        }

        public void Dispose()
        {
            // Null when a test never called NewPlan or has already disposed and cleared the
            // processor itself.
            processor?.Dispose();
            // Recursive delete removes both the app and user folders and everything written into
            // them.
            Directory.Delete(folder, true);
        }

        // DeploymentWizardWindow: the defined configuration of a family (its shipped virtual instrument)
        private AD2CPConfiguration Defined(VirtualInstrumentConfigKey key)
        {
            // Only hardware, board, recorder state, SEC configuration and licences are taken over;
            // every other AD2CPConfiguration member keeps its default.
            var vConfig = VirtualModelHelper.GetVInstrumentConfig(context.VirtualConfigFolderPath)[key];
            return new AD2CPConfiguration
            {
                BBPInfo = vConfig.HardwareInfo,
                BoardInfo = vConfig.BoardInfo,
                RecorderState = vConfig.RecorderState,
                SECConfiguration = vConfig.SECConfiguration,
                Licenses = vConfig.Licenses
            };
        }

        // DeploymentWizardWindow: the model factory of the defined configuration, the default plan, processed
        private AppBasedDeployConfig NewPlan(int frequency)
        {
            // The order matters: the configuration feeds the factory, the factory makes the plan,
            // and the processor is created before the message so that the message is answered for
            // this plan.
            ad2cp = Defined(new VirtualInstrumentConfigKey { Frequency = frequency });
            modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cp), ruleManager);
            var plan = modelFactory.CreateDefaultApplicationDeployConfig(true);
            processor = new AppDeployConfigProcessor(ad2cp, plan, modelFactory);
            // No arguments are passed; the message alone triggers processing of the current plan.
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
            // These bounds come from the loaded limits file and are the same 0.2 to 4 range the
            // validator quotes in the over-limit test.
            Assert.Equal(0.2f, page.CellSize.Min);
            Assert.Equal(4f, page.CellSize.Max);
            page.Dispose();

            // The total aggregates the per-mode consequence models added to it, here the single
            // average mode at index 0.
            var total = new ToltalConseqVM(plan, ad2cp);
            var mode = new ProfileConsqVM(ad2cp, plan, 0);
            total.AddModeConseqVM(mode);
            // An estimator built independently from the same inputs, so the total's figures can be
            // checked against a direct computation.
            var estimator = PerformanceEstimator.With(ad2cp.BBPInfo, plan.DeploymentConfig, plan.BatteryCombo.Voltage, plan.AhrsInstalled, true);
            Assert.Equal(estimator.GetDurationBy(plan.BatteryCombo.Volume), total.EstimatedLength);
            Assert.InRange(total.EstimatedLength, 1, 10000);
            Assert.InRange(total.EnergyConsumption, 0.001, plan.BatteryCombo.Volume);
            // 30 * 24 = 720 hours, the 30 days a default plan deploys for, compared to three
            // decimals.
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
            // Read before the change so the estimate can be compared afterwards.
            var before = mode.MemoryUsage;

            // The page writes into the plan's profile configuration, but the consequences only
            // follow once the processing message is sent.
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
            // A fixed file name, so the saved file has known content to compare on the second
            // save.
            plan.DeploymentConfig.PlanConfig[0].Filename = "S101000A001_Harbour";
            var service = new DeployFileService(context);
            var path = Path.Combine(folder, "harbour.deploy");
            service.SaveToFile(plan, path);
            var lines = File.ReadAllLines(path);
            // The first line carries the deploy file version and is followed by further fields.
            Assert.StartsWith("#$DeployFileVersion,4,", lines[0]);
            Assert.Equal(new[] { "SETDEFAULT,ALL", "SETPLAN", "SETAVG", "SETTMAVG", "SETALTERNATE", "SAVE,ALL" },
                lines.Where(l => !l.StartsWith("#")).Select(l => l.StartsWith("SETDEFAULT") || l.StartsWith("SAVE") ? l : l.Split(',')[0]));
            // FindInFile finds the head frequency among the saved lines as the text 1000.
            Assert.Equal("1000", service.FindInFile(path, "HeadFrequency"));

            var loaded = service.LoadFromFile<AppBasedDeployConfig>(path);
            Assert.Equal(plan.InstrumentId, loaded.InstrumentId);
            Assert.Equal(plan.DeploymentConfig.ProfileConfig[0].AverageInterval, loaded.DeploymentConfig.ProfileConfig[0].AverageInterval);
            Assert.Equal(plan.BatteryCombo.Volume, loaded.BatteryCombo.Volume);
            var again = Path.Combine(folder, "again.deploy");
            service.SaveToFile(loaded, again);
            // Saving the loaded plan again gives the same lines, so load and save round-trip
            // without loss.
            Assert.Equal(lines, File.ReadAllLines(again));

            // a SET line changed after saving: the consistency check fails; a file marked for custom commands is not checked
            var changed = lines.Select(l => l.StartsWith("SETAVG,") ? l.Replace(",AI=120,", ",AI=60,") : l).ToArray();
            // Confirms that the default plan's SETAVG line holds ",AI=120," and that the edit
            // really happened.
            Assert.NotEqual(lines, changed);
            File.WriteAllLines(path, changed);
            // The edited line no longer matches the check stored at save time, so loading is
            // refused.
            var error = Assert.Throws<UnrecognizedContentException>(() => service.LoadFromFile<AppBasedDeployConfig>(path));
            Assert.Contains("Consistency check failed", error.Message);
            // With the marker on the first line, the edited value 60 is accepted instead of
            // refused.
            File.WriteAllLines(path, new[] { "#%AllowCustomCommands" }.Concat(changed));
            Assert.Equal(60, service.LoadFromFile<AppBasedDeployConfig>(path).DeploymentConfig.ProfileConfig[0].AverageInterval);
            // the marker directly followed by the commands, with no version line: the first command (here SETAVG) is read too
            var commands = changed.Where(l => l.StartsWith("SETAVG,")).Concat(changed.Where(l => l.StartsWith("SET") && !l.StartsWith("SETAVG,")));
            // SETAVG is moved first so the line directly after the marker is the one whose value
            // the assertion reads.
            File.WriteAllLines(path, new[] { "#%AllowCustomCommands" }.Concat(commands));
            Assert.Equal(60, service.LoadFromFile<AppBasedDeployConfig>(path).DeploymentConfig.ProfileConfig[0].AverageInterval);
        }

        [Fact]
        public void PlanOverTheLimits_GetsAValidationResult()
        {
            NewPlan(1000);
            // The processor is released and cleared so that only the validator acts on the fresh
            // plan below, and Dispose does not release it a second time.
            processor.Dispose();
            processor = null;
            // the plan as the model factory makes it (narrow band, the key the shipped limits hold)
            var plan = modelFactory.CreateDefaultApplicationDeployConfig(true).DeploymentConfig;
            // The same plan is passed for both configuration arguments, and the validator is
            // disposed at the end of the block.
            using (var validator = new DeploymentConfigValidator(context.LimitsFilePath, ad2cp, plan, plan))
            {
                Assert.Empty(validator.ValidateDeploymentConfig(plan));
                // 5 is above the limit's maximum of 4, giving exactly one error on the CS
                // parameter of the AVG command.
                plan.ProfileConfig[0].CellSize = 5;
                var result = Assert.Single(validator.ValidateDeploymentConfig(plan));
                Assert.Equal("CS", result.ParameterName);
                Assert.Equal(ResultType.Error, result.Type);
                Assert.Equal("ValueRange: AVG CS=5 is not in ([0.2;4])", result.Message);
            }
        }

        [Fact]
        public void SwitchingTheInstrument_GivesTheNewInstrumentsDefaults_ALicenceChangeKeepsThePlansSettings()
        {
            // Starts from the 500 instrument so that choosing Signature1000 later is an actual
            // change of instrument type.
            var plan = NewPlan(500);
            var page = new InstrumentViewModel(ad2cp, plan, context, true, null);
            page.SelectedRecorder = RecorderItem.Recorder64;
            page.AhrsInstalled = true;
            // Recorder, AHRS and 45 days are set away from the defaults so the test can tell
            // whether a switch keeps them or resets them.
            plan.DeploymentDays = 45;

            // DeploymentWizardWindow's answer to "InstrumentChanged": the model factory of the defined configuration of the
            // now selected family makes the plan, new when the instrument type changed ("string message, object source, object args")
            AppBasedDeployConfig switched = null;
            // Stands in for the window: the 1000 key is chosen when the plan's instrument type is
            // Signature1000, otherwise the 500 key, and a brand-new plan is made only when the
            // change argument is "InstrumentType".
            var window = new Colleague((message, source, args) =>
            {
                Assert.Same(page, source);
                var factory = new ModelFactory(InstrumentId.BuildFrom(Defined(new VirtualInstrumentConfigKey { Frequency = plan.InstrumentId.InstrumentType == InstrumentType.Signature1000 ? 1000 : 500 })), ruleManager);
                switched = factory.CreateDefaultApplicationDeployConfig(args.ToString() == "InstrumentType", plan);
            });
            // The mediator is global, so the colleague is removed in the finally block and cannot
            // receive messages from later tests.
            WizardViewModel.mediatorInstance.Register(window, "InstrumentChanged");
            try
            {
                page.InstrumentTypeEx = "Signature1000";
                // An instrument type change gives the new instrument's defaults: 30 days, the 16
                // recorder and no AHRS.
                Assert.Equal(InstrumentType.Signature1000, switched.InstrumentId.InstrumentType);
                Assert.Equal(30, switched.DeploymentDays);
                Assert.Same(RecorderItem.Recorder16, switched.RecorderItem);
                Assert.False(switched.AhrsInstalled);
                Assert.Equal(1000, switched.DeploymentConfig.PlanConfig[0].Frequency);

                // A licence change sends a different argument, so the factory builds on the
                // existing plan and keeps its 45 days, the 64 recorder and AHRS.
                page.HasAverageMode4BeamsLicensedFeature = true;
                Assert.Equal(45, switched.DeploymentDays);
                Assert.Same(RecorderItem.Recorder64, switched.RecorderItem);
                Assert.True(switched.AhrsInstalled);
            }
            finally
            {
                WizardViewModel.mediatorInstance.Unregister(window);
                page.Dispose();
            }
        }

        [Fact]
        public void EveryPlanTheWizardOffers_Processes_AndTheValidatorChecksItAgainstItsRules_AndEachStepFindsItsPage()
        {
            // the step names and page headers are the program's texts, which LocalizationHelper reads from the running program
            var entry = Assembly.GetEntryAssembly();
            // Restored after the loop, so later tests see the original entry assembly again.
            Assembly.SetEntryAssembly(typeof(PlanningTests).Assembly);
            // Failures are collected rather than thrown so every instrument and plan is tried, and
            // all problems are reported in one assertion.
            var processed = new List<string>();
            var failures = new List<string>();
            var reports = new List<string>();
            foreach (var key in VirtualModelHelper.GetVInstrumentConfig(context.VirtualConfigFolderPath).Keys)
            {
                // Labels such as "100BT" mark the bottom-track variant of a frequency.
                var name = key.Frequency + (key.BottomTrack ? "BT" : "");
                ad2cp = Defined(key);
                modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cp), ruleManager);
                // A throwaway application page, used only to find which plans its buttons would
                // offer for this instrument.
                var page = new ApplicationViewModel(ad2cp, modelFactory.CreateDefaultApplicationDeployConfig(true), context, true, new PersistentSettings());
                var offered = OfferedPlans(page).ToList();
                page.Dispose();
                // One validator per instrument, given no configurations up front; each plan is
                // passed to ValidateDeploymentConfig instead.
                using (var validator = new DeploymentConfigValidator(context.LimitsFilePath, ad2cp, null, null))
                {
                    foreach (var choice in offered)
                    {
                        // the plan alone, then with each extension the application page offers for it
                        var options = new List<string> { null };
                        for (int o = 0; o < options.Count; o++)
                        {
                            // Every pass starts from a fresh plan and processor, so an extension
                            // enabled in one pass does not carry into the next.
                            var plan = modelFactory.CreateDefaultApplicationDeployConfig(true);
                            processor = new AppDeployConfigProcessor(ad2cp, plan, modelFactory);
                            var application = new ApplicationViewModel(ad2cp, plan, context, true, new PersistentSettings());
                            var pages = new List<IViewModel>();
                            var what = name + " " + choice + (options[o] == null ? "" : " +" + options[o]);
                            try
                            {
                                application.ApplicationPlan = choice;
                                if (options[o] != null)
                                {
                                    var kind = application.IsAlternating ? "Alternating" : application.IsConcurrent ? "Concurrent" : "Single";
                                    // The property name is built from the plan kind and option,
                                    // for example ConcurrentPlanWithEchoSounder, and set through
                                    // reflection.
                                    typeof(ApplicationViewModel).GetProperty(kind + "PlanWith" + options[o]).SetValue(application, true);
                                }
                                else
                                {
                                    // Only the options whose Has flag is true on the page are
                                    // queued for later passes.
                                    options.AddRange(new[] { ("HR", application.HasHROption), ("HR5", application.HasHR5Option), ("EchoSounder", application.HasEchoSounderOption),
                                        ("WaveProcessing", application.HasWaveProcessingOption) }.Where(x => x.Item2).Select(x => x.Item1));
                                }
                                // Rebuilds the plan as the window does, then reads every page
                                // property and checks that each step has its page.
                                pages = ApplicationChanged(plan);
                                pages.ForEach(Read);
                                CheckSteps(plan, pages);
                                processed.Add(what);

                                var config = plan.DeploymentConfig;
                                // Every validation message is kept with its label and compared
                                // with the expected list at the end.
                                reports.AddRange(validator.ValidateDeploymentConfig(config).Select(r => what + ": " + r.Message));
                                // every plan of it is checked against rules: a salinity over the limit is reported
                                for (int i = 0; i < config.PlanConfig.Length; i++)
                                {
                                    // For each plan index the salinity is pushed to 99, which must
                                    // produce an SA result for that index, and is then put back.
                                    var salinity = config.PlanConfig[i].Salinity;
                                    config.PlanConfig[i].Salinity = 99;
                                    if (!validator.ValidateDeploymentConfig(config).Any(r => r.ParameterName == "SA" && r.Idx == i))
                                    {
                                        failures.Add(what + ": no rules for plan " + i);
                                    }
                                    config.PlanConfig[i].Salinity = salinity;
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception, including the step check's, is recorded against
                                // the combination's label and the loop goes on.
                                failures.Add(what + ": " + e.GetType().Name + " " + e.Message);
                            }
                            finally
                            {
                                // Pages, the application page and the processor are disposed even
                                // after a failure, and the processor is cleared for the next pass.
                                pages.ForEach(x => x.Dispose());
                                application.Dispose();
                                processor.Dispose();
                                processor = null;
                            }
                        }
                    }
                }
            }

            Assembly.SetEntryAssembly(entry);
            Assert.Empty(failures);
            // The number of combinations processed across all virtual instruments, offered plans
            // and extensions.
            Assert.Equal(263, processed.Count);
            // the virtual instruments' licences open the echo sounder, HR (Signature1000), waves with processing, ice, dual frequency,
            // concurrent and alternating plans
            Assert.Subset(processed.ToHashSet(), new HashSet<string> { "100BT AvgBottomTrack,AvgBottomTrack", "100 AvgIce|BurstEchoSounder,None", "55 AvgFine,AvgCoarse",
                "250 BurstWaves,None +WaveProcessing", "500 BurstEchoSounder,None", "500 Avg|BurstTide,Avg|BurstWaves +WaveProcessing", "1000 Burst5Beams,None +HR5",
                "1000 BurstWaves,BurstAltimeter +EchoSounder" });
            // An HR extension may appear only on the 1000 instruments.
            Assert.DoesNotContain(processed, x => x.EndsWith("+HR") && !x.StartsWith("1000 "));
            // the application page offers a five-beam burst to the four-beam Signature100 (HasBurstMode5BeamsLicensedFeature); on the
            // Signature250 a four- or five-beam burst with the echo sounder leaves no time for a velocity ping
            Assert.Equal(new[] { "100 Avg|Burst5Beams,None", "100 AvgIce|Burst5Beams,None", "100 AvgIceThick|Burst5Beams,None", "100 Burst5Beams,None", "100BT Burst5Beams,None" }
                .Select(x => x + ": ValueRange: BURST NB=5 is not in ([1;4])")
                .Concat(new[] { "250 Avg|Burst5Beams,None", "250 AvgIce|Burst5Beams,None", "250 AvgIceThick|Burst5Beams,None", "250 Burst4Beams,None" }
                .Select(x => x + " +EchoSounder: ValueRange: BURST NPING=0 is not in ([1;65535])")).OrderBy(x => x), reports.OrderBy(x => x));
        }

        // DeploymentWizardWindow.InitializeStepMenu: each step of the plan opens the page whose Header is the step's name
        private static void CheckSteps(AppBasedDeployConfig plan, List<IViewModel> pages)
        {
            // Consequence pages are excluded, leaving only the pages that steps open.
            var contents = pages.OfType<ContentViewModel>().Where(x => !(x is ModeConseqVM)).ToList();
            // A Signature100 plan with exactly three content pages is treated as the LADCP layout,
            // which changes the list GetApplicationList returns.
            bool isLadcp = plan.InstrumentId.InstrumentType == InstrumentType.Signature100 && contents.Count == 3;
            int numHr = 0;
            foreach (var config in plan.ApplicationConfig.Where(x => x.Enabled))
            {
                foreach (var application in ApplicationConfigHelper.GetApplicationList(config.Application, true, isLadcp))
                {
                    // The post-increment lets the first vertical-beam or bottom-track application
                    // through (0 > 0 is false) and skips every later one; both kinds share one
                    // count.
                    if ((application == Application.RegularProfileVBeam || application == Application.AvgBottomTrack) && numHr++ > 0)
                    {
                        continue;
                    }
                    string modeName = UIHelper.GetModeHeaderName(application, plan.InstrumentId.InstrumentType);
                    var page = contents.FirstOrDefault(item => item.Header == modeName);
                    // Average applications expect a ProfileViewModel, burst applications a
                    // TurbulenceVM, the extended HR burst a BurstHrViewModel, and anything else an
                    // EchoSounderViewModel.
                    var expected = ApplicationConfigHelper.IsAvgApp(application) ? typeof(ProfileViewModel) : application.IsBurstApp() ? typeof(TurbulenceVM)
                        : application == Application.ExtBurstHR ? typeof(BurstHrViewModel) : typeof(EchoSounderViewModel);
                    if (page?.GetType() != expected)
                    {
                        // Thrown when the page with the step's header is missing or of the wrong
                        // type.
                        throw new InvalidOperationException("step " + modeName + " (" + application + ") opens " + (page?.GetType().Name ?? "no page"));
                    }
                }
            }
        }

        // ApplicationControl.xaml: the plans ("first,alternating") its buttons select, each where the member enabling it holds
        private static IEnumerable<string> OfferedPlans(ApplicationViewModel vm)
        {
            // Each entry pairs a plan name with the page flag that enables its button.
            var single = new[]
            {
                ("Avg", vm.HasAverageMode4BeamsLicensedFeature), ("AvgFine", vm.HasAverageMode3BeamsDualFreqLicensedFeature),
                ("AvgCoarse", vm.HasAverageMode3BeamsDualFreqLicensedFeature), ("AvgIce", vm.HasIceLicensedFeature), ("AvgIceThick", vm.HasIceLicensedFeature),
                ("Burst4Beams", vm.HasBurstMode4BeamsLicensedFeature), ("Burst5Beams", vm.HasBurstMode5BeamsLicensedFeature),
                ("BurstVerticalBeam", vm.HasBurstMode5BeamsLicensedFeature), ("BurstWaves", vm.HasWavesLicensedFeature),
                ("BurstWaves5Beams", vm.HasWavesAndBurstMode5BeamsLicensedFeature), ("BurstAltimeter", vm.HasAltimeterLicense),
                ("BurstEchoSounder", vm.HasEchoSounderLicensedFeature)
            };
            // The concurrent average half is Avg, AvgIce and AvgIceThick, the last two by their
            // common prefix.
            var average = single.Where(x => x.Item1 == "Avg" || x.Item1.StartsWith("AvgIce"));
            // Skip(5) drops the average entries, Avg through AvgIceThick; the altimeter is left
            // out, and wave-height and ice-thickness bursts are added, each behind its own flag.
            var burst = single.Skip(5).Where(x => x.Item1 != "BurstAltimeter").Concat(new[] { ("BurstWaveHeight", vm.HasWaveModeLicense), ("BurstIceThickness", vm.HasIceLicensedFeature) });
            var alternating = new[]
            {
                ("AvgFine,AvgCoarse", vm.HasAverageMode3BeamsDualFreqLicensedFeature), ("Avg|BurstVerticalBeam,Avg|BurstWaves", vm.HasWavesLicensedFeature),
                ("Avg|BurstTide,Avg|BurstWaves", vm.HasWavesLicensedFeature), ("AvgBottomTrack,AvgBottomTrack", vm.HasBottomTrackLicense),
                ("BurstWaves,BurstAltimeter", vm.HasAltimeterLicense)
            };
            // Single plans get ",None" as their second half, concurrent plans are every enabled
            // average-burst pair such as "Avg|Burst5Beams,None", and alternating plans are listed
            // whole; concurrent and alternating ones also need the page's plan flags.
            return single.Where(x => x.Item2).Select(x => x.Item1 + ",None")
                .Concat(from a in average from b in burst where vm.HasConcurrentPlans && vm.HasConcurrentLicenseFeature && a.Item2 && b.Item2 select a.Item1 + "|" + b.Item1 + ",None")
                .Concat(alternating.Where(x => vm.HasAlternatingPlans && x.Item2).Select(x => x.Item1));
        }

        // DeploymentWizardWindow's answer to "ApplicationChanged": the plan made anew, its pages and consequences
        // (InitializeViewModels, with their headers), processed
        private List<IViewModel> ApplicationChanged(AppBasedDeployConfig plan)
        {
            // The environment is built before the extensions, and the extensions before the
            // default configuration, because CreateDefaultFrom takes the extensions.
            modelFactory.BuildEnvironment(plan);
            plan.DeploymentConfigExtensions = modelFactory.CreateFrom(plan.ApplicationConfig);
            var config = plan.DeploymentConfig = modelFactory.CreateDefaultFrom(plan.ApplicationConfig, plan.DeploymentConfigExtensions);
            // A two-plan configuration is alternating; a single plan has no alternate
            // configuration.
            config.AlternateConfig = config.PlanConfig.Length == 2 ? new AlternateConfig { Enable = true } : null;
            // The LADCP configuration is enabled only when there are two plans and the first
            // application is AvgBottomTrack.
            config.LadcpConfig = config.PlanConfig.Length == 2 && plan.ApplicationConfig[0].Application == Application.AvgBottomTrack ? new LadcpConfig { Enable = true } : null;
            var alternating = config.AlternateConfig != null;
            var type = plan.InstrumentId.InstrumentType;
            var pages = new List<IViewModel>();
            for (int i = 0; i < plan.ApplicationConfig.Length; i++)
            {
                var app = plan.ApplicationConfig[i];
                if (!app.Enabled)
                {
                    continue;
                }

                var resolver = modelFactory.Get(app.Application, i);
                var extension = plan.DeploymentConfigExtensions[i];
                // A null ProfileConfig means the plan has no average part, so no profile page is
                // made.
                if (config.ProfileConfig != null)
                {
                    var average = ApplicationConfigHelper.GetAvgApplication(app.Application);
                    // AvgCoarse uses the dual profile mode, AvgBottomTrack the LADCP mode, and
                    // every other average the single mode.
                    var mode = average == Application.AvgCoarse ? ProfileMode.RegularDual : average == Application.AvgBottomTrack ? ProfileMode.RegularLadcp : ProfileMode.RegularSingle;
                    // The header set here is what CheckSteps matches each step's name against.
                    pages.Add(new ProfileViewModel(ad2cp, config.PlanConfig[i], config.ProfileConfig[i], config.TmAvgConfig[i], config.BTConfig?[i], config.TmBottomTrackConfig?[i], extension, app, resolver, mode, alternating, context)
                        { Header = UIHelper.GetModeHeaderName(average, type) });
                    pages.Add(new ProfileConsqVM(ad2cp, plan, i));
                }
                // The echo sounder array may be shorter than the plan count, so the index is
                // checked before use; the result is also handed to the burst page.
                var echoSounder = config.EchoSounderConfig?.Length > i ? config.EchoSounderConfig[i] : null;
                if (echoSounder != null)
                {
                    pages.Add(new EchoSounderViewModel(ad2cp, config.PlanConfig[i], echoSounder, extension, app, resolver, alternating, context)
                        { Header = UIHelper.GetModeHeaderName(Application.ExtBurstEchoSounder, type) });
                    pages.Add(new EchoSounderConsqVM(ad2cp, plan, i));
                }
                if (config.BurstConfig != null)
                {
                    pages.Add(new TurbulenceVM(ad2cp, config.PlanConfig[i], config.BurstConfig[i], echoSounder, config.WaveProcessingConfig?.Length > i ? config.WaveProcessingConfig[i] : null,
                        config.TmWaveConfig?.Length > i ? config.TmWaveConfig[i] : null, extension, app, resolver, alternating, context)
                        { Header = UIHelper.GetModeHeaderName(ApplicationConfigHelper.GetBurstApplication(app.Application), type) });
                    pages.Add(new TurbConsqVM(ad2cp, plan, i));
                }
                // HR pages are made only when the HR array reaches this plan index.
                if (config.BurstHrConfig?.Length > i)
                {
                    pages.Add(new BurstHrViewModel(config.PlanConfig[i], config.BurstHrConfig[i], extension, app, resolver, alternating, context)
                        { Header = UIHelper.GetModeHeaderName(Application.ExtBurstHR, type) });
                    pages.Add(new BurstHrConsqVM(ad2cp, plan, i));
                }
            }
            // Sent once all pages and consequence models exist.
            WizardViewModel.mediatorInstance.NotifyColleagues("ProcessDeployConfig", null, null);
            return pages;
        }

        // what a page's bindings read: each property, and of each range its Min, Max and Value
        private static void Read(object page)
        {
            // Reads every public property, as the page's bindings would, so a getter that throws
            // is found.
            foreach (var property in page.GetType().GetProperties())
            {
                object value;
                try
                {
                    // Indexed properties cannot be read without arguments and are skipped as null.
                    value = property.GetIndexParameters().Length == 0 ? property.GetValue(page) : null;
                }
                catch (FileNotFoundException)
                {
                    continue;   // the option lists are WPF collection views, which do not load here
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    // The reflection wrapper is unwrapped so the message names the page, the
                    // property and the getter's own error.
                    throw new InvalidOperationException(page.GetType().Name + "." + property.Name + ": " + e.InnerException.Message, e.InnerException);
                }
                // Range values are recognised by their generic type name and read recursively,
                // which reads their Min, Max and Value.
                if (value != null && value.GetType().Name == "MinMaxValue`1")
                {
                    Read(value);
                }
            }
        }

        /// <summary>
        /// Adapts a delegate to IViewModelColleague so a test can register a lambda with the wizard
        /// mediator and see each message with its source and arguments.
        /// </summary>
        private class Colleague : IViewModelColleague
        {
            private readonly Action<string, object, object> notified;

            public Colleague(Action<string, object, object> notified)
            {
                this.notified = notified;
            }

            public void MessageNotification(string message, object source, object args)
            {
                notified(message, source, args);
            }
        }
    }
}
