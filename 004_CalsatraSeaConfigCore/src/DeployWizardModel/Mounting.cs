/*
 * Lists the ways an instrument can be mounted in a wizard plan; each value carries a Key string of
 * the form "Mounting.<name>" and a Description text.
 */
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public enum Mounting
    {
        /// <summary>
        /// Values take the numbers 0 to 5 in declaration order, so inserting or moving one changes
        /// the underlying number of the values after it.
        /// </summary>
        [Key("Mounting.Fixedframe")]
        [Description("Fixed frame")]
        Fixedframe,

        [Key("Mounting.SurfaceBuoy")]
        [Description("Surface buoy")]
        SurfaceBuoy,

        [Key("Mounting.SubsurfaceBuoy")]
        [Description("Subsurface buoy")]
        SubsurfaceBuoy,

        [Key("Mounting.BottomMounted")]
        [Description("Bottom mounted")]
        BottomMounted,

        [Key("Mounting.MovingPlatform")]
        [Description("Moving platform")]
        MovingPlatform,

        [Key("Mounting.MooringLine")]
        [Description("Mooring line")]
        MooringLine
    }
}
