namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>The columns of the online profile table; a beam column's key is the name and the beam number (Vel1, Amp2).</summary>
    public enum GridDataType
    {
        /// <summary>
        /// Renaming a member changes every column key that is built from its name.
        /// </summary>
        Cell,
        Dist,
        Echo,
        Vel,
        Amp,
        Corr
    }
}
