/*
 * Validates a deployment configuration in the background and publishes the invalid results. The
 * mediator's "DeploymentConfigProcessed" messages are stored as timestamps. A worker thread
 * started by the constructor checks them every 250 ms, and once 500 ms have passed since the
 * newest one it runs ValidateAll. ValidateAll rebuilds the result list from per-plan limit rules,
 * fixed file-name rules, rules computed from current plan and profile values, and a burst sample
 * check. Results go to ValidationResultsEvent, filtered by season and enabled modes, and
 * colleagues are then told "UpdateViewModel".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.ViewModel;

namespace Calsatra.SeaConfig.Core
{
    /// <summary>
    /// Mediator colleague that owns the validation loop; it must be disposed, because the loop runs
    /// on a foreground thread and ends only when Dispose sets exit.
    /// </summary>
    [Obsolete]
    public class DeploymentConfigValidator : IViewModelColleague, IDisposable
    {
        private readonly AD2CPConfiguration configuration;
        private readonly DeploymentConfig deploymentConfig;
        /// <summary>
        /// Rules read from the limits file; ValidateDeploymentConfig asks it for one validator per
        /// plan key.
        /// </summary>
        private readonly IValidationFactory validationFactory;
        /// <summary>
        /// Fixed file-name rules, built once in the constructor and reused on every run.
        /// </summary>
        private readonly IValidator customValidator;
        private readonly DeploymentConfig defaultDeployConfig;

        private Thread delayThread;
        private bool exit;
        /// <summary>
        /// True from the moment the worker claims the pending messages until the run and its
        /// notification finish.
        /// </summary>
        private bool executing;

        public event ValidationResultHandler ValidationResultsEvent;

        /// <summary>
        /// With a season config, Enable1 decides whether second-plan results are kept: when it is
        /// off, only results with Idx 0 pass. Without one, a copy is filtered so the stored list
        /// stays complete. The copy loses burst results when plan 0 has burst disabled and profile
        /// results when plan 0 has profile disabled.
        /// </summary>
        private void RaiseValidationResultEvent()
        {
            if (ValidationResultsEvent != null)
            {
                if (deploymentConfig.SeasonConfig != null)
                {
                    if (deploymentConfig.SeasonConfig.Enable1)
                    {
                        ValidationResultsEvent(deploymentInvalidResults);
                    }
                    else
                    {
                        ValidationResultsEvent(
                            deploymentInvalidResults.Where(x => ((ValidationResult)x).Idx == 0).ToList());
                    }
                }
                else
                {
                    var results = new List<IValidationResult>();
                    results.AddRange(deploymentInvalidResults);
                    if (!deploymentConfig.PlanConfig[0].BurstEnabled)
                    {
                        results.RemoveAll(x => ((ValidationResult) x).ClassName == nameof(BurstConfig));
                        // The interval is a property of PlanConfig, so it is matched by class and
                        // property name together rather than by class alone.
                        results.RemoveAll(x => ((ValidationResult)x).ClassName == nameof(PlanConfig)
                                           && ((ValidationResult)x).PropertyName == nameof(PlanConfig.BurstInterval));
                    }

                    if (!deploymentConfig.PlanConfig[0].ProfileEnabled)
                    {
                        results.RemoveAll(x => ((ValidationResult)x).ClassName == nameof(ProfileConfig));
                        results.RemoveAll(x => ((ValidationResult)x).ClassName == nameof(PlanConfig)
                                            && ((ValidationResult)x).PropertyName == nameof(PlanConfig.ProfileInterval));
                    }

                    ValidationResultsEvent(results);
                }
            }
        }

        /// <summary>
        /// Rebuilt by each ValidateAll run; GetLatestDeploymentInvalidResults hands out this same
        /// instance.
        /// </summary>
        private readonly List<IValidationResult> deploymentInvalidResults = new List<IValidationResult>();
        /// <summary>
        /// Guards messages and executing, so claiming the messages and marking the run happen as
        /// one step that IsExecuting cannot see halfway.
        /// </summary>
        private readonly Object requestAndExcuteLock = new object();
        private readonly List<DateTime> messages = new List<DateTime>();

        public DeploymentConfigValidator(string limitsFile, AD2CPConfiguration configuration, DeploymentConfig deploymentConfig, DeploymentConfig defaultDeployConfig)
        {
            Mediator.Register(this, new[] { "DeploymentConfigProcessed" });

            this.configuration = configuration;
            this.deploymentConfig = deploymentConfig;
            this.defaultDeployConfig = defaultDeployConfig;

            // OpenOrCreate creates an empty limits file when none exists; FileShare.None denies
            // other opens of the file while this stream holds it.
            validationFactory = new ValidationFactory(new FileStream(limitsFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None));
            customValidator = CreateCustomValidator();

            // The worker starts last, after both validators it uses exist.
            delayThread = new Thread(RunDelayThread);
            delayThread.Start();
        }

        public ViewModelMediator Mediator
        {
            get { return BaseViewModel.mediatorInstance; }
        }

        /// <summary>
        /// Succeeds only when no notification is pending and no run is in progress. Otherwise
        /// results is left untouched, and false tells the caller the results are stale. On success
        /// the caller gets the validator's own list, which the next run clears and refills.
        /// </summary>
        public bool GetLatestDeploymentInvalidResults(ref List<IValidationResult> results)
        {
            lock (requestAndExcuteLock)
            {
                if (!messages.Any() && !executing)
                {
                    results = deploymentInvalidResults;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The inverse of the condition GetLatestDeploymentInvalidResults checks: true while a
        /// notification waits out its delay or a run is in progress.
        /// </summary>
        public bool IsExecuting()
        {
            lock (requestAndExcuteLock)
            {
                if (!messages.Any() && !executing)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Debounce example: notifications at 0 ms and 300 ms, with a check at 900 ms, find the
        /// newest 600 ms old, so both are cleared and only one run happens. A check at 700 ms would
        /// keep waiting, since 400 ms is not over 500.
        /// </summary>
        private void RunDelayThread()
        {
            while (!exit)
            {
                lock (requestAndExcuteLock)
                {
                    if (messages.Any())
                    {
                        var time = messages.Last();
                        if ((DateTime.Now - time).TotalMilliseconds > 500)
                        {
                            messages.Clear();
                            executing = true;
                        }
                    }
                }

                // Validation runs outside the lock, so notifications arriving meanwhile are queued
                // and start a later run.
                if (executing)
                {
                    ValidateAll();
                    Mediator.NotifyColleagues("UpdateViewModel", null, null);
                    executing = false;
                }

                Thread.Sleep(250);
            }
        }
        #region IViewModelColleague Members       
        /// <summary>
        /// Records only the arrival time; the worker reads the configuration itself when the delay
        /// expires, so a burst of edits causes one run.
        /// </summary>
        public void MessageNotification(string message, object source, object args)
        {
            if (message == "DeploymentConfigProcessed")
            {
                lock (requestAndExcuteLock)
                {
                    messages.Add(DateTime.Now);
                }
            }
        }
        #endregion

        /// <summary>
        /// Requires the "FN" parameter of plans 0 and 1 to have a length from 1 to
        /// FileNameHelper.FILENAME_MAX_LENGTH. These rules are merged into a fresh factory,
        /// separate from the limits-file one.
        /// </summary>
        private IValidator CreateCustomValidator()
        {
            var countCondition = new List<ICondition>
            {
                new LengthRangeCondition(1, FileNameHelper.FILENAME_MAX_LENGTH)
            };

            var key = new Key { FWVersion = new Version() };   // rules for any instrument; Key compares firmware versions
            var ruleDefinitions = new List<Rule>
            {
                new Rule(key, "ValueRange", ValidationLevel.Error, null, "PLAN", 0, "FN", countCondition),
                new Rule(key, "ValueRange", ValidationLevel.Error, null, "PLAN", 1, "FN", countCondition),
            };
            var validationFactory = new ValidationFactory();
            validationFactory.MergeRuleDefinitions(ruleDefinitions);
            return validationFactory.CreateValidator(key);
        }

        /// <summary>
        /// Validates the whole configuration once per plan with a validator chosen for that plan's
        /// key, keeping only the results whose Idx equals the plan index. For example, with two
        /// plans at different frequencies, plan 0's results come from the plan-0 key and plan 1's
        /// from the plan-1 key.
        /// </summary>
        public List<ValidationResult> ValidateDeploymentConfig(DeploymentConfig deploymentConfig)
        {
            var result = new List<ValidationResult>();

            for (int i = 0; i < deploymentConfig.PlanConfig.Count(); i++)
            {
                // With no season config the comparison yields null rather than false, so plan 1 is
                // still validated.
                if (i == 1 && deploymentConfig.SeasonConfig?.Enable1 == false)   // without a season, plan 1 is the wizard's alternating plan
                {
                    continue;
                }

                // a plan without an average (burst only) is narrow band without multiplexing, as TurbConsqVM shows it
                var profileConfig = deploymentConfig.ProfileConfig?.Length > i ? deploymentConfig.ProfileConfig[i] : null;
                var instrumentType = InstrumentId.GetType(configuration.BBPInfo.Id.InstrumentName);
                var key = new Key(instrumentType.ToString(),
                configuration.BBPInfo.Sensors.Frequency,
                new Version(configuration.BBPInfo.Hardware.FWVersion, configuration.BBPInfo.Hardware.FWVersionMinor),
                deploymentConfig.PlanConfig[i].Frequency,
                profileConfig?.BandwidthSelection ?? Bandwidth.NARROW,
                profileConfig?.MultiplexorSelection ?? false);

                var validator = validationFactory.CreateValidator(key);
                validator.Validate(deploymentConfig);

                foreach (var deploymentInvalidResult in validator.GetResults().InvalidResults())
                {
                    if (deploymentInvalidResult.Idx == i)
                    {
                        result.Add(deploymentInvalidResult);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Order: limit-file results, file-name results, dynamic rules per plan, then the burst
        /// sample check. The event is raised only after all of them are added, so subscribers get a
        /// complete set.
        /// </summary>
        private void ValidateAll()
        {
            deploymentInvalidResults.Clear();
            deploymentInvalidResults.AddRange(ValidateDeploymentConfig(deploymentConfig));

            customValidator.Validate(deploymentConfig);
            foreach (var incomingDeploymentInvalidResult in customValidator.GetResults().InvalidResults())
            {
                deploymentInvalidResults.Add(incomingDeploymentInvalidResult);
            }

            for (int i = 0; i < deploymentConfig.PlanConfig.Length; i++)
            {
                var validationResults = ValidateDynamicRules(deploymentConfig, i);
                foreach (var validationResult in validationResults)
                {
                    // The dynamic rules are defined for index 0 and run on one plan at a time, so
                    // the real plan index is stamped here; RaiseValidationResultEvent filters on
                    // it.
                    validationResult.Idx = i;
                    deploymentInvalidResults.Add(validationResult);
                }
            }

            foreach (var incomingDeploymentInvalidResult in ValidateAdditional(deploymentConfig))
            {
                deploymentInvalidResults.Add(incomingDeploymentInvalidResult);
            }

            RaiseValidationResultEvent();

        }

        /// <summary>
        /// Checks only plan 0: with burst enabled, NSamples must not exceed the maximum computed
        /// from burst interval, sampling rate and current sample count. The error carries the range
        /// 0 to maxNS and the class name BurstConfig.
        /// </summary>
        private List<IValidationResult> ValidateAdditional(DeploymentConfig deploymentConfig)
        {
            var results = new List<IValidationResult>();
            if (deploymentConfig.BurstConfig != null && deploymentConfig.PlanConfig[0].BurstEnabled)
            {
                //Ensure NS don't exceed max given some other params
                int maxNS = AD2CP.Shared.BBPShared.CalcMaxNSburst((int)deploymentConfig.PlanConfig[0].BurstInterval,
                    (float)deploymentConfig.BurstConfig[0].SamplingRate, (int)deploymentConfig.BurstConfig[0].NSamples);
                if (deploymentConfig.BurstConfig[0].NSamples > maxNS)
                {
                    results.Add(new ValidationResult(false, ResultType.Error, "Number of samples is too big", "NS",
                        "NSamples",
                        0, deploymentConfig.BurstConfig[0].NSamples,
                        new List<ICondition> { new LengthRangeCondition(0, maxNS) })
                    { ClassName = nameof(BurstConfig) });
                }
            }

            return results;
        }

        /// <summary>
        /// Builds rules from one plan's current values and checks its profile and plan. "AI" must
        /// be at least the computed minimum, "MIAVG" at least the average interval, and "NPING"
        /// from 1 to the computed maximum.
        /// </summary>
        private List<ValidationResult> ValidateDynamicRules(DeploymentConfig deploymentConfig, int idx)
        {
            
            SeasonConfig sc = deploymentConfig.SeasonConfig;
            PlanConfig plan = deploymentConfig.PlanConfig[idx];
            ProfileConfig profileConfig = deploymentConfig.ProfileConfig?.Length > idx ? deploymentConfig.ProfileConfig[idx] : null;
            if (profileConfig == null)
            {
                return new List<ValidationResult>();   // burst only plan: the average rules do not apply
            }
            
            var isAdvancedMode = true;

            int nEchograms = 0;
            bool pulseCompEnabled = false;
            // Echo sounder settings count only when this index's burst has EchoSounder set and an
            // echo sounder config exists; otherwise no echograms and no pulse compression feed the
            // calculations.
            if (deploymentConfig.BurstConfig != null && deploymentConfig.BurstConfig[idx].EchoSounder && deploymentConfig.EchoSounderConfig != null)
            {
                var esConfig = deploymentConfig.EchoSounderConfig[idx];
                nEchograms = esConfig?.NEchograms ?? 0;
                pulseCompEnabled = esConfig?.PulseCompEnabled ?? false;
            }

            // An NBeams of 0 is replaced by the sensors' MaxBeams, so the calculations never get
            // zero beams.
            ushort nbeams = profileConfig.NBeams == 0 ? configuration.BBPInfo.Sensors.MaxBeams : profileConfig.NBeams;

            ushort minAI = (ushort)AD2CP.Shared.BBPShared.CalcMinAI(plan.Frequency,
                profileConfig.CellSize, (int)profileConfig.NCells, profileConfig.BlankingDistance,
                                            (profileConfig.MultiplexorSelection ? 1 : 0), nbeams,
                                            profileConfig.Altimeter, profileConfig.IceTrack,
                                            (plan.BurstEnabled),
                                            nEchograms, pulseCompEnabled);


            var key = new Key { FWVersion = new Version() };   // rules for any instrument; Key compares firmware versions
            var rules = new List<Rule>
            {
                new Rule(key, "ValueRange", ValidationLevel.Error, null, "AVG", 0,
                "AI", new List<ICondition> { new BorderCondition<ushort>(BorderType.Lower, minAI, true) }),
            };

            //Interval Check
            if (sc != null && sc.Enable1)
            {
                // Example: AverageInterval 60 with Enable1 on requires "MIAVG" of at least 64;
                // with it off, or with no season config, at least 60.
                rules.Add(new Rule(key, "ValueRange", ValidationLevel.Error, null,
                    "PLAN", 0, "MIAVG",
                    new List<ICondition>
                    {
                            new BorderCondition<ushort>(BorderType.Lower, (ushort) (profileConfig.AverageInterval+4), true)
                    }));
            }
            else
            {
                rules.Add(new Rule(key, "ValueRange", ValidationLevel.Error, null,
                    "PLAN", 0, "MIAVG",
                    new List<ICondition>
                    {
                            new BorderCondition<ushort>(BorderType.Lower, profileConfig.AverageInterval, true)
                    }));
            }


            ushort maxAllowPings = (ushort)AD2CP.Shared.BBPShared.CalcMaxPingsAI(plan.Frequency, (int)profileConfig.AverageInterval,
                profileConfig.CellSize, (int)profileConfig.NCells, profileConfig.BlankingDistance,
                (profileConfig.MultiplexorSelection ? 1 : 0), nbeams,
                profileConfig.Altimeter, profileConfig.IceTrack,
                (plan.BurstEnabled), nEchograms,
                pulseCompEnabled, isAdvancedMode);

            rules.Add(new Rule(key, "ValueRange", ValidationLevel.Error, null, "AVG", 0,
                "NPING", new List<ICondition>
                {
                        new RangeCondition<ushort>(new List<GenericRange<ushort>>
                        {
                            new GenericRange<ushort>(1, maxAllowPings,GenericRangeType.Inclusive),
                        }),
                }));

            // A fresh factory holds only these computed rules, so the limits-file rules are not
            // run again here.
            var ruleFactory = new ValidationFactory();
            ruleFactory.MergeRuleDefinitions(rules);

            var results = new List<ValidationResult>();

            // One validator checks the profile and then the plan, and invalid results are
            // collected after each call.
            var validator = ruleFactory.CreateValidator(key);
            validator.Validate(profileConfig);
            results.AddRange(validator.GetResults().InvalidResults());

            validator.Validate(plan);
            results.AddRange(validator.GetResults().InvalidResults());

            return results;
        }

        /// <summary>
        /// Only signals the loop and stops new messages; a run already in progress can still raise
        /// the event after Dispose returns.
        /// </summary>
        public void Dispose()
        {
            exit = true;
            Mediator.Unregister(this, new[] { "DeploymentConfigProcessed" });
        }
    }
}
