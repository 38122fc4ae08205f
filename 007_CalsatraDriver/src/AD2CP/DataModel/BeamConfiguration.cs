/*
 * Maps the get-only "BEAMCFGLIST" command onto one beam's geometry and hardware fields. Every
 * property is an XmlAttribute, so XmlSerializer writes them as attributes of the element, not as
 * child elements. Integer fields share one display format, and double fields share another.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// The GetOnly syntax type marks this command as read-only, unlike the Prefix and Postfix
    /// commands elsewhere.
    /// </summary>
    [CommandDefinition("BEAMCFGLIST", CommandSyntaxType.GetOnly)]
    public class BeamConfiguration
    {
        /// <summary>
        /// The integer fields Beam, Frequency, Bandwidth, BoardIndex and HardwareBeam all use the
        /// "{0:E+00}" display format.
        /// </summary>
        [XmlAttribute]
        [CommandParameter("BEAM")]
        [DisplayFormat(DataFormatString = "{0:E+00}")]
        public int Beam { get; set; }
        /// <summary>
        /// The custom format shows one integer digit, up to two decimals, and a signed exponent of
        /// at least two digits. For example, 25.5 displays as "2.55E+01".
        /// </summary>
        [XmlAttribute]
        [CommandParameter("THETA")]
        [DisplayFormat(DataFormatString = "{0:0.##E+00}")]
        public double Theta { get; set; }
        [XmlAttribute]
        [CommandParameter("PHI")]
        [DisplayFormat(DataFormatString = "{0:0.##E+00}")]
        public double Phi { get; set; }
        [XmlAttribute]
        [CommandParameter("FREQ")]
        [DisplayFormat(DataFormatString = "{0:E+00}")]
        public int Frequency { get; set; }
        [XmlAttribute]
        [CommandParameter("BW")]
        [DisplayFormat(DataFormatString = "{0:E+00}")]
        public int Bandwidth { get; set; }
        [XmlAttribute]
        [CommandParameter("BRD")]
        [DisplayFormat(DataFormatString = "{0:E+00}")]
        public int BoardIndex { get; set; }
        [XmlAttribute]
        [CommandParameter("HWBEAM")]
        [DisplayFormat(DataFormatString = "{0:E+00}")]
        public int HardwareBeam { get; set; }
        [XmlAttribute]
        [CommandParameter("ZNOM")]
        [DisplayFormat(DataFormatString = "{0:0.##E+00}")]
        public double ZNOM { get; set; }
        /// <summary>
        /// Only Dia has its own FwVersion list of six comma-separated values, on top of the
        /// class-level mapping.
        /// </summary>
        [XmlAttribute]
        [CommandParameter("DIA")]
        [DisplayFormat(DataFormatString = "{0:0.##E+00}")]
        [FwVersion("1000.0,2210.12,3051.0,4046.1,7021.0,8000.0")]
        public double Dia { get; set; }
    }
}
