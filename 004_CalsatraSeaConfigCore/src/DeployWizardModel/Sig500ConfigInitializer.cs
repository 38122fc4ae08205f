/*
 * Builds the plan, averaged-profile, telemetry, ice, burst, echo-sounder and wave-processing
 * configurations for the ConfigInitializer base, using a rule key whose frequency is 500. Every
 * Init method creates a new config, lets the RuleManager fill in defaults for RuleKey and the
 * given index, then overrides fields from ApplicationConfig, DeploymentConfigExtension and the
 * instrument's deep-water flag. InitAvgIce depends on InitAvg running first. InitTurbulence
 * chooses burst timing from the beam and feature flags, sets altimeter and echo windows from the
 * profile and tidal ranges, and records in DeploymentConfigExtension whether the burst fills its
 * interval.
 */
using Calsatra.AD2CP.Shared;
using System;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.Validator;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{

  public class Sig500ConfigInitializer : ConfigInitializer
  {
    private InstrumentId instrumentId;
    /// <summary>
    /// Provides defaults for each fresh config; values not overridden below keep what it supplies.
    /// </summary>
    private readonly RuleManager ruleManager;
    /// <summary>
    /// Built once from the instrument, then reused by every SetDefaults call in this class.
    /// </summary>
    public readonly Key RuleKey;

    public Sig500ConfigInitializer(
      ApplicationConfig applicationConfig,
      DeploymentConfigExtension deploymentConfigExtension,
        InstrumentId instrumentId, RuleManager ruleManager)
      : base(applicationConfig, deploymentConfigExtension)
    {
      this.instrumentId = instrumentId;
      this.ruleManager = ruleManager;
      RuleKey = Generate(instrumentId, applicationConfig.Application);
    }

    /// <summary>
    /// Combines instrument type, firmware version and head frequency with a fixed frequency of 500,
    /// narrow bandwidth and no multiplexor to select the rule set.
    /// </summary>
    public static Key Generate(InstrumentId instrumentId, Application application)
    {
      return new Key()
      {
        Product = instrumentId.InstrumentType.ToString(),
        FWVersion = instrumentId.FWVersion,
        HeadFrequency = instrumentId.HeadFrequency,
        Frequency = 500,
        BandWidth = Driver.AD2CP.DataModel.Bandwidth.NARROW,
        Multiplexor = false
      };
    }

    protected override void InitAvg(int configIdx = 0, bool echo = false)
    {
      // An existing plan is reused, so settings written by an earlier Init call stay in place
      // apart from those assigned here.
      if (!PlanInitialized())
      {
        planConfig = new Driver.AD2CP.DataModel.PlanConfig();
        ruleManager.SetDefaults(ref planConfig, RuleKey, configIdx);
      }
      PlanConfig.Frequency = 500;
      PlanConfig.ProfileInterval = 600;
      PlanConfig.ProfileEnabled = true;

      // A new profile config replaces any previous one, discarding its earlier overrides.
      profileConfig = new Driver.AD2CP.DataModel.ProfileConfig();
      ruleManager.SetDefaults(ref profileConfig, RuleKey, configIdx);
      ProfileConfig.BandwidthSelection = Driver.AD2CP.DataModel.Bandwidth.NARROW;
      ProfileConfig.PowerLevel = 0f;
      ProfileConfig.MultiplexorSelection = false;
      ProfileConfig.BlankingDistance = 0.5f;
      ProfileConfig.CellSize = 2f;
      ProfileConfig.VelocityRange = 2.5f;

      // The forced DownLooking is written into the shared applicationConfig, which makes the
      // concurrent up-looking adjustment below skip surface buoys.
      if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
      {
        applicationConfig.Orientation = Orientation.DownLooking;
        ProfileConfig.VelocityRange = 5f;
        ProfileConfig.AverageInterval = 180;
      }
      else if ((applicationConfig.Mounting == Mounting.SubsurfaceBuoy) || applicationConfig.Orientation == Orientation.UpLooking)
      {
        // Subsurface buoys and up-looking mounts get interval 120; other non-surface mounts keep
        // the rule default.
        ProfileConfig.AverageInterval = 120;
        if (applicationConfig.StrongWaves)
          ProfileConfig.VelocityRange = 5f;
      }

      // A deep-water instrument on a moving platform narrows the range to 1 and overrides the 2.5
      // or 5 chosen above.
      if (applicationConfig.Mounting == Mounting.MovingPlatform && instrumentId.IsDeepWater)
      {
        ProfileConfig.VelocityRange = 1f;
      }

      // The concurrent interval of 180 replaces any mounting-based interval, and the velocity
      // helper receives the range as it stands after the deep-water rule.
      if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
      {
        ProfileConfig.AverageInterval = 180;
        if (applicationConfig.Orientation == Orientation.UpLooking)
        {
          ProfileConfig.VelocityRange = BBPShared.GetVelRangeAverage(ProfileConfig.VelocityRange);
        }
      }
      ProfileConfig.CoordSystem = CoordinateSystem.ENU;

      tmavgConfig = new Driver.AD2CP.DataModel.TmAvgConfig();
      ruleManager.SetDefaults(ref tmavgConfig, RuleKey, configIdx);
      // Telemetry mirrors the profile's final interval and coordinate system, so it must follow
      // all profile changes.
      TmAvgConfig.AverageInterval = ProfileConfig.AverageInterval;
      TmAvgConfig.CellsDivisor = 1;
      TmAvgConfig.FileOutputEnabled = true;
      TmAvgConfig.SerialOutputEnabled = true;
      TmAvgConfig.CoordSystem = ProfileConfig.CoordSystem;
      TmAvgConfig.TiltDisabled = false;
      TmAvgConfig.PercentGoodEnabled = false;
      TmAvgConfig.BinMappingEnabled = false;
      // Non-buoy mounts leave Enable at its rule default.
      if (applicationConfig.Mounting == Mounting.SurfaceBuoy || applicationConfig.Mounting == Mounting.SubsurfaceBuoy)
        TmAvgConfig.Enable = true;
    }

    protected override void InitAvgIce(bool altimeter)
    {
      // Called with its defaults, configIdx 0 and echo false, before the ice-specific overrides.
      InitAvg();
      profileConfig.Altimeter = altimeter;
      profileConfig.BottomTrack = false;
      profileConfig.IceTrack = true;
      if (altimeter)
      {
        profileConfig.AltimeterStart = profileConfig.BlankingDistance;
        // The end is 1.2 times the profile range, rounded: a range of 25 gives 30.
        profileConfig.AltimeterEnd = (float)(Math.Round(1.2 * applicationConfig.ProfileRange));
      }

      btConfig = new Driver.AD2CP.DataModel.BTConfig();
      // Bottom-track defaults always use index 0.
      ruleManager.SetDefaults(ref btConfig, RuleKey, 0);
      // Takes AvgEndProfile as it stands at call time.
      btConfig.Range = deploymentConfigExtension.AvgEndProfile;
      btConfig.NBeams = 4;
      btConfig.VelocityRange = 1f;
      btConfig.DataFormat = 20;
      btConfig.PowerLevel = -20f;
    }

    protected override void InitAvgFine()
    {
      // Fine averaging is not offered; choosing it throws.
      throw new NotSupportedException();
    }

    protected override void InitAvgBottomTrack(int configIdx = 0)
    {
      // Bottom-track averaging throws likewise.
      throw new NotSupportedException();
    }

    protected override void InitTurbulence(int configIdx, int beams, bool verticalBeam, bool wave,
        bool altimeter, bool tide, bool hr = false, bool hr5 = false, bool echo = false, bool waveProc = false, bool vel = true)
    {
      if (!PlanInitialized())
      {
        planConfig = new Driver.AD2CP.DataModel.PlanConfig();
        ruleManager.SetDefaults(ref planConfig, RuleKey, configIdx);
      }
      PlanConfig.Frequency = 500;
      PlanConfig.BurstEnabled = true;

      burstConfig = new Driver.AD2CP.DataModel.BurstConfig();
      // Defaults come first, and DisableVelocity is then cleared so that only the later flags
      // decide it.
      ruleManager.SetDefaults(ref burstConfig, RuleKey, configIdx);
      burstConfig.DisableVelocity = false;
      // Concurrent base values are interval 3600, rate 2 and 2048 samples. Later ifs overwrite in
      // sequence, and combinations they do not match keep the base.
      if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
      {
        planConfig.BurstInterval = 3600;
        burstConfig.SamplingRate = 2;
        burstConfig.NSamples = (uint)(1024 * burstConfig.SamplingRate);
        if (beams == 4 && !verticalBeam && !wave && !altimeter)
        {
          burstConfig.SamplingRate = 2;
          burstConfig.NSamples = (uint)(1024 * burstConfig.SamplingRate);
        }
        if (beams == 4 && !verticalBeam && !wave)
        {
          // A four-beam altimeter setup takes one sample at rate 1 every 600.
          if (altimeter)
          {
            planConfig.BurstInterval = 600;
            burstConfig.SamplingRate = 1;
            burstConfig.NSamples = 1;
          }
        }
        if (beams == 5)
        {
          if (verticalBeam && !wave && !altimeter)
          {
            // Using the vertical beam alone drops the rate to 1, giving 1024 samples.
            burstConfig.SamplingRate = 1;
            burstConfig.NSamples = (uint)(1024 * burstConfig.SamplingRate);
          }
        }
        if (beams == 5)
        {
          if (verticalBeam && wave)
          {
            if (altimeter)
            {
              // This configuration doesn't exist.
              // Waves don't work with BT four beams and altimeter.
              planConfig.BurstInterval = 600;
              burstConfig.SamplingRate = 1;
              burstConfig.NSamples = 600;
            }
          }
        }
        if (beams == 1)
        {
          if (verticalBeam && !wave)
          {
            if (altimeter)
            {
              // A single vertical beam with an altimeter records one cell, once, every 6.
              planConfig.BurstInterval = 6;
              burstConfig.SamplingRate = 1;
              burstConfig.NSamples = 1;
              burstConfig.NCells = 1;
            }
          }
        }
      }
      else
      {
        // Non-concurrent base values are interval 3600, rate 8 and 2048 samples; a five-beam
        // vertical-only setup lowers the rate to 4.
        planConfig.BurstInterval = 3600;
        burstConfig.SamplingRate = 8;
        burstConfig.NSamples = 2048;
        if (beams == 4 && !verticalBeam && !wave && !altimeter)
        {
          burstConfig.SamplingRate = 8;
          burstConfig.NSamples = 2048;
        }
        if (beams == 4 && !verticalBeam && !wave)
        {
          if (altimeter)
          {
            // Concurrent commands prevent asynchronous measurement.
            // Synchronous sampling rate: Fmin
            burstConfig.SamplingRate = 8;
            burstConfig.NSamples = 2048;
          }
        }
        if (beams == 5)
        {
          if (verticalBeam && !wave && !altimeter)
          {
            burstConfig.SamplingRate = 4;
            burstConfig.NSamples = 2048;
          }
        }
        if (beams == 5)
        {
          if (verticalBeam && wave)
          {
            if (altimeter)
            {
              // This configuration doesn't exist.
              // Waves don't work with BT four beams and altimeter.
              planConfig.BurstInterval = 1800;
              burstConfig.SamplingRate = 2;
              burstConfig.NSamples = 3600;
            }
          }
        }
        if (beams == 1)
        {
          if (verticalBeam && !wave)
          {
            if (altimeter)
            {
              burstConfig.SamplingRate = 8;
              burstConfig.NSamples = 2048;
              burstConfig.NCells = 1;
            }
          }
        }
        // Altimeter without velocity sets NSamples equal to BurstInterval at rate 1, so the burst
        // fills the interval and the continuity check below becomes true.
        if (altimeter && !vel)
        {
          burstConfig.SamplingRate = 1;
          burstConfig.NSamples = (uint)planConfig.BurstInterval;
          burstConfig.DisableVelocity = true;
        }
      }
      // The tide settings run after both branches and replace them: interval 300, rate 1, 60
      // samples.
      if (tide)
      {
        planConfig.BurstInterval = 300;
        burstConfig.SamplingRate = 1;
        burstConfig.NSamples = 60;
      }
      burstConfig.NBeams = (ushort)beams;
      burstConfig.Altimeter = wave || altimeter;
      burstConfig.BottomTrack = false;
      // Beam 5 is excluded by default; a single vertical beam switches to it below.
      burstConfig.BeamSel = (ushort)ViewModel.BeamSelection.DontUseBeam5;
      burstConfig.VelocityRange = 2.5f;

      if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
      {
        applicationConfig.Orientation = Orientation.DownLooking;
        burstConfig.VelocityRange = 5f;
      }
      else if (applicationConfig.StrongWaves)
      {
        burstConfig.VelocityRange = 5f;
      }

      // As in InitAvg, a deep-water moving platform caps the burst range at 1 after the buoy
      // rules.
      if (applicationConfig.Mounting == Mounting.MovingPlatform && instrumentId.IsDeepWater)
      {
        burstConfig.VelocityRange = 1f;
      }
      // The copy comes before the concurrent up-looking adjustment, so both helpers start from one
      // value.
      burstConfig.VelocityRange5 = burstConfig.VelocityRange;

      if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
      {
        if (applicationConfig.Orientation == Orientation.UpLooking)
        {
          burstConfig.VelocityRange = BBPShared.GetVelRangeBurst4(burstConfig.VelocityRange);
          burstConfig.VelocityRange5 = BBPShared.GetVelRangeBurstVertical(burstConfig.VelocityRange5);
        }
      }


      if (wave || tide)
      {
        if (applicationConfig.Application.HasFlag(Application.BurstWaves) ||
            applicationConfig.Application.HasFlag(Application.BurstWaveHeight) ||
            applicationConfig.Application.HasFlag(Application.BurstTide))
        {
          // ProfileRange 30 with TidalRange 10 gives blanking round(0.5 * 20, 1) = 10.0 and cell
          // size min(1.0, 4) = 1.0.
          burstConfig.BlankingDistance = (float)Math.Round(0.5 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1);
          burstConfig.CellSize = (float)Math.Min(Math.Round(0.05 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1), 4);
        }
        deploymentConfigExtension.BurstEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);
      }
      // This also runs for a BurstAltimeter application with neither wave nor tide; for range 20
      // and tidal 4 the end is 35.0 and the start is 5.0.
      if (wave || tide || applicationConfig.Application.HasFlag(Application.BurstAltimeter))
      {
        burstConfig.AltimeterEnd = (float)(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange));
        burstConfig.AltimeterEnd = (float)Math.Round(1.2f * burstConfig.AltimeterEnd + 6f, 1);
        burstConfig.AltimeterStart = (float)Math.Round(2.0 * applicationConfig.ProfileRange - burstConfig.AltimeterEnd, 1);
      }

      if (verticalBeam && beams == 1)
      {
        burstConfig.BeamSel = (ushort)ViewModel.BeamSelection.SelectBeam5;
        if (altimeter)
        {
          // Replaces the window computed above with one running from the blanking distance to 1.2
          // times the profile range.
          burstConfig.DisableVelocity = true;
          burstConfig.AltimeterStart = burstConfig.BlankingDistance;
          burstConfig.AltimeterEnd = (float)Math.Round(1.2 * applicationConfig.ProfileRange);
        }
      }

      burstConfig.PowerLevel = 0f;
      burstConfig.CoordSystem = CoordinateSystem.BEAM;

      if (echo)
      {
        burstConfig.EchoSounder = true;

        echoSounderConfig = new Driver.AD2CP.DataModel.EchoSounderConfig();
        ruleManager.SetDefaults(ref echoSounderConfig, RuleKey, configIdx);
        // Pulse compression is only switched on, never off: ranges 10 and 0 give 11.0, which is
        // above 10, while 8 and 2 give 9.9, which keeps the rule default.
        deploymentConfigExtension.EchoSounderEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);
        if (deploymentConfigExtension.EchoSounderEndProfile > 10.0)
        {
          echoSounderConfig.PulseCompFreq1 = true;
        }
        if (beams == 1)
          burstConfig.DisableVelocity = applicationConfig.Application.HasFlag(Application.BurstEchoSounder);
      }
      // The flag is set when sample count divided by rate equals the interval: 3600 samples at
      // rate 1 match 3600, while 2048 at rate 8 give 256. It is only ever set true here.
      if (burstConfig.NSamples / burstConfig.SamplingRate == planConfig.BurstInterval)
        deploymentConfigExtension.BurstMeasurementContinuous = true;

      if (waveProc)
      {
        waveProcessingConfig = new Driver.AD2CP.DataModel.WaveProcessingConfig();
        ruleManager.SetDefaults(ref waveProcessingConfig, RuleKey, configIdx);

        // FrequencyEnd is half the rate minus 0.01, capped at 0.99: rate 1 gives 0.49, and rate 2
        // or higher gives 0.99.
        float fNyq = 0.5f * burstConfig.SamplingRate;
        WaveProcessingConfig.Enable = true;
        WaveProcessingConfig.Mode = Driver.AD2CP.DataModel.WaveProcessingMode.SUV;
        WaveProcessingConfig.MountingHeight = 0.5f;
        WaveProcessingConfig.BandSeparationFrequency = 0.2f;
        WaveProcessingConfig.FrequencyStart = 0.02f;
        WaveProcessingConfig.FrequencyEnd = Math.Min(fNyq - 0.01f, 0.99f);
        WaveProcessingConfig.FrequencyStep = 0.01f;

        tmWaveConfig = new Driver.AD2CP.DataModel.TmWaveConfig();
        ruleManager.SetDefaults(ref tmWaveConfig, RuleKey, configIdx);
        // Wave telemetry starts disabled with no outputs; only WaveParameters is preselected.
        TmWaveConfig.Enable = false;
        TmWaveConfig.DataFormat = (ushort)Driver.AD2CP.DataModel.TelemetryFormatWaveType.DF500_AD2CP;
        TmWaveConfig.FileOutput = false;
        TmWaveConfig.SerialOutput = false;
        TmWaveConfig.WaveParameters = true;
        TmWaveConfig.WaveBandEstimates = false;
        TmWaveConfig.FourierSpectrum = false;
        TmWaveConfig.EnergyDensitySpectrum = false;
        TmWaveConfig.TransmitWaveDirection = false;
      }
    }
  }
}
