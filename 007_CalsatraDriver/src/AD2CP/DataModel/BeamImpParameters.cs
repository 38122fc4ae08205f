/*
 * Maps the postfix-syntax "BEAMIMP" command onto a beam index, five double coefficients P0 to P4,
 * and a temperature.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("BEAMIMP", CommandSyntaxType.Postfix)]
    public class BeamImpParameters
    {
        #region Properties
        [CommandParameter("BEAM")]
        public int Beam { get; set; }
        /// <summary>
        /// Each double uses the general "G" format, which picks fixed or scientific notation,
        /// whichever is more compact.
        /// </summary>
        [CommandParameter("P0")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double P0 { get; set; }
        [CommandParameter("P1")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double P1 { get; set; }
        [CommandParameter("P2")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double P2 { get; set; }
        [CommandParameter("P3")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double P3 { get; set; }
        [CommandParameter("P4")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double P4 { get; set; }
        /// <summary>
        /// The key is "T1", not a name derived from the property. The same key means a different
        /// float field in the CALPRESS command.
        /// </summary>
        [CommandParameter("T1")]
        [DisplayFormat(DataFormatString = "{0:G}")]
        public double Temperature { get; set; }
        #endregion
    }
}
