/*
 * String counterpart of BurstHrConfig under BURSTHRLIM, with the same eight keys and firmware
 * list, so each limit text lines up with one typed setting.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("BURSTHRLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2200.0,3043.0")]

    public class BurstHrConfigLimits
    {
        [CommandParameter("NC")]
        public string NCells { get; set; }
        [CommandParameter("CS")]
        public string CellSize { get; set; }
        [CommandParameter("BD")]
        public string BlankingDistance { get; set; }
        [CommandParameter("PL")]
        public string PowerLevel { get; set; }
        [CommandParameter("PROC")]
        public string Processing { get; set; }
        [CommandParameter("LAG")]
        public string Lag { get; set; }
        [CommandParameter("LAG5")]
        public string Lag5 { get; set; }
        [CommandParameter("SCORR")]
        public string SideCorrelators { get; set; }
    }
}
