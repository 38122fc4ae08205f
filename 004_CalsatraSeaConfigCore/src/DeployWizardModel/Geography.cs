/*
 * Lists the kinds of deployment site the wizard offers, each value carrying a Key string and a
 * Description text for display.
 */
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public enum Geography
    {
        [Key("Geography.OpenOcean")]
        [Description("Open ocean")]
        OpenOcean,

        [Key("Geography.CoastalWater")]
        [Description("Coastal water")]
        CoastalWater,

        [Key("Geography.ArcticRegion")]
        [Description("Arctic region")]
        ArcticRegion
    }
}
