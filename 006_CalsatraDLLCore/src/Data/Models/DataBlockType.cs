namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Data block type
    /// Data blocks consist of a header and a data container. The data block type is the
    /// combination of main type, sub type and version.
    /// </summary>
    public struct DataBlockType : System.IEquatable<DataBlockType>
    {
        /// <summary>
        /// Main type
        /// </summary>
        public MainType MainType;

        /// <summary>
        /// Sub type
        /// </summary>
        public ushort SubType;

        /// <summary>
        /// Version
        /// </summary>
        public byte Version;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBlockType"/> struct.
        /// </summary>
        /// <param name="mainType">Main type</param>
        /// <param name="subType">Sub type</param>
        /// <param name="version">Version</param>
        public DataBlockType(MainType mainType, ushort subType, byte version = 0)
        {
            MainType = mainType;
            SubType = subType;
            Version = version;
        }

        /// <summary>
        /// Indicates whether an object is equal to this instance.
        /// </summary>
        /// <param name="other">Other object to compare to</param>
        /// <returns>True if equal, false otherwise</returns>
        public bool Equals(DataBlockType other)
        {
            // A Version of 0 in other acts as a wildcard. (X,1,3).Equals((X,1,0)) is true, but
            // (X,1,0).Equals((X,1,3)) is false, so the order of the comparison matters.
            return (this.MainType == other.MainType) && (this.SubType == other.SubType) && (this.Version == other.Version || other.Version == 0);
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // The format is main type, sub type and version joined by colons. The Unknown type
            // used by DataBlock prints as "Unknown:0:0".
            return string.Format("{0}:{1}:{2}", this.MainType, this.SubType, this.Version);
        }
    }
}
