/*
 * Subscribes to the loader's profile data and, for each cell, appends one text line to that cell's
 * export file. Each line holds the timestamp, the cell index, every beam's velocity, a heading and
 * total speed from the first two velocity components, and every beam's amplitude.
 */
using System;
using System.Text;
using log4net;
using Calsatra.Convert.Pd;
using Calsatra.DataModels.Pd;

namespace Calsatra.SeaShow.GUI.Export {
    public class ProfileExporter : BaseExporter {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProfileExporter));
        private DataLoader loader;

        private String fileNamePattern;

        public ProfileExporter(DataLoader loader) {
            this.loader = loader;

            loader.RegisterOnNewData<ProfileData>(OnNewDataHandle);
        }

        public void OnNewDataHandle(object source, NewDataEventArg arg) {

            log.InfoFormat("Exporting profile data to ASCII");
            ProfileData profile = arg.Data as ProfileData;

            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

            // Data that is not ProfileData arrives here as null and is skipped.
            if (profile != null) {

                for (int cell = 0; cell < profile.NCells; cell++) {
                    StringBuilder sb = new StringBuilder();

                    // A missing velocity component counts as 0 in the heading and speed; for
                    // example, vx 0.3 and vy 0.4 give a speed of 0.500.
                    double vx = profile.GetVelocity(0, cell) != null ? (double)profile.GetVelocity(0, cell) : 0;
                    double vy = profile.GetVelocity(1, cell) != null ? (double)profile.GetVelocity(1, cell) : 0;
                    double heading = PdHelper.CompassAngle(vx, vy);
                    double vtot = Math.Sqrt(vx * vx + vy * vy);

                    // The invariant culture keeps a dot as the decimal separator, and the date
                    // fields are separated by spaces.
                    sb.AppendFormat(culture, "{0:MM dd yyyy HH mm ss} {1,3}", profile.Timestamp, cell);
                    for (int beam = 0; beam < profile.NBeams; beam++) {
                        // A null velocity formats as blanks padded to the column width.
                        sb.AppendFormat(culture, " {0,8:0.000}", profile.GetVelocity(beam, cell));
                    }
                    sb.AppendFormat(culture, " {0,5:0.0} {1,7:0.000}", heading, vtot);
                    for (int beam = 0; beam < profile.NBeams; beam++) {
                        sb.AppendFormat(culture, " {0,3:0}", profile.GetAmplitude(beam, cell));
                    }
                    sb.Append("\r\n");
                    Export(PathManager.Paths.ProfileExportPath(cell), sb.ToString());
                }
            }
        }
    }
}
