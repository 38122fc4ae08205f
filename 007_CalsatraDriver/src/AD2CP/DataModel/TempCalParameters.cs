/*
 * Maps the postfix-syntax "CALTEMP" command onto a single double, keyed "SC" and stored as Scale.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("CALTEMP", CommandSyntaxType.Postfix)]
    public class TempCalParameters
    {
        [CommandParameter("SC")]
        public double Scale { get; set; }

    }
}
