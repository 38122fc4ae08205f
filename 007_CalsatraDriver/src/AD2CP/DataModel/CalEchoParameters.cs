/*
 * Maps the postfix-syntax "CALECHO" command onto three doubles, keyed CHA0, CHB0 and CHC0. The
 * class carries a six-value FwVersion list.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("CALECHO", CommandSyntaxType.Postfix)]
    [FwVersion("1000.0,2201.0,3041.1,4040.1,7017.1,8000.0")]
    public class CalEchoParameters
    {
        [CommandParameter("CHA0")]
        public double ChA0 { get; set; }
        [CommandParameter("CHB0")]
        public double ChB0 { get; set; }
        [CommandParameter("CHC0")]
        public double ChC0 { get; set; }
    }
}
