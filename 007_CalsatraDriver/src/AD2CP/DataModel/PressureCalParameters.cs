/*
 * Maps pressure-sensor calibration onto postfix-syntax commands. PressureCalParameters and
 * PressureCalRange both bind "CALPRESS" but take different keys. Three classes bind
 * "CALPRESSCOEFF": one with all sixteen A-to-D coefficients, and two that split them into the A/B
 * half and the C/D half. All coefficients are floats shown with up to ten decimals in exponent
 * form.
 */
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// It holds eleven fields: the MT value, RREF, RB0 to RB3, T0 to T3, and a string ID.
    /// </summary>
    [CommandDefinition("CALPRESS", CommandSyntaxType.Postfix)]
    public class PressureCalParameters
    {
        #region Properties
        /// <summary>
        /// MT is the only numeric field here without a DisplayFormat attribute.
        /// </summary>
        [CommandParameter("MT")]
        public float MT { get; set; }
        /// <summary>
        /// The custom format shows one integer digit, up to ten decimals without trailing zeros,
        /// and a signed two-digit-minimum exponent. For example, 101325 displays as "1.01325E+05".
        /// </summary>
        [CommandParameter("RREF")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float RREF { get; set; }
        /// <summary>
        /// RB0 to RB3 form one numbered set, and T0 to T3 below form another.
        /// </summary>
        [CommandParameter("RB0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float RB0 { get; set; }
        [CommandParameter("RB1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float RB1 { get; set; }
        [CommandParameter("RB2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float RB2 { get; set; }
        [CommandParameter("RB3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float RB3 { get; set; }
        [CommandParameter("T0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float T0 { get; set; }
        /// <summary>
        /// In this command "T1" is a float coefficient. In BEAMIMP the same key fills a double
        /// named Temperature.
        /// </summary>
        [CommandParameter("T1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float T1 { get; set; }
        [CommandParameter("T2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float T2 { get; set; }
        [CommandParameter("T3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float T3 { get; set; }
        /// <summary>
        /// ID is the only string field in these pressure classes and has no display format.
        /// </summary>
        [CommandParameter("ID")]
        public string ID { get; set; }
        #endregion
    }

    /// <summary>
    /// PressureCalRange shares the "CALPRESS" command name with PressureCalParameters but carries
    /// only the integer RANGE key. Choosing one class or the other decides which keys are read or
    /// written for that command.
    /// </summary>
    [CommandDefinition("CALPRESS", CommandSyntaxType.Postfix)]
    public class PressureCalRange
    {
        #region Properties
        [CommandParameter("RANGE")]
        public int Range { get; set; }
        #endregion
    }

    /// <summary>
    /// Covers the full "CALPRESSCOEFF" set of sixteen floats: four groups, A to D, each with
    /// indices 0 to 3.
    /// </summary>
    [CommandDefinition("CALPRESSCOEFF", CommandSyntaxType.Postfix)]
    public class PressureCoeffCalParameters
    {

        /// <summary>
        /// The A0 to A3 properties here match those in PressureCoeffCalParameters_AB key for key.
        /// </summary>
        [CommandParameter("A0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A0 { get; set; }
        [CommandParameter("A1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A1 { get; set; }
        [CommandParameter("A2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A2 { get; set; }
        [CommandParameter("A3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A3 { get; set; }
        /// <summary>
        /// B0 to B3 close the first half, the half that PressureCoeffCalParameters_AB also covers.
        /// </summary>
        [CommandParameter("B0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B0 { get; set; }
        [CommandParameter("B1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B1 { get; set; }
        [CommandParameter("B2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B2 { get; set; }
        [CommandParameter("B3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B3 { get; set; }
        /// <summary>
        /// C0 to C3 start the second half, the half that PressureCoeffCalParameters_CD also covers.
        /// </summary>
        [CommandParameter("C0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C0 { get; set; }
        [CommandParameter("C1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C1 { get; set; }
        [CommandParameter("C2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C2 { get; set; }
        [CommandParameter("C3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C3 { get; set; }
        /// <summary>
        /// D0 to D3 are the last group. Together with C0 to C3 they match
        /// PressureCoeffCalParameters_CD exactly.
        /// </summary>
        [CommandParameter("D0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D0 { get; set; }
        [CommandParameter("D1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D1 { get; set; }
        [CommandParameter("D2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D2 { get; set; }
        [CommandParameter("D3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D3 { get; set; }
    }

    /// <summary>
    /// This class and PressureCoeffCalParameters_CD use the same command name. Together, their keys
    /// equal the sixteen in PressureCoeffCalParameters, with no overlap between them.
    /// </summary>
    [CommandDefinition("CALPRESSCOEFF", CommandSyntaxType.Postfix)]
    public class PressureCoeffCalParameters_AB
    {

        /// <summary>
        /// Keys and formats here are identical to the matching fields of the full class, so edits
        /// to one should be mirrored in the other.
        /// </summary>
        [CommandParameter("A0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A0 { get; set; }
        [CommandParameter("A1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A1 { get; set; }
        [CommandParameter("A2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A2 { get; set; }
        [CommandParameter("A3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float A3 { get; set; }
        [CommandParameter("B0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B0 { get; set; }
        [CommandParameter("B1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B1 { get; set; }
        [CommandParameter("B2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B2 { get; set; }
        [CommandParameter("B3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float B3 { get; set; }
    }

    /// <summary>
    /// Holds the C0 to D3 half of the "CALPRESSCOEFF" keys.
    /// </summary>
    [CommandDefinition("CALPRESSCOEFF", CommandSyntaxType.Postfix)]
    public class PressureCoeffCalParameters_CD
    {

        /// <summary>
        /// Keys and formats match the C and D fields of PressureCoeffCalParameters.
        /// </summary>
        [CommandParameter("C0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C0 { get; set; }
        [CommandParameter("C1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C1 { get; set; }
        [CommandParameter("C2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C2 { get; set; }
        [CommandParameter("C3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float C3 { get; set; }
        [CommandParameter("D0")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D0 { get; set; }
        [CommandParameter("D1")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D1 { get; set; }
        [CommandParameter("D2")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D2 { get; set; }
        [CommandParameter("D3")]
        [DisplayFormat(DataFormatString = "{0:0.##########E+00}")]
        public float D3 { get; set; }
    }
}
