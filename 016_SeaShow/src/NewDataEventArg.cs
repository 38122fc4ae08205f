using System;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// A record the data loader has read (SensorData, ProfileData, WaveData...).
    /// </summary>
    public class NewDataEventArg : EventArgs
    {
        public object Data { get; set; }

        /// <summary>
        /// The record is stored as given; a null one is not rejected.
        /// </summary>
        public NewDataEventArg(object data)
        {
            Data = data;
        }
    }
}
