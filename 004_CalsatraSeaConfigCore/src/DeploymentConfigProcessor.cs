/*
 * Recalculates ping counts for a deployment whenever the shared view-model mediator broadcasts
 * "DeploymentConfigChanged", then broadcasts "DeploymentConfigProcessed" so other colleagues can
 * react to the updated values. The constructor registers with the mediator and Dispose
 * unregisters, so each instance stays subscribed until disposed. For each averaged profile and for
 * the first burst, the processor works in one of two modes. In automatic mode it derives NPings
 * from velocity-range and full-load limits and writes back the resulting measurement load
 * percentage. In manual mode it derives NPings from the load percentage already stored in the
 * extension. Results are written straight into the config objects passed to the constructor.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.AD2CP.Shared;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.SeaConfig.Core.ViewModel;
using System;
using System.Linq;

namespace Calsatra.SeaConfig.Core
{
    public class DeploymentConfigProcessor : IViewModelColleague, IDisposable
    {
        private DeploymentConfig deploymentConfig;
        private DeploymenConfigExtension deploymenConfigExtension;
        private BeamConfiguration[] beamConfigurations;

        /// <summary>
        /// The config objects are held by reference and are mutated on every change notification.
        /// </summary>
        public DeploymentConfigProcessor(DeploymentConfig deploymentConfig, DeploymenConfigExtension deploymenConfigExtension, BeamConfiguration[] beamConfigurations)
        {
            this.deploymentConfig = deploymentConfig;
            this.deploymenConfigExtension = deploymenConfigExtension;
            this.beamConfigurations = beamConfigurations;
            Mediator.Register(this, new[] { "DeploymentConfigChanged" });
        }


        /// <summary>
        /// Every instance goes through the single static mediator on BaseViewModel, which all view
        /// models share.
        /// </summary>
        public ViewModelMediator Mediator
        {
            get { return BaseViewModel.mediatorInstance; }
        }

        public void MessageNotification(string message, object source, object args)
        {
           
            if (message == "DeploymentConfigChanged")
            {
                //Process Profile
                if (deploymentConfig.ProfileConfig != null)
                {
                    // PlanConfig, BurstConfig, EchoSounderConfig and the Avg extensions are read
                    // with the same i, so they act as parallel arrays that need at least as many
                    // entries as ProfileConfig. Missing burst or echo sounder arrays are passed on
                    // as null.
                    int count = deploymentConfig.ProfileConfig.Count();
                    for (int i = 0; i < count; i++)
                    {
                        BurstConfig burstConfig = deploymentConfig.BurstConfig == null ? null : deploymentConfig.BurstConfig[i];
                        EchoSounderConfig echoSounderConfig = deploymentConfig.EchoSounderConfig == null ? null : deploymentConfig.EchoSounderConfig[i];                     
                        ProcessAVGConfig(deploymentConfig.PlanConfig[i], deploymentConfig.ProfileConfig[i], burstConfig, echoSounderConfig, deploymenConfigExtension.Avg[i]);
                    }
                }

                //Process Burst 
                if (deploymentConfig.BurstConfig != null)
                {              
                    // Only the first burst entry is processed, paired with the first plan and the
                    // single Burst extension.
                    ProcessBurstConfig(deploymentConfig.PlanConfig[0], deploymentConfig.BurstConfig[0], deploymenConfigExtension.Burst);                    
                }


            }

            // Sent after every call, whatever the message, so listeners receive it even when
            // nothing was recalculated.
            Mediator.NotifyColleagues("DeploymentConfigProcessed", null, null);
        }


        /// <summary>
        /// Reports whether the burst uses the fifth beam. It returns true when BeamSel's text
        /// contains "5" (for example BeamSel 5) or when NBeams is 5, which the code marks as
        /// interleaved mode.
        /// </summary>
        public static bool IsVelCH5(BurstConfig burstConfig)
        {
            if (burstConfig.BeamSel.ToString().Contains("5"))
            {
                return true;
            }

            if (burstConfig.NBeams == 5)  //interleaved mode
            {
                return true;
            }

            return false;
        }

        private void ProcessBurstConfig(PlanConfig planConfig, BurstConfig burstConfig, ConfigParameterExtension configParameterExtension)
        {
            // In automatic mode, NPings is the smaller of the count the velocity range calls for
            // and the count that fits 100 percent load, and the resulting load is written back.
            if (configParameterExtension.AutoMeasurementLoad)
            {
                float velocityRange = burstConfig.VelocityRange;
                // With a single burst beam, the fifth-beam velocity range is used instead of
                // VelocityRange.
                if (burstConfig.NBeams == 1)
                {
                    velocityRange = burstConfig.VelocityRange5;
                }
                // The 0.015 and 20 arguments match the labelled standard deviation and minimum
                // resolvable velocity in ProcessAVGConfig. Here the wide-bandwidth flag is always
                // true.
                ushort NPingsBurst = (ushort)BBPShared.CalcNpings(burstConfig.CellSize, velocityRange, 0.015f, true, 20, planConfig.Frequency, 1500, burstConfig.NBeams);
                ushort nPingsBurstMeasLoad = (ushort)BBPShared.NPingsBurstMeasLoad(100, planConfig.Frequency, planConfig.ProfileEnabled, burstConfig.SamplingRate, burstConfig.NBeams, IsVelCH5(burstConfig), burstConfig.Altimeter);
                burstConfig.NPings = Math.Min(NPingsBurst, nPingsBurstMeasLoad);
                // Example: 40 pings needed for the velocity range against 80 pings at full load
                // gives NPings 40 and MeasurementLoad 100 × 40 / 80 = 50.
                configParameterExtension.MeasurementLoad = 100.0 * (burstConfig.NPings * 1.0) / (nPingsBurstMeasLoad * 1.0);        
            }
            else
            {
                // In manual mode, the stored load percentage is the input and NPings is the
                // result, while MeasurementLoad keeps the entered value.
                burstConfig.NPings = (ushort)BBPShared.NPingsBurstMeasLoad((float)configParameterExtension.MeasurementLoad, planConfig.Frequency, planConfig.ProfileEnabled, burstConfig.SamplingRate, burstConfig.NBeams, IsVelCH5(burstConfig), burstConfig.Altimeter);

            }

        }

        /// <summary>
        /// Applies the same automatic/manual split as the burst, for one averaged profile. The
        /// burst's echo sounder settings and the plan's burst flag are extra inputs to the load
        /// calculation.
        /// </summary>
        private void ProcessAVGConfig(PlanConfig planConfig, ProfileConfig profileConfig, BurstConfig burstConfig, EchoSounderConfig echoSounderConfig, ConfigParameterExtension configParameterExtension)
        {
            int NEchograms = 0;
            bool PulseCompEnabled = false;
            bool AutoPingCal = true;

            // Echogram count and pulse compression are used only when a burst exists, its echo
            // sounder is enabled and an echo sounder config is present. Otherwise they stay 0 and
            // false.
            if (burstConfig != null && (burstConfig.EchoSounder && echoSounderConfig != null))
            {
                NEchograms = echoSounderConfig.NEchograms;
                PulseCompEnabled = echoSounderConfig.PulseCompEnabled;
            }

            // At 55 or 75, the multiplexor follows the power level: -4 turns it on, while -6 or
            // lower turns it off. This must run before the load calculation, which takes
            // MultiplexorSelection as 1 or 0.
            if (planConfig.Frequency == 55 || planConfig.Frequency == 75)
            {
                profileConfig.MultiplexorSelection = profileConfig.PowerLevel > -6 ? true : false;
            }
           
            // In automatic mode, the same argument list is evaluated at 100 percent load to get
            // the most pings the load allows.
            if (configParameterExtension.AutoMeasurementLoad)
            {            
                
                //Calcualte the max NPings
                ushort NPingsMeasLoad = (ushort)BBPShared.NPingsAvgMeasLoad(
                                                        100,
                                                        planConfig.Frequency,
                                                        (int)profileConfig.AverageInterval,
                                                        profileConfig.CellSize,
                                                        (int)profileConfig.NCells,
                                                        profileConfig.BlankingDistance,
                                                        profileConfig.MultiplexorSelection ? 1 : 0,
                                                        (int)profileConfig.NBeams,
                                                        profileConfig.Altimeter,
                                                        profileConfig.IceTrack,
                                                        planConfig.BurstEnabled,
                                                        NEchograms,
                                                        PulseCompEnabled,
                                                        AutoPingCal);


                // Unlike the burst call, the bandwidth flag here follows the profile's
                // BandwidthSelection.
                ushort NPingsMeasRange = (ushort)BBPShared.CalcNpings(profileConfig.CellSize,               //Profiling cell size(in m)
                                                            profileConfig.VelocityRange,                       //Required velocity range(in m / s)
                                                            0.015f,                                            //Horizontal velocity standard deviation(in m/s)
                                                            profileConfig.BandwidthSelection == Bandwidth.BROAD,           //Bandwidth wide = true
                                                            20,                                           //Minimum resolvale velocity(in cm/s)
                                                            planConfig.Frequency,          //Frequency(in kHz)
                                                            1500,
                                                            (int)profileConfig.NBeams);              //nBeams


                //Take the smaller one as the NPings
                profileConfig.NPings = Math.Min(NPingsMeasRange, NPingsMeasLoad);
                // Load is the chosen ping count as a percentage of the full-load count. It is 100
                // when the load limit is the smaller value and below 100 when the velocity range
                // needs fewer pings.
                configParameterExtension.MeasurementLoad = 100.0 * (profileConfig.NPings * 1.0) / (NPingsMeasLoad * 1.0);

            }
            else
            {
                // In manual mode, the stored load percentage is passed where automatic mode passes
                // 100, giving the ping count that fits that load.
                profileConfig.NPings = (ushort)BBPShared.NPingsAvgMeasLoad(
                                                       (float)configParameterExtension.MeasurementLoad,
                                                       planConfig.Frequency,
                                                       (int)profileConfig.AverageInterval,
                                                       profileConfig.CellSize,
                                                       (int)profileConfig.NCells,
                                                       profileConfig.BlankingDistance,
                                                       profileConfig.MultiplexorSelection ? 1 : 0,
                                                       (int)profileConfig.NBeams,
                                                       profileConfig.Altimeter,
                                                       profileConfig.IceTrack,
                                                       planConfig.BurstEnabled,
                                                       NEchograms,
                                                       PulseCompEnabled,
                                                       AutoPingCal);   
            }

           
        }

        #region IDispoable

        /// <summary>
        /// Unregisters the message registered in the constructor, so the mediator no longer routes
        /// it to this instance.
        /// </summary>
        public void Dispose()
        {
            Mediator.Unregister(this, new[] { "DeploymentConfigChanged" });
        }

        #endregion
    }
}
