using Calsatra.AD2CP.Shared;
using Calsatra.Core;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// View Model for the EchoSounder Page.
    /// </summary>
    public class EchoSounderViewModel : ContentViewModel
    {
        /// <summary>
        /// Ad2cp configuration.
        /// </summary>
        private AD2CPConfiguration ad2cpConfiguration;

        /// <summary>
        /// Plan configuration.
        /// </summary>
        private PlanConfig planConfig;

        /// <summary>
        /// Echosounder configuration.
        /// </summary>
        private EchoSounderConfig echoSounderConfig;

        /// <summary>
        /// Deployment configuration extension.
        /// </summary>
        private DeploymentConfigExtension deploymentConfigExtension;

        /// <summary>
        /// Core context for general checks.
        /// </summary>
        private CoreContext coreContext;

        /// <summary>
        /// Profile start values.
        /// </summary>
        private MinMaxValue<float> profileStart;

        /// <summary>
        /// Profile end values.
        /// </summary>
        private MinMaxValue<float> profileEnd;

        /// <summary>
        /// Depth cell size values.
        /// </summary>
        private MinMaxValue<float> cellSize;

        /// <summary>
        /// Frequency one options list.
        /// </summary>
        private ListCollectionView frequency1Options;

        /// <summary>
        /// Frequency two options list.
        /// </summary>
        private ListCollectionView frequency2Options;

        /// <summary>
        /// Frequency three options list.
        /// </summary>
        private ListCollectionView frequency3Options;

        /// <summary>
        /// Echo frequency one pings per profile options list.
        /// </summary>
        private ListCollectionView nBinFreq1Options;

        /// <summary>
        /// Echo frequency two pings per profile options list.
        /// </summary>
        private ListCollectionView nBinFreq2Options;

        /// <summary>
        /// Echo frequency three pings per profile options list.
        /// </summary>
        private ListCollectionView nBinFreq3Options;

        /// <summary>
        /// Frequency One Xmit values.
        /// </summary>
        private MinMaxValue<float> xmitFreq1;

        /// <summary>
        /// Frequency Two Xmit values.
        /// </summary>
        private MinMaxValue<float> xmitFreq2;

        /// <summary>
        /// Frequency Three Xmit values.
        /// </summary>
        private MinMaxValue<float> xmitFreq3;

        /// <summary>
        /// Frequency One Power level values.
        /// </summary>
        private MinMaxValue<float> powerLevel1;

        /// <summary>
        /// Frequency Two Power level values.
        /// </summary>
        private MinMaxValue<float> powerLevel2;

        /// <summary>
        /// Frequency Three Power level values.
        /// </summary>
        private MinMaxValue<float> powerLevel3;

        /// <summary>
        /// Applications.
        /// </summary>
        private ApplicationConfig appdeploymentConfig;

        /// <summary>
        /// Resolver to update values based on restrictions.
        /// </summary>
        private DeployConfigConditionResolver conditionResolver;

        /// <summary>
        /// True if alternating is enabled.
        /// </summary>
        private bool isAlternating;

        /// <summary>
        /// True if alternating read only.
        /// </summary>
        private bool isAlternatingReadOnly;

        /// <summary>
        /// True while the frequency properties are being refreshed, so that their setters are ignored.
        /// </summary>
        private bool uiHelp_FrequencyUpdating;

        /// <summary>
        /// Initializes a new instance of the EchoSounderViewModel class.
        /// </summary>
        /// <param name="ad2CPConfiguration">Ad2CP configuration.</param>
        /// <param name="planConfig">Plan configuration.</param>
        /// <param name="echoSounderConfig">Echosounder configuration.</param>
        /// <param name="deploymentConfigExtension">Deploymentconfig extension.</param>
        /// <param name="appdeploymentConfig">Deployment configuration.</param>
        /// <param name="conditionResolver">Resolver to update values based on restrictions.</param>
        /// <param name="isAlternating">True if alternating is enabled.</param>
        /// <param name="coreContext">Global help view parameters.</param>
        public EchoSounderViewModel(AD2CPConfiguration ad2CPConfiguration, PlanConfig planConfig, EchoSounderConfig echoSounderConfig, DeploymentConfigExtension deploymentConfigExtension, ApplicationConfig appdeploymentConfig, DeployConfigConditionResolver conditionResolver, bool isAlternating, CoreContext coreContext)
        {
            this.ad2cpConfiguration = ad2CPConfiguration;
            this.conditionResolver = conditionResolver;

            this.planConfig = planConfig;
            this.echoSounderConfig = echoSounderConfig;
            this.appdeploymentConfig = appdeploymentConfig;
            this.deploymentConfigExtension = deploymentConfigExtension;
            this.isAlternating = isAlternating;
            // Evaluated once here. Later changes to the application or to IsAlternating do not
            // recompute it.
            this.isAlternatingReadOnly = isAlternating && (this.BurstApp == Application.BurstWaves ||
                                                           this.BurstApp == Application.BurstWaveHeight ||
                                                           this.BurstApp == Application.BurstTide);
            this.coreContext = coreContext;
            // Only the value writes through to the config; the min and max setters are no-ops
            // because the limits come from the resolver on each read.
            this.profileStart = new MinMaxValue<float>(
                () => echoSounderConfig.BlankingDistance,
                x => { echoSounderConfig.BlankingDistance = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.BlankingDistance).Min,
                x => { },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.BlankingDistance).Max,
                x => { });

            // The start is stored as the desired range, and the end profile is stored 10% further
            // out, both rounded to 3 decimals. The max is floor(max echo range / 1.1), so the end
            // profile stays within the echo range. For example, a max echo range of 100 gives 100
            // / 1.1 = 90.9, floored to 90; choosing 90 stores an end profile of 99. The min is the
            // blanking distance, so the range cannot end before it starts.
            this.profileEnd = new MinMaxValue<float>(
                () => deploymentConfigExtension.EchoSounderDesiredRange,
                x => { deploymentConfigExtension.EchoSounderDesiredRange = (float)Math.Round(x, 3); deploymentConfigExtension.EchoSounderEndProfile = (float)Math.Round(x * 1.10, 3); },
                () => echoSounderConfig.BlankingDistance,
                x => { },
                () => (float)(Math.Floor(BBPShared.GetMaxEchoRange(planConfig.Frequency) / 1.1)),
                x => { });

            this.cellSize = new MinMaxValue<float>(
                () => echoSounderConfig.CellSize,
                x => { echoSounderConfig.CellSize = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.CellSize).Min,
                x => { },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.CellSize).Max,
                x => { });

            // The transmit maximum depends on the frequency currently selected for this echogram,
            // so changing Frequency1 moves the limit.
            this.xmitFreq1 = new MinMaxValue<float>(
                () => echoSounderConfig.XmitFreq1,
                x => { echoSounderConfig.XmitFreq1 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.XmitFreq1).Min,
                x => { },
                () => BBPShared.GetMaxEchoXmit(echoSounderConfig.Frequency1),
                x => { });

            this.powerLevel1 = new MinMaxValue<float>(
                () => echoSounderConfig.PowerLevelFreq1,
                x => { echoSounderConfig.PowerLevelFreq1 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq1).Min,
                x => { },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq1).Max,
                x => { });

            this.xmitFreq2 = new MinMaxValue<float>(
                () => echoSounderConfig.XmitFreq2,
                x => { echoSounderConfig.XmitFreq2 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.XmitFreq2).Min,
                x => { },
                () => BBPShared.GetMaxEchoXmit(echoSounderConfig.Frequency2),
                x => { });

            this.powerLevel2 = new MinMaxValue<float>(
                () => echoSounderConfig.PowerLevelFreq2,
                x => { echoSounderConfig.PowerLevelFreq2 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq2).Min,
                x => { },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq2).Max,
                x => { });

            this.xmitFreq3 = new MinMaxValue<float>(
                () => echoSounderConfig.XmitFreq3,
                x => { echoSounderConfig.XmitFreq3 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.XmitFreq3).Min,
                x => { },
                () => BBPShared.GetMaxEchoXmit(echoSounderConfig.Frequency3),
                x => { });

            this.powerLevel3 = new MinMaxValue<float>(
                () => echoSounderConfig.PowerLevelFreq3,
                x => { echoSounderConfig.PowerLevelFreq3 = x; },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq3).Min,
                x => { },
                () => this.conditionResolver.GetRange(() => echoSounderConfig.PowerLevelFreq3).Max,
                x => { });

            // Applied at construction as well, so a disallowed F2 or F3 from a loaded config is
            // cleared before the page is shown.
            this.RestrictAdditionalEchograms();
        }

        #region Properties
        /// <summary>
        /// Gets the instrument type, based on the instrument name.
        /// </summary>
        public InstrumentType InstrumentType => InstrumentId.GetType(this.ad2cpConfiguration.BBPInfo.Id.InstrumentName);

        /// <summary>
        /// Gets if the number of bins are visible or not.
        /// </summary>
        public bool Echogram1BinsVisible
        {
            // Bin selection only matters on the Signature100 and only with pulse compression.
            // Turning compression off also resets the bins to 1.
            get { return this.InstrumentType == InstrumentType.Signature100 && this.Echogram1PulseCompression; }
        }

        /// <summary>
        /// Gets a value indicating whether to show the
        /// Echogram1PulseCompression or not.
        /// </summary>
        public bool Echogram1PulseCompressionVisible
        {
            get { return this.InstrumentType != InstrumentType.Signature250; }
        }

        /// <summary>
        /// Gets the type of burst application.
        /// </summary>
        public Application BurstApp => ApplicationConfigHelper.GetBurstApplication(this.appdeploymentConfig.Application);

        /// <summary>
        /// Gets a value indicating whether to show the
        /// Frequency2, Frequency3, Echogram2PulseComp and Echogram3PulseComp
        /// options based on the mode selections or not.
        /// </summary>
        public bool CanEnableAdditionalEchograms
        {
            get
            {
                // Application is tested with HasFlag, so any combination containing one of these
                // flags counts as a wave burst.
                bool isBurstWaves = this.appdeploymentConfig.Application.HasFlag(Application.BurstWaves)
                                    || this.appdeploymentConfig.Application.HasFlag(Application.BurstWaves5Beams)
                                    || this.appdeploymentConfig.Application.HasFlag(Application.BurstWaveHeight);

                bool isEchosounder = this.appdeploymentConfig.Application.HasFlag(Application.BurstEchoSounder)
                                     || this.appdeploymentConfig.Application.HasFlag(Application.ExtBurstEchoSounder);

                // Only one case blocks additional echograms: a Signature250 that combines a wave
                // burst with an echo sounder burst.
                return !(this.InstrumentType == InstrumentType.Signature250 && isBurstWaves && isEchosounder);
            }
        }

        /// <summary>
        /// Gets the range step to be used by the UI.
        /// </summary>
        public double RangeStep { get { return 0.001; } }

        /// <summary>
        /// Gets the xmit step to be used by the UI.
        /// </summary>
        public double XmitStep { get { return 0.001; } }

        /// <summary>
        /// Gets or sets a value indicating whether it is an alternating measurement of two scenarios or not.
        /// </summary>
        public bool IsAlternating
        {
            get { return this.isAlternating; }
            set { this.isAlternating = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether alternating is read only or not.
        /// </summary>
        public bool IsAlternatingReadOnly
        {
            get { return this.isAlternatingReadOnly; }
            set { this.isAlternatingReadOnly = value; }
        }

        /// <summary>
        /// Gets or sets the distance to the start of the profiling range.
        /// </summary>
        [Description("Specifies the distance to the start\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileStart
        {
            get { return this.profileStart; }
            set { this.profileStart = value; }
        }

        /// <summary>
        /// Gets or sets the vertical length of each depth cell in the profile.
        /// Standard deviation (accuracy) of the velocity measurements is
        /// inversely proportional to the depth cell size (larger depth cells
        /// give smaller standard deviations.
        /// </summary>
        [Description("Specifies the vertical length of each depth cell in the profile.\r\nStandard deviation (accuracy) of the velocity measurements is\r\ninversely proportional to the depth cell size (larger depth cells\r\ngive smaller standard deviations.")]
        public MinMaxValue<float> CellSize
        {
            get { return this.cellSize; }
            set { this.cellSize = value; }
        }

        /// <summary>
        /// Gets or sets the distance to the end of the profiling range.
        /// </summary>
        [Description("Specifies the distance to the end\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileEnd
        {
            get { return this.profileEnd; }
            set { this.profileEnd = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first Echogram is enabled or not.
        /// </summary>
        public bool Echogram1Enabled
        {
            get { return this.echoSounderConfig.Frequency1 != 0; }

            // Enabling picks the first numeric entry in the current option list, which skips
            // "Disable". If there is none, the frequency stays 0 and the echogram stays disabled.
            // Disabling always writes 0.
            set
            {
                // Find the first frequency value that can be parsed into a ushort and is available in the chosen option list
                string firstValidFreq = Frequency1Options.Cast<string>().FirstOrDefault(p => ushort.TryParse(p, out _));
                this.echoSounderConfig.Frequency1 = (ushort)(value && firstValidFreq != null ? ushort.Parse(firstValidFreq) : 0);
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the second Echogram is enabled or not.
        /// </summary>
        public bool Echogram2Enabled
        {
            get { return this.echoSounderConfig.Frequency2 != 0; }

            set
            {
                // Find the first frequency value that can be parsed into a ushort and is available in the chosen option list
                string firstValidFreq = Frequency2Options.Cast<string>().FirstOrDefault(p => ushort.TryParse(p, out _));
                this.echoSounderConfig.Frequency2 = (ushort)(value && firstValidFreq != null ? ushort.Parse(firstValidFreq) : 0);
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the third Echogram is enabled or not.
        /// </summary>
        public bool Echogram3Enabled
        {
            get { return this.echoSounderConfig.Frequency3 != 0; }

            set
            {
                // Find the first frequency value that can be parsed into a ushort and is available in the chosen option list
                string firstValidFreq = Frequency3Options.Cast<string>().FirstOrDefault(p => ushort.TryParse(p, out _));
                this.echoSounderConfig.Frequency3 = (ushort)(value && firstValidFreq != null ? ushort.Parse(firstValidFreq) : 0);
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// This writes the config directly and does not notify the mediator. Callers rely on the
        /// property change events raised afterwards.
        /// </summary>
        private void RestrictAdditionalEchograms()
        {
            // If the additional echograms are allowed, do not disable any echograms
            if (this.CanEnableAdditionalEchograms)
            {
                return;
            }

            // Disable echograms 2 and 3
            this.echoSounderConfig.Frequency2 = 0;
            this.echoSounderConfig.Frequency3 = 0;
        }

        /// <summary>
        /// Gets or sets a value indicating whether pulse compensation for the first Frequency is enabled or not.
        /// </summary>
        public bool Echogram1PulseCompression
        {
            get { return this.echoSounderConfig.PulseCompFreq1; }

            set
            {
                this.echoSounderConfig.PulseCompFreq1 = value;
                // With compression off, the bin count is forced back to 1, so a stale value from a
                // previous compressed setup is not kept.
                if (!this.echoSounderConfig.PulseCompFreq1)
                {
                    this.echoSounderConfig.NBinFreq1 = 1;
                }

                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pulse compensation for the second Frequency is enabled or not.
        /// </summary>
        public bool Echogram2PulseCompression
        {
            get { return this.echoSounderConfig.PulseCompFreq2; }

            set
            {
                this.echoSounderConfig.PulseCompFreq2 = value;
                if (!this.echoSounderConfig.PulseCompFreq2)
                {
                    this.echoSounderConfig.NBinFreq2 = 1;
                }

                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pulse compensation for the third Frequency is enabled or not.
        /// </summary>
        public bool Echogram3PulseCompression
        {
            get { return this.echoSounderConfig.PulseCompFreq3; }

            set
            {
                this.echoSounderConfig.PulseCompFreq3 = value;
                if (!this.echoSounderConfig.PulseCompFreq3)
                {
                    this.echoSounderConfig.NBinFreq3 = 1;
                }

                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets the Frequency1.
        /// </summary>
        [Description("Specifies the F1 frequency.")]
        public string Frequency1
        {
            get
            {
                // 0 is shown as "Disable", which is the same text the option lists use in place of
                // "0".
                if (this.echoSounderConfig.Frequency1 <= 0)
                {
                    return "Disable";
                }

                return this.echoSounderConfig.Frequency1.ToString();
            }

            set
            {
                // Bindings may write back while the frequencies are being refreshed. Ignoring
                // those writes keeps them from overwriting the config or starting another
                // ModeParameterChanged round.
                if (this.uiHelp_FrequencyUpdating == false)
                {
                    ushort temp;
                    // Any text that does not parse as a ushort, including "Disable", disables this
                    // echogram by storing 0.
                    if (ushort.TryParse(value, out temp))
                    {
                        this.echoSounderConfig.Frequency1 = temp;
                    }
                    else
                    {
                        this.echoSounderConfig.Frequency1 = 0;
                    }

                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Frequency2.
        /// </summary>
        [Description("Specifies the F2 frequency.")]
        public string Frequency2
        {
            get
            {
                if (this.echoSounderConfig.Frequency2 <= 0)
                {
                    return "Disable";
                }

                return this.echoSounderConfig.Frequency2.ToString();
            }

            set
            {
                if (this.uiHelp_FrequencyUpdating == false)
                {
                    ushort temp;
                    if (ushort.TryParse(value, out temp))
                    {
                        this.echoSounderConfig.Frequency2 = temp;
                    }
                    else
                    {
                        this.echoSounderConfig.Frequency2 = 0;
                    }

                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Frequency3.
        /// </summary>
        [Description("Specifies the F3 frequency.")]
        public string Frequency3
        {
            get
            {
                if (this.echoSounderConfig.Frequency3 <= 0)
                {
                    return "Disable";
                }

                return this.echoSounderConfig.Frequency3.ToString();
            }

            set
            {
                if (this.uiHelp_FrequencyUpdating == false)
                {
                    ushort temp;
                    if (ushort.TryParse(value, out temp))
                    {
                        this.echoSounderConfig.Frequency3 = temp;
                    }
                    else
                    {
                        this.echoSounderConfig.Frequency3 = 0;
                    }

                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Frequency1Options.
        /// </summary>
        public ListCollectionView Frequency1Options
        {
            get
            {
                // A new list is built on every read, so the options always follow the current
                // resolver restrictions.
                var frequencyOption = this.conditionResolver.GetValues(() => this.echoSounderConfig.Frequency1).Select(s => s.ToString()).ToList();
                var index = frequencyOption.FindIndex(ind => ind.Equals("0"));
                if (index >= 0)
                {
                    frequencyOption[index] = "Disable";
                }

                // Without a multi frequency license only a single frequency is allowed, except on
                // the Signature100.
                if (this.InstrumentType != InstrumentType.Signature100 && !this.HasMultiFrequencyLicense)
                {
                    frequencyOption = this.LimitToSingleFrequency(frequencyOption);
                }

                return new ListCollectionView(frequencyOption);
            }

            set { this.frequency1Options = value; }
        }

        /// <summary>
        /// Gets or sets the Frequency2Options.
        /// </summary>
        public ListCollectionView Frequency2Options
        {
            get
            {
                var frequencyOption = this.conditionResolver.GetValues(() => this.echoSounderConfig.Frequency2).Select(s => s.ToString()).ToList();
                var index = frequencyOption.FindIndex(ind => ind.Equals("0"));
                if (index >= 0)
                {
                    frequencyOption[index] = "Disable";
                }

                // Without a multi frequency license only a single frequency is allowed, except on signature 100
                if (this.InstrumentType != InstrumentType.Signature100 && !this.HasMultiFrequencyLicense)
                {
                    frequencyOption = this.LimitToSingleFrequency(frequencyOption);
                }

                return new ListCollectionView(frequencyOption);
            }

            set { this.frequency2Options = value; }
        }

        /// <summary>
        /// Gets or sets the Frequency3Options.
        /// </summary>
        public ListCollectionView Frequency3Options
        {
            get
            {
                var frequencyOption = this.conditionResolver.GetValues(() => this.echoSounderConfig.Frequency3).Select(s => s.ToString()).ToList();
                var index = frequencyOption.FindIndex(ind => ind.Equals("0"));
                if (index >= 0)
                {
                    frequencyOption[index] = "Disable";
                }

                // Without a multi frequency license only a single frequency is allowed, except on signature 100
                if (this.InstrumentType != InstrumentType.Signature100 && !this.HasMultiFrequencyLicense)
                {
                    frequencyOption = this.LimitToSingleFrequency(frequencyOption);
                }

                return new ListCollectionView(frequencyOption);
            }

            set { this.frequency3Options = value; }
        }

        public bool HasMultiFrequencyLicense => LicenseChecker.Include(this.ad2cpConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.MultiFrequency);

        /// <summary>
        /// Keeps at most "Disable" followed by the instrument's default frequency, and only if each
        /// is already offered. The result can be empty.
        /// </summary>
        private List<string> LimitToSingleFrequency(List<string> stringList)
        {
            var result = new List<string>();

            if (stringList.Contains("Disable"))
            {
                result.Add("Disable");
            }

            // For an unknown instrument type the default is 0. Since "0" was already replaced by
            // "Disable", the result then holds "Disable" at most.
            var defaultFreq = this.GetDefaultFrequency().ToString();
            if (stringList.Contains(defaultFreq))
            {
                result.Add(defaultFreq);
            }

            return result;
        }

        private ushort GetDefaultFrequency()
        {
            switch (this.InstrumentType)
            {
                case InstrumentType.Signature100:
                    return 70;

                case InstrumentType.Signature250:
                    return 500;

                case InstrumentType.Signature500:
                    return 500;

                case InstrumentType.Signature1000:
                    return 1000;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets or sets the NBinFreq1.
        /// </summary>
        [Description("Specifies the F1 frequency bins.")]
        public ushort NBinFreq1
        {
            get { return this.echoSounderConfig.NBinFreq1; }

            set
            {
                this.echoSounderConfig.NBinFreq1 = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets the NBinFreq2.
        /// </summary>
        [Description("Specifies the F2 frequency bins.")]
        public ushort NBinFreq2
        {
            get { return this.echoSounderConfig.NBinFreq2; }

            set
            {
                this.echoSounderConfig.NBinFreq2 = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets the NBinFreq3.
        /// </summary>
        [Description("Specifies the F3 frequency bins.")]
        public ushort NBinFreq3
        {
            get { return this.echoSounderConfig.NBinFreq3; }

            set
            {
                this.echoSounderConfig.NBinFreq3 = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }

        /// <summary>
        /// Gets or sets the NBinFreq1Options.
        /// </summary>
        public ListCollectionView NBinFreq1Options
        {
            get { return new ListCollectionView(this.conditionResolver.GetValues(() => this.echoSounderConfig.NBinFreq1)); }

            set { this.nBinFreq1Options = value; }
        }

        /// <summary>
        /// Gets or sets the NBinFreq2Options.
        /// </summary>
        public ListCollectionView NBinFreq2Options
        {
            get { return new ListCollectionView(this.conditionResolver.GetValues(() => this.echoSounderConfig.NBinFreq2)); }

            set { this.nBinFreq2Options = value; }
        }

        /// <summary>
        /// Gets or sets the NBinFreq3Options.
        /// </summary>
        public ListCollectionView NBinFreq3Options
        {
            get { return new ListCollectionView(this.conditionResolver.GetValues(() => this.echoSounderConfig.NBinFreq3)); }

            set { this.nBinFreq3Options = value; }
        }

        /// <summary>
        /// Gets or sets the XmitFreq1.
        /// </summary>
        [Description("Specifies the F1 transmit length.")]
        public MinMaxValue<float> XmitFreq1
        {
            get { return this.xmitFreq1; }
            set { this.xmitFreq1 = value; }
        }

        /// <summary>
        /// Gets or sets the XmitFreq2.
        /// </summary>
        [Description("Specifies the F2 transmit length.")]
        public MinMaxValue<float> XmitFreq2
        {
            get { return this.xmitFreq2; }
            set { this.xmitFreq2 = value; }
        }

        /// <summary>
        /// Gets or sets the XmitFreq3.
        /// </summary>
        [Description("Specifies the F3 transmit length.")]
        public MinMaxValue<float> XmitFreq3
        {
            get { return this.xmitFreq3; }
            set { this.xmitFreq3 = value; }
        }

        /// <summary>
        /// Gets or sets the PowerLevel1.
        /// </summary>
        [Description("Specifies the F1 transmit acoustic energy level.")]
        public MinMaxValue<float> PowerLevel1
        {
            get { return this.powerLevel1; }
            set { this.powerLevel1 = value; }
        }

        /// <summary>
        /// Gets or sets the PowerLevel2.
        /// </summary>
        [Description("Specifies the F2 transmit acoustic energy level.")]
        public MinMaxValue<float> PowerLevel2
        {
            get { return this.powerLevel2; }
            set { this.powerLevel2 = value; }
        }

        /// <summary>
        /// Gets or sets the PowerLevel3.
        /// </summary>
        [Description("Specifies the F3 transmit acoustic energy level.")]
        public MinMaxValue<float> PowerLevel3
        {
            get { return this.powerLevel3; }
            set { this.powerLevel3 = value; }
        }

        #endregion Properties

        /// <summary>
        /// Function to be called when update from other ViewModel is notified.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <param name="source">The notifier.</param>
        /// <param name="args">Arguments to be transfered.</param>
        public override void MessageNotification(string message, object source, object args)
        {
            // Runs first, so the property values raised below already reflect F2 and F3 being
            // cleared.
            this.RestrictAdditionalEchograms();

            this.OnPropertyChanged("CellSize");
            this.OnPropertyChanged("ProfileStart");
            this.OnPropertyChanged("ProfileEnd");

            // The guard must be set before the frequency events and cleared before the events that
            // follow, so only write-backs caused by these three refreshes are ignored.
            this.uiHelp_FrequencyUpdating = true;
            this.OnPropertyChanged("Frequency1");
            this.OnPropertyChanged("Frequency2");
            this.OnPropertyChanged("Frequency3");
            this.uiHelp_FrequencyUpdating = false;
            this.OnPropertyChanged("Echogram1Enabled");
            this.OnPropertyChanged("Echogram2Enabled");
            this.OnPropertyChanged("Echogram3Enabled");
            this.OnPropertyChanged("CanEnableAdditionalEchograms");
            this.OnPropertyChanged("NBinFreq1");
            this.OnPropertyChanged("NBinFreq2");
            this.OnPropertyChanged("NBinFreq3");

            this.OnPropertyChanged("XmitFreq1");
            this.OnPropertyChanged("XmitFreq2");
            this.OnPropertyChanged("XmitFreq3");
            this.OnPropertyChanged("PowerLevel1");
            this.OnPropertyChanged("PowerLevel2");
            this.OnPropertyChanged("PowerLevel3");
            this.OnPropertyChanged("Echogram1PulseCompression");
            this.OnPropertyChanged("Echogram2PulseCompression");
            this.OnPropertyChanged("Echogram3PulseCompression");
            this.OnPropertyChanged("Echogram1BinsVisible");
        }

        /// <summary>
        /// Dispose the min max values.
        /// </summary>
        public override void Dispose()
        {
            // Each MinMaxValue created in the constructor is disposed here, after the base class.
            base.Dispose();
            this.profileStart.Dispose();
            this.profileEnd.Dispose();
            this.cellSize.Dispose();
            this.xmitFreq1.Dispose();
            this.xmitFreq2.Dispose();
            this.xmitFreq3.Dispose();
            this.powerLevel1.Dispose();
            this.powerLevel2.Dispose();
            this.powerLevel3.Dispose();
        }
    }
}
