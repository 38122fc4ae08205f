namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Class that contains information made in the production of the device.
    /// </summary>
    public class ProductionSetup 
    {
        /// <summary>
        /// Firmware
        /// </summary>
        public Firmware Firmware
        {
            get;
            set;
        }

        /// <summary>
        /// Calibration data for the device
        /// </summary>
        public Calibration Calibration
        {
            get;
            set;
        }

        public ProductionSetup()
        {
            Firmware = new Firmware();
            Calibration = new Calibration();
        }
    }
}
