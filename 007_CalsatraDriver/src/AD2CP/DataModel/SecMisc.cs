/*
 * Maps the prefix-syntax "SECMISC" command onto two bool flags, RECDIRTY and RECFORMAT. The class
 * carries a six-value FwVersion list.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("SECMISC", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,2206.11,3048.1,4043.4,7018.8,8000.0")]
    public class SecMisc
    {
        [CommandParameter("RECDIRTY")]
        public bool RecorderDirty { get; set; }
        [CommandParameter("RECFORMAT")]
        public bool RecorderFormat { get; set; }
    }
}
