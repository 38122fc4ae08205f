/*
 * Maps the same USER keys as BBPUserConfig under other property names. XmlAttribute makes
 * XmlSerializer write each value as an attribute of the element instead of as a child element.
 */
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("USER", CommandSyntaxType.Prefix)]
    public class UserParameters
    {
        [XmlAttribute]
        [CommandParameter("POFF")]
        public double PressureOffset { get; set; }

        [XmlAttribute]
        [CommandParameter("DECL")]
        public double MagneticDeclination { get; set; }

        [XmlAttribute]
        [CommandParameter("HX")]
        public int HardIronHx { get; set; }
        [XmlAttribute]
        [CommandParameter("HY")]
        public int HardIronHy { get; set; }
        [XmlAttribute]
        [CommandParameter("HZ")]
        public int HardIronHz { get; set; }
    }
}
