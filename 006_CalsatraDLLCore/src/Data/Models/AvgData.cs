using System;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class AvgData.
    /// </summary>
    public class AvgData : BaseData
    {
        /// <summary>
        /// Gets or sets the sensory data.
        /// </summary>
        /// <value>The sensory data.</value>
        public SensorData SensorData
        { get; set; }

        /// <summary>
        /// Gets or sets the profile data.
        /// </summary>
        /// <value>The profile data.</value>
        public ProfileData ProfileData
        { get; set; }

        /// <summary>
        /// Deep copy. The clone gets its own SensorData and ProfileData, so changing the clone does
        /// not reach the source. A NullReferenceException is thrown if either one is null.
        /// </summary>
        public override object Clone()
        {
            var clone = (AvgData)this.MemberwiseClone();
            // This replaces the shared reference that MemberwiseClone copied across.
            clone.SensorData = (SensorData)this.SensorData.Clone();
            clone.ProfileData = (ProfileData)this.ProfileData.Clone();
            return clone;
        }
    }

    /// <summary>
    /// Class BurstData.
    /// </summary>
    public class BurstData : BaseData
    {

        /// <summary>
        /// Gets or sets the sensory data.
        /// </summary>
        /// <value>The sensory data.</value>
        public SensorData SensorData
        { get; set; }

        /// <summary>
        /// Gets or sets the profile data.
        /// </summary>
        /// <value>The profile data.</value>
        public ProfileData ProfileData
        { get; set; }

        /// <summary>
        /// Deep copy, the same as AvgData. Both SensorData and ProfileData must be non-null.
        /// </summary>
        public override object Clone()
        {
            var clone = (BurstData)this.MemberwiseClone();
            clone.SensorData = (SensorData)this.SensorData.Clone();
            clone.ProfileData = (ProfileData)this.ProfileData.Clone();
            return clone;
        }
    }

    /// <summary>
    /// Class StringDataRecord.
    /// </summary>
    public class StringDataRecord : BaseData
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int ID
        { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public String Content
        { get; set; }

        public override object Clone()
        {
            // A shallow copy is enough here because ID is a value type and a string cannot be
            // changed in place.
            return (StringDataRecord)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Class B64StringDataRecord.
    /// </summary>
    public class B64StringDataRecord : BaseData
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int ID
        { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public Byte[] Content
        { get; set; }

        public override object Clone()
        {
            // The clone shares the same Content array, so writing to its bytes changes both
            // records.
            return (B64StringDataRecord)this.MemberwiseClone();
        }
    }
}
