/*
 * Converts between a three-way fifth-beam mode and the NBeams/BeamSel pair of a burst
 * configuration. SetupBeamsBy writes a pair that GetBeam5Mode maps back to the same mode, so a
 * round trip is stable.
 */
using Calsatra.Driver.AD2CP.DataModel;
using System;

namespace Calsatra.SeaConfig.Core
{
    public class DeploymentConfigResolver
    {
        #region Public methods
        public enum Beam5Mode
        {
            Off = 0,
            Single = 1,
            Interleaved = 2,
        };


        public static Beam5Mode GetBeam5Mode(BurstConfig burstConfig)
        {
            // NBeams 5 means Interleaved whatever BeamSel holds. Any pair other than NBeams 1 with
            // BeamSel 5, such as NBeams 1 with BeamSel 0, is Off.
            if (burstConfig.NBeams == 1 && burstConfig.BeamSel == 5)
            {
                return Beam5Mode.Single;
            }
            else if (burstConfig.NBeams == 5)
            {
                return Beam5Mode.Interleaved;
            }
            else
            {
                return Beam5Mode.Off;
            }
        }


        public static void SetupBeamsBy(Beam5Mode beam5Mode, ref BurstConfig burstConfig)
        {
            switch (beam5Mode)
            {
                case Beam5Mode.Off:
                    burstConfig.NBeams = 1;
                    burstConfig.BeamSel = 0;
                    break;
                case Beam5Mode.Single:
                    burstConfig.NBeams = 1;
                    burstConfig.BeamSel = 5;
                    break;
                case Beam5Mode.Interleaved:
                    burstConfig.NBeams = 5;
                    burstConfig.BeamSel = 0;
                    break;
                // An undefined mode value leaves the burst config unchanged.
                default:
                    break;
            }
         
        }

        #endregion
    }
}
