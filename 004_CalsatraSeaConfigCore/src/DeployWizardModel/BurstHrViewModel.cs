/*
 * Backs the burst high-resolution settings page of the deploy wizard. Each editable number is
 * wrapped in a MinMaxValue whose getter and setter go straight to the burst HR config or to the
 * deployment config extension. The limits come either from the condition resolver, read live, or
 * from values fixed in the constructor. The constructor also derives the desired range and clamps
 * the stored power level, so those fields change as soon as the page is built. Setters notify
 * colleagues with "ModeParameterChanged". MessageNotification raises changes for the wrapper
 * properties, and Dispose releases every wrapper after the base.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.Windows.PerformanceEstimator;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;
using AD2CPDataModel = Calsatra.Driver.AD2CP.DataModel;
using CollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class BurstHrViewModel : ContentViewModel
    {
        AD2CPDataModel.PlanConfig planConfig;
        AD2CPDataModel.BurstHrConfig burstHrConfig;
        /// <summary>
        /// Holds the derived values the wizard keeps alongside the instrument config: desired
        /// range, end profile, distances and desired velocity range.
        /// </summary>
        DeploymentConfigExtension deploymentConfigExtension;
        CoreContext coreContext;
        MinMaxValue<float> profileStart,
                          profileEnd,
                          cellSize,
                          lag,
                          lag5,
                          distToBottom,
                          distToSurface,
                          velocityRange,
                          powerLevel;
        ApplicationConfig appdeploymentConfig;
        /// <summary>
        /// Answers min/max queries for config members named by a lambda. Most limits below call it
        /// again on every read.
        /// </summary>
        DeployConfigConditionResolver conditionResolver;
        bool isAlternating;
        /// <summary>
        /// True only when alternating and the burst application is waves, wave height or tide.
        /// </summary>
        bool isAlternatingReadOnly;
        public BurstHrViewModel(AD2CPDataModel.PlanConfig planConfig, AD2CPDataModel.BurstHrConfig burstHrConfig, DeploymentConfigExtension deploymentConfigExtension, ApplicationConfig appdeploymentConfig, DeployConfigConditionResolver conditionResolver,
            bool isAlternating, CoreContext coreContext)
        {
            this.conditionResolver = conditionResolver;
            this.planConfig = planConfig;
            this.burstHrConfig = burstHrConfig;
            this.appdeploymentConfig = appdeploymentConfig;
            this.deploymentConfigExtension = deploymentConfigExtension;
            this.isAlternating = isAlternating;
            this.isAlternatingReadOnly = isAlternating && (this.BurstApp == Application.BurstWaves ||
                this.BurstApp == Application.BurstWaveHeight ||
                this.BurstApp == Application.BurstTide);
            this.coreContext = coreContext;
            // Derives the desired range from the stored end profile, using end = desired × 1.1,
            // and rounds to 2 decimals. For example, an end of 11 gives 10, and 5 gives 4.55.
            deploymentConfigExtension.BurstHrDesiredRange = (float)Math.Round(deploymentConfigExtension.BurstHrEndProfile / 1.1, 2);
            // The limits are asked of the resolver on each read. The min/max setters are empty, so
            // the view cannot change them.
            profileStart = new MinMaxValue<float>(() => burstHrConfig.BlankingDistance,
                x => { burstHrConfig.BlankingDistance = x; },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.BlankingDistance).Min, x => { },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.BlankingDistance).Max, x => { });
            // Value is the desired range, not the end profile. Setting 10 stores a desired range
            // of 10 and an end profile of 11 (10 × 1.1, rounded to 3 decimals). Min is the current
            // blanking distance. Max is the frequency's maximum profile range divided by 1.1 and
            // floored, so a maximum of 30 gives 27.
            profileEnd = new MinMaxValue<float>(() => deploymentConfigExtension.BurstHrDesiredRange,
                x =>
                {
                    deploymentConfigExtension.BurstHrDesiredRange = (float)Math.Round(x, 3);
                    deploymentConfigExtension.BurstHrEndProfile = (float)Math.Round(x * 1.1, 3);
                }, () => burstHrConfig.BlankingDistance, x => { },
                () => (float)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency, true) / 1.1), x => { }); cellSize = new MinMaxValue<float>(() => burstHrConfig.CellSize,
                x => { burstHrConfig.CellSize = x; },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.CellSize).Min, x => { },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.CellSize).Max, x => { });
            lag = new MinMaxValue<float>(() => burstHrConfig.Lag,
                x => { burstHrConfig.Lag = x; },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.Lag).Min, x => { },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.Lag).Max, x => { });
            lag5 = new MinMaxValue<float>(() => burstHrConfig.Lag5,
                x => { burstHrConfig.Lag5 = x; },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Min, x => { },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Max, x => { });
            // These limits are computed once, here, from the Lag5 range less 0.1, and kept by the
            // lambdas. Later changes to the resolver do not move them. For example, a Lag5 range
            // of 1 to 5 gives 0.9 to 4.9.
            var distToBottomMin = conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Min - 0.1f;
            var distToBottomMax = conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Max - 0.1f;
            distToBottom = new MinMaxValue<float>(() => deploymentConfigExtension.DistanceToBottom,
                x => { deploymentConfigExtension.DistanceToBottom = x; },
                () => distToBottomMin, x => { },
                () => distToBottomMax, x => { });
            // Fixed at construction at twice the Lag5 range, so 1 to 5 gives 2 to 10.
            var distToSurfaceMin = conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Min * 2f;
            var distToSurfaceMax = conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Max * 2f;
            distToSurface = new MinMaxValue<float>(() => deploymentConfigExtension.DistanceToSurface,
                x => { deploymentConfigExtension.DistanceToSurface = x; },
                () => distToSurfaceMin, x => { },
                () => distToSurfaceMax, x => { });
            // Min is computed from the largest Lag5 and Max (next statement) from the smallest,
            // each using the Processing and SideCorrelators values in force now. Toggling
            // HRExtVelocityRange afterwards does not recompute these limits.
            double velocityRangeMin = BBPShared.GetBeamVelRangeHR5(planConfig.Frequency, conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Max, (int)burstHrConfig.Processing, (int)burstHrConfig.SideCorrelators);

            double velocityRangeMax = BBPShared.GetBeamVelRangeHR5(planConfig.Frequency, conditionResolver.GetRange<float>(() => burstHrConfig.Lag5).Min, (int)burstHrConfig.Processing, (int)burstHrConfig.SideCorrelators);
            velocityRange = new MinMaxValue<float>(() => deploymentConfigExtension.DesiredVelocityRange,
                         x => { deploymentConfigExtension.DesiredVelocityRange = x; },
                         () => (float)velocityRangeMin, x => { },
                         () => (float)velocityRangeMax, x => { });
            // Starts from the resolver's maximum, then caps it at -6 for the cases below. Both
            // checks can apply, and Math.Min keeps the lower value.
            var powerLevelMax = conditionResolver.GetRange<float>(() => burstHrConfig.PowerLevel).Max;
            if (planConfig.Frequency < 500)
            {
                // Below 500, the cap applies only if the application flags include ice thickness
                // or the mounting is a surface buoy.
                if ((appdeploymentConfig.Application.HasFlag(Application.BurstIceThickness))
                    || appdeploymentConfig.Mounting == Mounting.SurfaceBuoy)
                {
                    powerLevelMax = Math.Min(powerLevelMax, -6);

                }
            }
            // At 250 or below, any plan with burst enabled is capped, whatever the application.
            if (planConfig.Frequency <= 250 && planConfig.BurstEnabled)
            {
                powerLevelMax = Math.Min(powerLevelMax, -6);
            }
            // Lowers a stored level above the cap: 0 becomes -6, while -10 is left as it is. It
            // never raises a level.
            burstHrConfig.PowerLevel = Math.Min(burstHrConfig.PowerLevel, powerLevelMax);
            // Max returns the cap captured above, while Min is still read live from the resolver.
            powerLevel = new MinMaxValue<float>(() => burstHrConfig.PowerLevel,
                x => { burstHrConfig.PowerLevel = x; },
                () => conditionResolver.GetRange<float>(() => burstHrConfig.PowerLevel).Min, x => { },
                () => powerLevelMax, x => { });
        }
        public Application BurstApp
        {
            get
            {
                // Reduces the application flags to the single burst application that
                // IsAlternatingReadOnly was tested against.
                return this.appdeploymentConfig.Application.GetBurstApplication();
            }
        }
        /// <summary>
        /// These three flags read PulseDistanceAutoOption, not the PulseDistance member exposed
        /// below, and at most one of them is true at a time.
        /// </summary>
        public bool ShowDistanceToBottom
        {
            get
            {
                return deploymentConfigExtension.PulseDistanceAutoOption == PulseDistanceType.AutoDistToBottom;
            }
        }

        public bool ShowVelocityRange
        {
            get
            {
                return deploymentConfigExtension.PulseDistanceAutoOption == PulseDistanceType.AutoVelocityRange;
            }
        }

        public bool ShowDistanceToSurface
        {
            get
            {
                return deploymentConfigExtension.PulseDistanceAutoOption == PulseDistanceType.AutoDistToSurface;
            }
        }

        /// <summary>
        /// Shown only when the ExtBurstHR flag is set and the slanted-beam HR option is on.
        /// ShowLagVerticalBeam is the same test, using the vertical-beam option.
        /// </summary>
        public bool ShowLagSlantedBeams
        {
            get { return appdeploymentConfig.Application.HasFlag(Application.ExtBurstHR) && appdeploymentConfig.BurstHR; }
        }
        public bool ShowLagVerticalBeam
        {
            get { return appdeploymentConfig.Application.HasFlag(Application.ExtBurstHR) && appdeploymentConfig.BurstHR5; }
        }
        /// <summary>
        /// Fixed step of 0.01 for range inputs.
        /// </summary>
        public double RangeStep
        {
            get { return 0.01; }
        }
        public bool IsAlternating
        {
            get { return isAlternating; }
            set
            {
                isAlternating = value;
            }
        }
        public bool IsAlternatingReadOnly
        {
            get { return isAlternatingReadOnly; }
            set
            {
                isAlternatingReadOnly = value;
            }
        }
        [Description("Specifies the distance to the start\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileStart
        {
            get { return profileStart; }
            set { profileStart = value; }
        }
        [Description("Specifies the vertical length of each depth cell in the profile.\r\nStandard deviation (accuracy) of the velocity measurements is\r\ninversely proportional to the depth cell size (larger depth cells\r\ngive smaller standard deviations.")]
        public MinMaxValue<float> CellSize
        {
            get { return cellSize; }
            set { cellSize = value; }
        }
        [Description("Specifies the time between two transmit pulses\r\nSee manual for details.")]
        public MinMaxValue<float> Lag
        {
            get { return lag; }
            set { lag = value; }
        }
        [Description("Specifies the time between two transmit pulses\r\nSee manual for details.")]
        public MinMaxValue<float> Lag5
        {
            get { return lag5; }
            set { lag5 = value; }
        }

        [Description("Enables the extended velocity range mode\r\nSee manual for details.")]
        public bool HRExtVelocityRange
        {
            get
            {
                // Any Processing value other than 1 reads as false.
                return burstHrConfig.Processing == 1;
            }
            set
            {
                // Writes 1 or 0, raises its own change, then notifies colleagues so that dependent
                // pages recompute.
                burstHrConfig.Processing = (ushort)(value ? 1 : 0);
                OnPropertyChanged(nameof(HRExtVelocityRange));
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        public PulseDistanceType PulseDistance
        {
            get { return deploymentConfigExtension.PulseDistance; }
            set
            {
                // Writes through and notifies colleagues, but raises no change for itself here.
                // MessageNotification raises it.
                deploymentConfigExtension.PulseDistance = value;
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }
        [Description("Specifies the distance from the\r\ninstrument head to the bottom.\r\nThis is used by the program to\r\ncalculate an appropriate lag.")]
        public MinMaxValue<float> DistToBottom
        {
            get { return distToBottom; }
            set { distToBottom = value; }
        }
        [Description("Specifies the distance from the\r\ninstrument head to the surface.\r\nThis is used by the program to\r\ncalculate an appropriate lag.")]
        public MinMaxValue<float> DistToSurface
        {
            get { return distToSurface; }
            set { distToSurface = value; }
        }
        [Description("Specifies the expected velocity\r\nrange.\r\nThis is used by the program to\r\ncalculate an appropriate lag.")]
        public MinMaxValue<float> VelocityRange
        {
            get { return velocityRange; }
            set { velocityRange = value; }
        }
        [Description("Specifies the distance to the end\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileEnd
        {
            get { return profileEnd; }
            set
            {
                profileEnd = value;
            }
        }
        [Description("Specifies how much acoustic energy the\r\ninstrument transmits into the water.")]
        public MinMaxValue<float> PowerLevel
        {
            get { return powerLevel; }
            set { powerLevel = value; }
        }

        public bool HasWaveFirmware
        {
            // Compares the globally parsed firmware version with the minimum held by the core
            // context, and is re-evaluated on every read.
            get { return Calsatra.Driver.AD2CP.Parser.Command.Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_WAVE; }
        }
        public bool HasHrFirmware
        {
            get { return Calsatra.Driver.AD2CP.Parser.Command.Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_HR; }
        }
        /// <summary>
        /// Raises changes for the wrapper properties so that bindings fetch them again. Each
        /// wrapper refreshes its own Min, Max and Value in its own MessageNotification.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged(nameof(ProfileStart));
            OnPropertyChanged(nameof(ProfileEnd));
            OnPropertyChanged(nameof(CellSize));
            OnPropertyChanged(nameof(Lag));
            OnPropertyChanged(nameof(Lag5));
            OnPropertyChanged("BurstExtVelocityRange");
            OnPropertyChanged(nameof(PulseDistance));
            OnPropertyChanged(nameof(DistToBottom));
            OnPropertyChanged(nameof(DistToSurface));
            OnPropertyChanged(nameof(VelocityRange));
            OnPropertyChanged(nameof(CellSize));
            OnPropertyChanged(nameof(PowerLevel));
        }

        /// <summary>
        /// Disposes the base first, then all nine wrappers built in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            profileStart.Dispose();
            profileEnd.Dispose();
            cellSize.Dispose();
            lag.Dispose();
            lag5.Dispose();
            distToBottom.Dispose();
            distToSurface.Dispose();
            velocityRange.Dispose();
            powerLevel.Dispose();
        }
    }
}
