/*
 * Maps the postfix-syntax "CALTILT" command onto two doubles. The keys are "PO" and "RO", stored
 * as PitchOffset and RollOffset.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("CALTILT", CommandSyntaxType.Postfix)]
    public class TiltCalParameters
    {
        [CommandParameter("PO")]
        public double PitchOffset { get; set; }
        [CommandParameter("RO")]
        public double RollOffset { get; set; }
    }
}
