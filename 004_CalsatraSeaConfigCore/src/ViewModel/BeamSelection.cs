namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>Burst beam selection (the CH parameter of the burst configuration).</summary>
    public enum BeamSelection : ushort
    {
        /// <summary>The slanted beams; beam 5 is not used.</summary>
        DontUseBeam5 = 0,

        /// <summary>Beam 5 only.</summary>
        SelectBeam5 = 5
    }
}
