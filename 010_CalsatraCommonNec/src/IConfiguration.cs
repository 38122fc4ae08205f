namespace Calsatra.Common
{
    /// <summary>
    /// A configuration that carries a protocol version and can report whether it is valid.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Used for checking if a certain configuration is valid. (for instance checksum check)          
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Protocol version of the configuration.
        /// </summary>
        int Version { get; set; }
    }
}
