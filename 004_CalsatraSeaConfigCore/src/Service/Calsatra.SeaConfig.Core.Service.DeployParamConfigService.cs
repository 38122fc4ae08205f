using System;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.SeaConfig.Core.Service
{
    public class DeployParamConfigService : IDeployParamConfigService
    {
        private CoreContext coreContext;
        private IInstrument instrument;

        /// <summary>
        /// Deployment parameter configuration service constructor.
        /// </summary>
        /// <param name="coreContext">Core context with information to operate.</param>
        /// <param name="instrument">AD2CP instrument used by the application.</param>
        public DeployParamConfigService(CoreContext coreContext, IInstrument instrument)
        {
            this.coreContext = coreContext;
            this.instrument = instrument;
        }

        /// <summary>
        /// Get the minimum Cell Size Increment for this instrument
        /// </summary>
        /// <value>
        /// The minimum cell size value
        /// </value>
        public double GetCellSizeIncrement()
        {
            double increment;
            // The increment is read from the instrument's configured frequency on every call.
            // Higher frequencies give finer steps: for example, 500 gives 0.25 and 1000 gives 0.1.
            switch (instrument.Configuration.BBPInfo.Sensors.Frequency)
            {
                // 55 and 75 share an increment of 1, and 100 and 250 share 0.5.
                case 55:
                case 75:
                    increment = 1;
                    break;
                case 100:
                    increment = 0.5;
                    break;
                case 250:
                    increment = 0.5;
                    break;
                case 500:
                    increment = 0.25;
                    break;
                case 1000:
                    increment = .1;
                    break;
                default:
                    // Any other frequency, zero included, throws instead of falling back to a
                    // default.
                    throw new ArgumentException("Instrument Frequency Not Supported");
            }
            return increment;
        }
    }
}
