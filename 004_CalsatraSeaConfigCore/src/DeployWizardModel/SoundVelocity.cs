/*
 * Chooses whether the plan takes sound velocity as measured or as a manually entered value.
 */
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public enum SoundVelocity
    {
        [Key("SoundVelocity.Measured")]
        [Description("Measured")]
        Measured,

        [Key("SoundVelocity.Manual")]
        [Description("Manual")]
        Manual
    }
}
