
/*
 * Holds two models of the USER command, both Prefix. BBPUserConfig has pressure offset,
 * declination and HX, HY, HZ, while DvlUserConfig has pressure offset, ROTXY and a 3×3 set of MA
 * values. Both map POFF to PressureOffset, so the same key feeds either model.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    // "USER POFF=0.000 DECL=4.560 HX=0 HY=0 HZ=0"
    
    [CommandDefinition("USER", CommandSyntaxType.Prefix)]
    public class BBPUserConfig
    {
        [CommandParameter("POFF")]
        public double PressureOffset { get; set; }
        [CommandParameter("DECL")]
        public double Declination { get; set; }
        [CommandParameter("HX")]
        public int Hx { get; set; }
        [CommandParameter("HY")]
        public int Hy { get; set; }
        [CommandParameter("HZ")]
        public int Hz { get; set; }
    }

    //POFF=-0.000 ROTXY=45.000 MA11=1.0000 MA12=0.0000 MA13=0.0000 MA21=0.0000 MA22=1.0000 MA23=0.0000 MA31=0.0000 MA32=0.0000 MA33=1.0000
    [CommandDefinition("USER", CommandSyntaxType.Prefix)]
    public class DvlUserConfig
    {
        [CommandParameter("POFF")]
        public double PressureOffset { get; set; }
        [CommandParameter("ROTXY")]
        public double AlignmentOffset { get; set; }

        /// <summary>
        /// MA11 through MA33 name the row and column of a 3×3 matrix; the example above is the
        /// identity, with ones on the diagonal and zeros elsewhere. All nine carry the
        /// 4000.0-4040.0 version range, while POFF and ROTXY carry none.
        /// </summary>
        [CommandParameter("MA11")]
        [FwVersion("4000.0-4040.0")]
        public double Ma11 { get; set; }
        [CommandParameter("MA12")]
        [FwVersion("4000.0-4040.0")]
        public double Ma12 { get; set; }
        [CommandParameter("MA13")]
        [FwVersion("4000.0-4040.0")]
        public double Ma13 { get; set; }

        [CommandParameter("MA21")]
        [FwVersion("4000.0-4040.0")]
        public double Ma21 { get; set; }
        [CommandParameter("MA22")]
        [FwVersion("4000.0-4040.0")]
        public double Ma22 { get; set; }
        [CommandParameter("MA23")]
        [FwVersion("4000.0-4040.0")]
        public double Ma23 { get; set; }

        [CommandParameter("MA31")]
        [FwVersion("4000.0-4040.0")]
        public double Ma31 { get; set; }
        [CommandParameter("MA32")]
        [FwVersion("4000.0-4040.0")]
        public double Ma32 { get; set; }
        [CommandParameter("MA33")]
        [FwVersion("4000.0-4040.0")]
        public double Ma33 { get; set; }

    }
}
