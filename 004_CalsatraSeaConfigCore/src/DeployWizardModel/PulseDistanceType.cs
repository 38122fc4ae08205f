namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>How the pulse distance (lag) of a profile is chosen.</summary>
    public enum PulseDistanceType
    {
        Manual,
        AutoDistToBottom,
        AutoDistToSurface,
        AutoVelocityRange
    }
}
