using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>Orientation of the instrument in the wizard plan.</summary>
    public enum Orientation
    {
        /// <summary>
        /// Keys are literal strings and stay fixed if a member is renamed.
        /// </summary>
        [Key("Orientation.UpLooking")]
        [Description("Up looking")]
        UpLooking,

        [Key("Orientation.DownLooking")]
        [Description("Down looking")]
        DownLooking
    }
}
