namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// What a profile page of the wizard shows: the regular profile, or the alternating coarse or bottom-track profile.
    /// The wizard window names the page by its application (single, dual, echo sounder, LADCP): the dual page (coarse
    /// average) is the coarse profile, the LADCP page the bottom-track profile, the others the regular one.
    /// </summary>
    public enum ProfileMode
    {
        Regular,
        Coarse,
        BottomTrack,
        /// <summary>
        /// The aliases share values with the three base modes, so ToString or Enum.GetName may
        /// return either name for the same value.
        /// </summary>
        RegularSingle = Regular,
        RegularDual = Coarse,
        RegularEchoSounder = Regular,
        RegularLadcp = BottomTrack
    }
}
