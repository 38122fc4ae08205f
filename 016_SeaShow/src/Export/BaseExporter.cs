/*
 * Export appends ASCII text to the given file and then writes the same text to a second file whose
 * path is derived from the first.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Calsatra.Common;

namespace Calsatra.SeaShow.GUI.Export {
    public class BaseExporter {

        private static readonly ILog log = LogManager.GetLogger(typeof(BaseExporter));

        protected void Export(string fileName, string textData) {

            // Append mode creates the file if needed and keeps earlier records; an error here is
            // not caught and reaches the caller.
            using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read)) {
                var b = Encoding.ASCII.GetBytes(textData);
                fs.Write(b, 0, b.Length);
            }

            // The derived file is recreated on each call, so it holds only the latest record; a
            // failure there is logged and ignored.
            var singleFileName = PathManager.Paths.SingleExportPath(fileName);
            try {
                using (FileStream fs = new FileStream(singleFileName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
                    var b = Encoding.ASCII.GetBytes(textData);
                    fs.Write(b, 0, b.Length);
                }
            }
            catch (Exception e) {
                log.WarnFormatEx(e, "Unable to export data to file \"{0}\" : {1}", fileName, e.Message);
            }

        }
    }
}
