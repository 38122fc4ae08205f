using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Information about the firmware.
    /// </summary>
    public class Firmware 
    {
        /// <summary>
        /// Version of the firmware and the compile date.
        /// </summary>
        public Version Version
        {
            get;
            set;
        }

        public DateTime TimeStamp
        {

            get;
            set;
        }

        /// <summary>
        /// Information about what the instrument can do based on the firmware.
        /// </summary>
        public Features Features
        {
            get;
            set;
        }

        public Firmware()
        {
            TimeStamp = DateTime.MinValue.ToUniversalTime();
            Version = new Version();
            Features = new Features();
        }
    }
}
