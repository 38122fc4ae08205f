/*
 * Turns each WaveData that the DataLoader reports into one fixed-width ASCII line and passes it to
 * the base Export method together with the wave export path. The path is read from
 * PathManager.Paths once, in the constructor. That static must therefore be set before an exporter
 * is built, and later path changes do not reach this exporter.
 */
using System.Globalization;
using Calsatra.DataModels.Pd;

namespace Calsatra.SeaShow.GUI.Export
{
    public class WaveExporter : BaseExporter
    {
        readonly string fileName;
        public WaveExporter(DataLoader loader)
        {
            
            // The path is captured here only once, so changing BaseFolder or ExportFolder
            // afterwards does not move this exporter's output.
            fileName = PathManager.Paths.WaveExportPath;
            loader.RegisterOnNewData<WaveData>(OnNewDataHandle);
        }

        public void OnNewDataHandle(object source, NewDataEventArg arg)
        {
            log.InfoFormat("Exporting wave data to ASCII");
            WaveData wave = arg.Data as WaveData;
            // Invariant culture keeps '.' as the decimal separator on any machine locale, so the
            // columns read the same everywhere.
            CultureInfo culture = CultureInfo.InvariantCulture;
             // Values are right-aligned to fixed widths: an Hm0 of 1.5 with {1,5:0.00} gives "
             // 1.50". Error is written as three hex digits, so null gives 000 and 26 gives 01A.
             string strData =
               
                string.Format(culture,"{0:MM dd yyyy HH mm ss} {1,5:0.00} {2,5:0.00} {3,5:0.00} {4,5:0.00} {5,5:0.00} {6,5:0.00} {7,5:0.00} {8,6:0.00} {9,5:0.00} {10,6:0.00} {11,5:0.00} {12,5:0.00} {13,4} {14,4} {15,5:0.00} {16,5:0.0} {17:X3}\r\n",
                    wave.Timestamp, 
                    wave.Hm0,
                    wave.H3,
                    wave.H10, 
                    wave.HMax,
                    wave.Tm02,
                    wave.Tp,
                    wave.Tz,
                    wave.DirTp, 
                    wave.SprTp, 
                    wave.DirMean,
                    wave.UI,
                    wave.PressureMean,
                    wave.NumNoDet,
                    wave.NumBadDet,
                    wave.CurSpeedMean,
                    wave.CurDirMean, 
                    wave.Error != null ? (int)wave.Error: 0);
            Export(fileName, strData);
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(WaveExporter));

        
    }
}
