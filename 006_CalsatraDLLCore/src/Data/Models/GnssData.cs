using Calsatra.Core.Data.Tools;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class GnssData.
    /// </summary>
    [XmlType(TypeName = "data_gnss")]
    public class GnssData : BaseData
    {
        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [Unit("Date and time")]
        [Description("Timestamp")]
        public DateTime Timestamp
        { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        [Description("Valid")]
        public bool IsValid
        { get; set; }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>The heading.</value>
        [Unit("deg")]
        [Description("Heading")]
        public Single? Heading
        { get; set; }

        /// <summary>
        /// Gets or sets the pitch.
        /// </summary>
        /// <value>The pitch.</value>
        [Unit("deg")]
        [Description("Pitch")]
        public Single? Pitch
        { get; set; }

        /// <summary>
        /// Gets or sets the roll.
        /// </summary>
        /// <value>The roll.</value>
        [Unit("deg")]
        [Description("Roll")]
        public Single? Roll
        { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        [Unit("degrees")]
        [Description("Longitude")]
        public Single? Longitude
        { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        [Unit("degrees")]
        [Description("Latitude")]
        public Single? Latitude
        { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        [Unit("m")]
        [Description("Height")]
        public Single? Height
        { get; set; }

        /// <summary>
        /// Shallow copy. Every property declared here is a value type (DateTime, bool or a nullable
        /// Single), so the clone holds independent values for them. Any reference-type members
        /// inherited from BaseData would still be shared.
        /// </summary>
        public override object Clone()
        {
            return (GnssData)this.MemberwiseClone();
        }
    }
}
