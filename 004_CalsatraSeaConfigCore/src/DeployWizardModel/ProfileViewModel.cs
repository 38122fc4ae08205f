/*
 * Exposes the profile, power, timing, telemetry, altimeter and bottom-track settings of a
 * deployment for editing. Most settings are wrapped in MinMaxValue objects that pair a read/write
 * accessor on a shared config object with lambdas giving the lower and upper bound. Most bounds
 * come from DeployConfigConditionResolver.GetRange and are re-evaluated on each read, so they
 * follow later config changes. The constructor must run BasicSetup before building the interval
 * wrappers. Plain property setters write straight into the shared config objects and broadcast
 * "ModeParameterChanged" through the wizard mediator. MessageNotification then raises
 * property-changed for every bound property, and Dispose releases the wrappers.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser.Command;
using System;
using System.ComponentModel;
using System.Linq;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Holds four alternating-ratio counts as public fields with no behaviour of their own.
    /// </summary>
    public class PersistentSettings
    {
        public int AlternatingRatioAvgFine;
        public int AlternatingRatioAvgBurstVBeam;
        public int AlternatingRatioAvgBurstVBeamHr;
        public int AlternatingRatioAvgTide;
    }

    public class ProfileViewModel : ContentViewModel
    {
        /// <summary>
        /// Returned by TelemetryFormatBT when either the bottom-track config or its telemetry
        /// config is absent, cast to TelemetryFormatBTType.
        /// </summary>
        private const ushort DefaultTelemetryFormatBT = 304;

        /// <summary>
        /// Read only lazily through HasEchoSounderLicense, and assigned after BasicSetup has run.
        /// </summary>
        private AD2CPConfiguration ad2CPConfiguration;
        private PlanConfig planConfig;
        private ProfileConfig profileConfig;
        private TmAvgConfig tmavgConfig;
        private TmBottomTrackConfig tmbtConfig;
        private BTConfig btConfig;
        private DeploymentConfigExtension deploymentConfigExtension;
        private MinMaxValue<float> profileStart;
        private MinMaxValue<float> profileEnd;
        private MinMaxValue<float> cellSize;
        private MinMaxValue<ushort> measurementInterval;
        private MinMaxValue<ushort> averageInterval;
        private MinMaxValue<ushort> measurementIntervalAlternate;
        private MinMaxValue<float> altimeterStart;
        private MinMaxValue<float> altimeterEnd;
        /// <summary>
        /// Stays null unless the application includes AvgBottomTrack and a BTConfig was supplied,
        /// so callers and Dispose must allow for null.
        /// </summary>
        private MinMaxValue<float> bottomTrackRange;
        private MinMaxValue<float> powerLevel;
        private MinMaxValue<float> measurementLoad;
        /// <summary>
        /// Presented in the same units as ProfileInterval: the stored RawAltimeterRecording count
        /// multiplied by ProfileInterval.
        /// </summary>
        private MinMaxValue<ulong> rawAltimeterRecording;
        private ApplicationConfig appdeploymentConfig;
        private DeployConfigConditionResolver conditionResolver;
        private CoreContext coreContext;
        private ProfileMode profileMode;
        private bool isAlternating;

        public ProfileMode ProfileMode
        {
            get { return profileMode; }
            set { profileMode = value; }
        }

        public bool IsAlternating
        {
            get { return isAlternating; }
            set { isAlternating = value; }
        }

        /// <summary>
        /// Only relevant for Alternating Profile mode. Should grey out Measurement Interval if true.
        /// </summary>
        public bool IsMeasurementIntervalReadOnly
        {
            // True only in the combined case of alternating profiles with the Coarse mode.
            get { return isAlternating && profileMode == ProfileMode.Coarse; }
        }

        public bool IsLadcpMode
        {
            // True only when alternating profiles are used together with the BottomTrack mode.
            get { return isAlternating && profileMode == ProfileMode.BottomTrack; }
        }

        /// <summary>
        /// Stores the shared config references and builds the wrappers that need no instrument
        /// context. The lambdas capture the method parameters rather than the fields, so
        /// reassigning the fields later does not redirect them. Every bound setter in these
        /// wrappers is a no-op, because bounds are computed and never stored.
        /// </summary>
        private void BasicSetup(PlanConfig planConfig, ProfileConfig profileConfig, TmAvgConfig tmavgConfig, BTConfig btConfig, TmBottomTrackConfig tmbtConfig, DeploymentConfigExtension deploymentConfigExtension, ApplicationConfig appdeploymentConfig, DeployConfigConditionResolver conditionResolver)
        {
            this.conditionResolver = conditionResolver;
            this.planConfig = planConfig;
            this.profileConfig = profileConfig;
            this.appdeploymentConfig = appdeploymentConfig;
            this.tmavgConfig = tmavgConfig;
            this.tmbtConfig = tmbtConfig;
            this.btConfig = btConfig;
            this.deploymentConfigExtension = deploymentConfigExtension;

            // The upper bound is the lower of the resolver maximum and AvgDesiredRange, so the
            // profile cannot start beyond the desired end. For example, a resolver maximum of 30
            // with a desired range of 12 caps the start at 12.
            profileStart = new MinMaxValue<float>(
                () => profileConfig.BlankingDistance,
                x => profileConfig.BlankingDistance = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.BlankingDistance), true).Min,
                x => { },
                () => Math.Min(conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.BlankingDistance), true).Max, deploymentConfigExtension.AvgDesiredRange),
                x => { });

            // The lower bound is the blanking distance. The upper bound divides the frequency's
            // maximum profiling range by 1.1 and floors it, so the extended end stays inside that
            // range. For example, a maximum of 100 gives floor(90.9) = 90, and 90 × 1.1 = 99.
            profileEnd = new MinMaxValue<float>(
                () => deploymentConfigExtension.AvgDesiredRange,
                x =>
                {
                    // Rounds to one decimal place and stores an end profile 10 % further out. For
                    // example, 20.04 stores 20.0 as the desired range and round(22.044, 1) = 22.0
                    // as the end profile.
                    deploymentConfigExtension.AvgDesiredRange = (float)Math.Round(x, 1);
                    deploymentConfigExtension.AvgEndProfile = (float)Math.Round(x * 1.1, 1);
                },
                () => profileConfig.BlankingDistance,
                x => { },
                () => (float)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency, false) / 1.1),
                x => { });

            cellSize = new MinMaxValue<float>(
                () => profileConfig.CellSize,
                x => profileConfig.CellSize = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.CellSize), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.CellSize), true).Max,
                x => { });
            // Starts from the resolver maximum. The caps below only lower it through Math.Min and
            // never raise it. The value is computed once here, so the PowerLevel wrapper's maximum
            // does not follow later config changes.
            float powerLevelMax = conditionResolver
                .GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.PowerLevel), true).Max;
            // Below 500, ice thickness, bottom track or a surface-buoy mounting limit the power
            // maximum to -6.
            if (planConfig.Frequency < 500)
            {
                if (appdeploymentConfig.Application.HasFlag(Application.AvgIceThick) ||
                    appdeploymentConfig.Application.HasFlag(Application.AvgBottomTrack) ||
                    appdeploymentConfig.Mounting == Mounting.SurfaceBuoy)
                {
                    powerLevelMax = Math.Min(powerLevelMax, -6);
                }
            }
            // At 250 or below, enabling bursts limits the power maximum to -6 whatever the
            // application.
            if (planConfig.Frequency <= 250 && planConfig.BurstEnabled)
            {
                powerLevelMax = Math.Min(powerLevelMax, -6);
            }

            // Pulls an existing stored power level down to the new cap straight away. For example,
            // a stored 0 with a cap of -6 becomes -6, while -10 is left unchanged.
            profileConfig.PowerLevel = Math.Min(profileConfig.PowerLevel, powerLevelMax);

            powerLevel = new MinMaxValue<float>(
                () => profileConfig.PowerLevel,
                x => profileConfig.PowerLevel = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.PowerLevel), true).Min,
                x => { },
                () => powerLevelMax,
                x => { });
            measurementLoad = new MinMaxValue<float>(
                () => deploymentConfigExtension.AvgMeasurementLoad,
                x => deploymentConfigExtension.AvgMeasurementLoad = x,
                () => deploymentConfigExtension.MinAvgMeasurementLoad,
                x => { },
                () => deploymentConfigExtension.MaxAvgMeasurementLoad,
                x => { });
            // The getter has a side effect, and the lower bound is ProfileInterval with an
            // echo-sounder license, otherwise at least 60. The upper bound is the resolver's
            // maximum count times ProfileInterval.
            rawAltimeterRecording = new MinMaxValue<ulong>(
                () =>
                {
                    // With an echo-sounder license the floor is one interval, otherwise at least
                    // 60.
                    ushort conservativeMinInterval = HasEchoSounderLicense ? planConfig.ProfileInterval : Math.Max(planConfig.ProfileInterval, (ushort)60);
                    // Raises the stored count to ceil(floor / ProfileInterval) using integer
                    // arithmetic. For example, an interval of 10 without a license gives (60 + 10
                    // - 1) / 10 = 6, so the count becomes at least 6 and the getter returns 60.
                    profileConfig.RawAltimeterRecording = (ushort)Math.Max(profileConfig.RawAltimeterRecording, (conservativeMinInterval + planConfig.ProfileInterval - 1) / planConfig.ProfileInterval); // at least once per 60 seconds, or once per chosen sampling interval
                    return (ulong)(profileConfig.RawAltimeterRecording * planConfig.ProfileInterval);
                },
                x =>
                {
                    // Steps the stored count so that count × ProfileInterval lands on a multiple
                    // of the interval. Values above the current span round up and values below
                    // round down. This setter applies no bounds itself.
                    if (x > (ulong)profileConfig.RawAltimeterRecording * (ulong)planConfig.ProfileInterval)
                    {
                        // For example, with an interval of 10 and a count of 6, x = 75 increments
                        // the count to 8 and gives 80.
                        while (x > (ulong)profileConfig.RawAltimeterRecording * (ulong)planConfig.ProfileInterval)
                            profileConfig.RawAltimeterRecording++;
                    }
                    else if (x < (ulong)profileConfig.RawAltimeterRecording * (ulong)planConfig.ProfileInterval)
                    {
                        // For example, with an interval of 10 and a count of 6, x = 45 decrements
                        // the count to 4 and gives 40.
                        while (x < (ulong)profileConfig.RawAltimeterRecording * (ulong)planConfig.ProfileInterval)
                            profileConfig.RawAltimeterRecording--;
                    }
                },
                () => HasEchoSounderLicense ? planConfig.ProfileInterval : Math.Max(planConfig.ProfileInterval, (ushort)60), // at least once per 60 seconds for non-ES customers only, no limitation on ES
                x => { },
                () => (ulong)conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => profileConfig.RawAltimeterRecording), true).Max * (ulong)planConfig.ProfileInterval,
                x => { });

            altimeterStart = new MinMaxValue<float>(
                () => profileConfig.AltimeterStart,
                x => profileConfig.AltimeterStart = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.AltimeterStart), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.AltimeterStart), true).Max,
                x => { });
            altimeterEnd = new MinMaxValue<float>(
                () => profileConfig.AltimeterEnd,
                x => profileConfig.AltimeterEnd = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.AltimeterEnd), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => profileConfig.AltimeterEnd), true).Max,
                x => { });

            // The bottom-track range is built only when the application and its config both allow
            // it. Otherwise it stays null.
            if (appdeploymentConfig.Application.HasFlag(Application.AvgBottomTrack) && btConfig != null)
            {
                bottomTrackRange = new MinMaxValue<float>(
                    () => btConfig.Range,
                    x => btConfig.Range = x,
                    () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => btConfig.Range), true).Min,
                    x => { },
                    () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<float>>)(() => btConfig.Range), true).Max,
                    x => { });
            }
        }
        /// <summary>
        /// BasicSetup runs first, before ad2CPConfiguration is assigned. That order works because
        /// HasEchoSounderLicense is reached only from lambdas, which are called later, so nothing
        /// may evaluate those lambdas during BasicSetup.
        /// </summary>
        public ProfileViewModel(
            AD2CPConfiguration ad2CPConfiguration,
            PlanConfig planConfig,
            ProfileConfig profileConfig,
            TmAvgConfig tmavgConfig,
            BTConfig btConfig,
            TmBottomTrackConfig tmbtConfig,
            DeploymentConfigExtension deploymentConfigExtension,
            ApplicationConfig appdeploymentConfig,
            DeployConfigConditionResolver conditionResolver,
            ProfileMode profileMode,
            bool isAlternating,
            CoreContext coreContext)
        {
            BasicSetup(planConfig, profileConfig, tmavgConfig, btConfig, tmbtConfig, deploymentConfigExtension, appdeploymentConfig, conditionResolver);
            this.ad2CPConfiguration = ad2CPConfiguration;
            this.coreContext = coreContext;
            this.profileMode = profileMode;
            this.isAlternating = isAlternating;

            measurementInterval = new MinMaxValue<ushort>(
                () => planConfig.ProfileInterval,
                x => planConfig.ProfileInterval = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => planConfig.ProfileInterval), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => planConfig.ProfileInterval), true).Max,
                x => { });

            averageInterval = new MinMaxValue<ushort>(
                () => profileConfig.AverageInterval,
                x => profileConfig.AverageInterval = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => profileConfig.AverageInterval), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => profileConfig.AverageInterval), true).Max,
                x => { });

            // Stored separately in the extension, but bounded by the resolver range for
            // ProfileInterval rather than a range of its own.
            measurementIntervalAlternate = new MinMaxValue<ushort>(
                () => deploymentConfigExtension.MeasurementIntervalAlternate,
                x => deploymentConfigExtension.MeasurementIntervalAlternate = x,
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => planConfig.ProfileInterval), true).Min,
                x => { },
                () => conditionResolver.GetRange((System.Linq.Expressions.Expression<Func<ushort>>)(() => planConfig.ProfileInterval), true).Max,
                x => { });
        }

        public bool HasEchoSounderLicense
        {
            // Reads ad2CPConfiguration on every call, so it needs the constructor to have
            // finished.
            get { return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.EchoSounder); }
        }

        public Application AverageApp
        {
            get { return ApplicationConfigHelper.GetAvgApplication(appdeploymentConfig.Application); }
        }

        public bool ShowAltimeterOptions
        {
            // Shown only for averaged ice thickness when burst ice thickness is not also selected.
            get { return appdeploymentConfig.Application.HasFlag(Application.AvgIceThick) && !appdeploymentConfig.Application.HasFlag(Application.BurstIceThickness); }
        }

        public bool ShowBottomTrackOptions
        {
            get { return appdeploymentConfig.Application.HasFlag(Application.AvgBottomTrack); }
        }

        public int AIStep
        {
            get { return deploymentConfigExtension.AIStep; }
        }

        public double RangeStep
        {
            get { return deploymentConfigExtension.RangeStep; }
        }

        #region Profile range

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

        [Description("Specifies the desired profile range.\r\n10 % is added for the configured range.")]
        public MinMaxValue<float> ProfileEnd
        {
            get { return profileEnd; }
            set { profileEnd = value; }
        }
        #endregion

        #region Current profiler

        [Description("Specifies the assumed range of the along beam\r\nvelocities anticipated during the deployment.")]
        public float VelocityRange
        {
            get { return profileConfig.VelocityRange; }
            // Writes through to the profile config and broadcasts the change so that listeners can
            // refresh dependent values.
            set { profileConfig.VelocityRange = value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); }
        }

        [Description("Specifies how much acoustic energy the\r\ninstrument transmits into the water.")]
        public MinMaxValue<float> PowerLevel
        {
            get { return powerLevel; }
            set { powerLevel = value; }
        }
        #endregion

        #region WhatWhenHow
        [Description("Specifies the relative time the instrument is\r\nactively collecting data within each second.")]
        public MinMaxValue<float> MeasurementLoad
        {
            get { return measurementLoad; }
            set { measurementLoad = value;}
        }

        [Description("Specifies that program will automatically calculate\r\nan appropriate measurement load based on the\r\naveraging interval for velocity data.")]
        public bool AutoMeasurementLoad
        {
            get { return deploymentConfigExtension.AvgAutoMeasurementLoad; }
            set { deploymentConfigExtension.AvgAutoMeasurementLoad = value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); }
        }

        [Description("Specifies the Bottom track range.")]
        public MinMaxValue<float> BottomTrackRange
        {
            get { return bottomTrackRange; }
            // Unlike the other wrapper properties, replacing this wrapper also broadcasts a
            // change.
            set { bottomTrackRange = value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); }
        }

        [Description("Specifies the altimeter window start position.")]
        public MinMaxValue<float> AltimeterStart
        {
            get { return altimeterStart; }
            set { altimeterStart = value; }
        }

        [Description("Specifies the altimeter window end position.")]
        public MinMaxValue<float> AltimeterEnd
        {
            get { return altimeterEnd; }
            set { altimeterEnd = value; }
        }
        public float MeasurementLoadTick
        {
            get { return deploymentConfigExtension.AvgMeasurementLoadTick; }
            set { deploymentConfigExtension.AvgMeasurementLoadTick = value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); }
        }

        [Description("Specifies the coordinate system to use\r\nfor velocity data.")]
        public CoordinateSystem CoordinateSystem
        {
            get
            {
                // Prefers the averaged-telemetry config and falls back to the profile config when
                // there is none.
                if (tmavgConfig != null)
                    return tmavgConfig.CoordSystem;
                else
                    return profileConfig.CoordSystem;
            }
            set
            {
                if (tmavgConfig != null)
                    tmavgConfig.CoordSystem = value;
                else
                    profileConfig.CoordSystem = value;
                // Mirrors the choice into bottom-track telemetry when present, so both outputs use
                // the same coordinate system.
                if (tmbtConfig != null)
                    tmbtConfig.CoordSystem = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        [Description("Specifies how often the instrument\r\nwill collect data.")]
        public MinMaxValue<ushort> MeasurementInterval
        {
            get { return measurementInterval; }
            set { measurementInterval = value; }
        }

        [Description("Specifies how long the instrument will be\r\nactively collecting current velocity profile\r\ndata within each measurement interval.")]
        public MinMaxValue<ushort> AverageInterval
        {
            get { return averageInterval; }
            set { averageInterval = value; }
        }

        [Description("Specifies how long the instrument will be\r\nactively collecting current velocity profile\r\ndata within each measurement interval.")]
        public MinMaxValue<ushort> MeasurementIntervalAlternate
        {
            get { return measurementIntervalAlternate; }
            set { measurementIntervalAlternate = value; }
        }

        [Description("Enables serial telemetry data output.")]
        public bool SerialTelemetry
        {
            // Dereferences tmavgConfig directly, so this property requires averaged telemetry to
            // be configured.
            get { return tmavgConfig.Enable; }
            set
            {
                // The enable flag and the serial-output flag are kept equal.
                tmavgConfig.Enable = value;
                tmavgConfig.SerialOutputEnabled = value;

                // Bottom-track telemetry follows only when both its measurement config and its
                // telemetry config exist.
                if (btConfig != null && tmbtConfig != null)
                {
                    tmbtConfig.Enable = value;
                    tmbtConfig.SerialOutputEnabled = value;
                }
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        [Description("Enables file telemetry data output.")]
        public bool FileTelemetry
        {
            get { return tmavgConfig.FileOutputEnabled; }
            set
            {
                tmavgConfig.FileOutputEnabled = value;
                // File output is mirrored to bottom-track telemetry whenever that config exists,
                // even without a BTConfig.
                if (tmbtConfig != null)
                    tmbtConfig.FileOutputEnabled = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        [Description("Specifies the serial telemetry\r\n output format to use.")]
        public Driver.AD2CP.DataModel.TelemetryFormatType TelemetryFormat
        {
            get { return (Driver.AD2CP.DataModel.TelemetryFormatType)tmavgConfig.DataFormat; }
            set { tmavgConfig.DataFormat = (ushort)value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); }
        }

        [Description("Specifies the Bottomtrack serial\r\n telemetry output format to use.")]
        public Driver.AD2CP.DataModel.TelemetryFormatBTType TelemetryFormatBT
        {
            // Returns the default format if either config is missing. The setter then silently
            // ignores the value and sends no notification.
            get { return btConfig == null || tmbtConfig == null ? (TelemetryFormatBTType)DefaultTelemetryFormatBT : (TelemetryFormatBTType)tmbtConfig.DataFormat; }
            set { if (btConfig != null && tmbtConfig != null) { tmbtConfig.DataFormat = (ushort)value; WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this); } }
        }

        [Description("Specifies how often the instrument will\r\nstore raw altimeter data to the recorder.")]
        public MinMaxValue<ulong> RawAltimeterRecording
        {
            get { return rawAltimeterRecording; }
            set { rawAltimeterRecording = value; }
        }
        #endregion

        public bool HasWaveFirmware
        {
            get
            {
                // Compares the helper's firmware version against the context's wave minimum.
                return Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_WAVE;
            }
        }

        public bool EnableMeasurementLoad
        {
            get
            {
                // Editable when automatic load is off, or when it is on but the range is not
                // collapsed. For example, with automatic load on and minimum = maximum = 50, this
                // returns false.
                return !deploymentConfigExtension.AvgAutoMeasurementLoad || (MeasurementLoad.Min != MeasurementLoad.Max);
            }
        }

        #region IMessageListener
        /// <summary>
        /// Ignores the message, source and arguments and re-raises change notifications for every
        /// bound property. This includes BottomTrackRange even when it is null, so bindings re-read
        /// bounds that may have moved.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged("ProfileStart");
            OnPropertyChanged("ProfileEnd");
            OnPropertyChanged("CellSize");
            OnPropertyChanged("VelocityRange");
            OnPropertyChanged("PowerLevel");
            OnPropertyChanged("MeasurementLoad");
            OnPropertyChanged("AutoMeasurementLoad");
            OnPropertyChanged("MeasurementLoadTick");
            OnPropertyChanged("CoordinateSystem");
            OnPropertyChanged("MeasurementInterval");
            OnPropertyChanged("AverageInterval");
            OnPropertyChanged("MeasurementIntervalAlternate");
            OnPropertyChanged("SerialTelemetry");
            OnPropertyChanged("FileTelemetry");
            OnPropertyChanged("TelemetryFormat");
            OnPropertyChanged("TelemetryFormatBT");
            OnPropertyChanged("RawAltimeterRecording");
            OnPropertyChanged("AIStep");
            OnPropertyChanged("RangeStep");
            OnPropertyChanged("AltimeterStart");
            OnPropertyChanged("AltimeterEnd");
            OnPropertyChanged("BottomTrackRange");
        }
        #endregion

        public override void Dispose()
        {
            // Disposes the base first and then each wrapper. The bottom-track wrapper uses a
            // null-conditional call because it may never have been created.
            base.Dispose();

            profileStart.Dispose();
            profileEnd.Dispose();
            cellSize.Dispose();
            measurementInterval.Dispose();
            averageInterval.Dispose();
            measurementIntervalAlternate.Dispose();
            powerLevel.Dispose();
            measurementLoad.Dispose();
            rawAltimeterRecording.Dispose();
            altimeterStart.Dispose();
            altimeterEnd.Dispose();
            bottomTrackRange?.Dispose();
        }
    }
}
