/*
 * Fills the validation rule store with the instrument's deployment parameter limits. For AD2CP
 * instruments both dual-frequency licenses are checked before any work starts. The background task
 * loads the RuleManager from the limits file if none was injected. For each limit key it asks the
 * instrument for limits only when no rules exist for that key yet, converts them to rules with the
 * instrument's default config and merges them. At the end the whole rule set is written back over
 * the limits file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.SeaConfig.Core.DeployWizardModel;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>
    /// Service for the deloyment parmaeter limit downloads.
    /// </summary>
    public class DeployLimitService : IDeployLimitService
    {
        /// <summary>
        /// Definition of the logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DeployLimitService));

        /// <summary>
        /// The applications core context
        /// </summary>
        private CoreContext coreContext;

        /// <summary>
        /// the instrument to get the limints from for validation
        /// </summary>
        private IInstrument instrument;

        /// <summary>
        /// the Rule manager the save/update the limits in
        /// </summary>
        private RuleManager ruleManager;

        /// <summary>
        /// Constructor for deployment limit services.
        /// </summary>
        /// <param name="coreContext">Core context to work with.</param>
        /// <param name="instrument">The instrument</param>
        /// <param name="ruleManager">The rule Manager</param>
        public DeployLimitService(CoreContext coreContext, IInstrument instrument,RuleManager ruleManager = null)
        {
            this.coreContext = coreContext;
            this.instrument = instrument;
            this.ruleManager = ruleManager;
        }

        /// <summary>
        /// Updates the limits.
        /// </summary>
        /// <param name="cancellationToken">cancel if requested.</param>
        /// <param name="progress">How much of the update is completed.</param>
        public Task<bool> UpdateLimitsFileAsync(CancellationToken cancellationToken, IProgress<double> progress)
        {
            // These checks run before Task.Run, so a missing license throws straight to the caller
            // instead of faulting the returned task.
            if(InstrumentId.GetType(instrument.Configuration.BBPInfo.Id.InstrumentName)==InstrumentType.AD2CP)
            {
                if(!LicenseChecker.HasLicense(instrument,License.DualLowFreq))
                {
                    throw new InstrumentArgumentException("Dual low frequency license is missing.");
                }
                if (!LicenseChecker.HasLicense(instrument, License.DualHighFreq))
                {
                    throw new InstrumentArgumentException("Dual high frequency license is missing.");
                }
            }
            return Task.Run(() =>
            {
                var progressNumber = 0.0;

                if (ruleManager == null)
                {
                    // Created on the first call and kept in the field, so later calls reuse the
                    // rules already loaded. OpenOrCreate creates an empty file if none exists.
                    ruleManager = new RuleManager(new System.IO.FileStream(coreContext.LimitsFilePath,System.IO.FileMode.OpenOrCreate,System.IO.FileAccess.Read,System.IO.FileShare.None));
                }

                var bbpInfo = instrument.Configuration.BBPInfo;
                var defaultConfig = instrument.GetDefaultConfig();
                var allLimits = instrument.GetDeployConfigLimitKey();
                // Each key advances progress equally, for example 4 keys give 25% each. With no
                // keys the loop does not run, and only the final 100 is reported.
                var increment = 100.0 / allLimits.Count;
                var type = InstrumentId.GetType(bbpInfo.Id.InstrumentName);
                log.Debug("Updating limits startet");
                foreach(var limits in allLimits)
                {
                    // Rules are cached per instrument type, sensor frequency, firmware
                    // major.minor, and the limit's frequency, bandwidth and multiplexor. A
                    // firmware change therefore produces new keys.
                    var key = new Key(type.ToString(), bbpInfo.Sensors.Frequency, new Version((int)bbpInfo.Hardware.FWVersion, (int)bbpInfo.Hardware.FWVersionMinor), limits.Frequency, limits.Bandwidth, limits.Multiplexor);

                    // Only keys with no rules yet are queried from the instrument, which keeps
                    // repeat runs from fetching limits again.
                    if (!ruleManager.HasRules(key))
                    {
                        var instConfigLimit = instrument.GetInstrumentConfigLimit(limits);

                        var bbpConfigLimits = new BBPConfigLimits
                        {
                            PlanLimits = instConfigLimit.PlanConfigLimits,
                            ProfileLimits = instConfigLimit.ProfileConfigLimits,
                            BurstConfigLimits = instConfigLimit.BurstConfigLimits,
                            BurstHrConfigLimits = instConfigLimit.BurstHrConfigLimits,
                            EchoSounderConfigLimits = instConfigLimit.EchoSounderConfigLimits,
                            BTConfigLimits = instConfigLimit.BTConfigLimits,
                            TmAvgLimits = instConfigLimit.TmAvgConfigLimits,
                            TmBottomTrackLimits = instConfigLimit.TmBottomTrackConfigLimits,
                            AlternateLimits = instConfigLimit.AlternateConfigLimits,
                            WaveProcessingConfigLimits = instConfigLimit.WaveProcessingConfigLimits,
                            TmWaveConfigLimits = instConfigLimit.TmWaveConfigLimits,
                            MiscLimits = instConfigLimit.MiscConfigLimits,
                        };
                        var rules = RulesSerializer.RulesFromLimits(key, bbpConfigLimits, defaultConfig);
                        ruleManager.MergeRule(rules);
                    }

                    progressNumber += increment;
                    // Report is called without a null check, so callers must pass a progress
                    // object.
                    progress.Report(progressNumber);
                    log.Debug("Updating limits: "+progressNumber.ToString()+"%");
                }
                try
                {
                    // FileMode.Create truncates the file and rewrites the whole merged rule set. A
                    // failed save is only logged at debug level, and the task still returns true.
                    ruleManager.SaveRule(new System.IO.FileStream(coreContext.LimitsFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None));
                }
                catch(Exception e)
                {
                    log.Debug("Unable to save rule: "+e.Message);
                }

                // Forces exactly 100 at the end, because the summed increments may not land on it.
                progressNumber = 100.0;
                progress.Report(progressNumber);
                log.Debug("Updating limits done!");
                return true;
            });
        }
    }
}
