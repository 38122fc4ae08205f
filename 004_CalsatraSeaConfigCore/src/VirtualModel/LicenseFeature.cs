namespace Calsatra.SeaConfig.Core.VirtualModel
{
    /// <summary>Feature numbers of instrument licences (LicenseItem.Feature) that the virtual instrument treats apart.</summary>
    public static class LicenseFeature
    {
        /// <summary>
        /// The power licence, which is not official and is stripped from virtual-instrument configs. Its number is not in
        /// the tree; taken as the one after the driver's License features (0 to 22).
        /// </summary>
        public const ushort Power = 23;
    }
}
