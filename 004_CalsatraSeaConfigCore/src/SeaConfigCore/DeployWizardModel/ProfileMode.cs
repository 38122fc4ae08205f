namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// What a profile page of the wizard shows: the regular profile, or the alternating coarse or bottom-track profile.
    /// The wizard window names the regular page by its application (single, dual, echo sounder, LADCP); the LADCP page is
    /// the bottom-track profile.
    /// </summary>
    public enum ProfileMode
    {
        Regular,
        Coarse,
        BottomTrack,
        RegularSingle = Regular,
        RegularDual,
        RegularEchoSounder,
        RegularLadcp = BottomTrack
    }
}
