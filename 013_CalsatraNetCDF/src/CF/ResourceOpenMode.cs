namespace Calsatra.NetCDF.CF
{
    /// <summary>How <see cref="DataSet.Open"/> treats the file.</summary>
    public enum ResourceOpenMode
    {
        /// <summary>Opens an existing file for reading and writing.</summary>
        Open,
        /// <summary>Creates a new file, replacing one that exists.</summary>
        Create,
    }
}
