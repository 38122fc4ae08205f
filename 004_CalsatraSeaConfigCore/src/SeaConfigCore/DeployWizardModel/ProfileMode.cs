namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>What a profile page of the wizard shows: the regular profile, or the alternating coarse or bottom-track profile.</summary>
    public enum ProfileMode
    {
        Regular,
        Coarse,
        BottomTrack
    }
}
