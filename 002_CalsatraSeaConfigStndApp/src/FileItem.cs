/*
 * Describes one named file entry by the names of its raw data, averaged, config and deploy files,
 * with size and timestamp. It derives flags and a short type summary from which of those names are
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Calsatra.SeaConfig.StndApp
{
    public class FileItem
    {
        public string Name { get; set; }
        public string DataFileName { get; set; }
        public string DeployFileName { get; set; }
        public string ConfigFileName { get; set; }
        public string AveragedFileName { get; set; }
        public long Size { get; set; }
        public DateTime Timestamp { get; set; }

        public int SplitCount { get; set; }
        public bool IsRawDataFile => !string.IsNullOrEmpty(DataFileName);
        public bool IsAvgDataFile => !string.IsNullOrEmpty(AveragedFileName);
        /// <summary>
        /// True only when both config and deploy names are set; either one alone gives false.
        /// </summary>
        public bool IsDataFile => !string.IsNullOrEmpty(ConfigFileName) && !string.IsNullOrEmpty(DeployFileName);

        // Related files:
        public List<string> DataFiles { get; set; } = new List<string>();
        /// <summary>
        /// Returns Name, so anything that prints the entry shows just its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// For data "x.dat", SplitCount 2, an averaged name and config "x.cfg", the result is
        /// "dat+2 | avgd | cfg". Without a data name the text starts with " | ".
        /// </summary>
        public string DataFileTypes
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(DataFileName))
                {
                    sb.Append(Path.GetExtension(DataFileName).Replace(".", ""));
                    // The split count is added only after a data extension, and only when
                    // positive.
                    if (SplitCount > 0)
                    {
                        sb.Append(string.Format("+{0}", SplitCount));
                    }
                }
                if (!string.IsNullOrEmpty(AveragedFileName))
                {
                    sb.Append(" | avgd");
                }
                if (!string.IsNullOrEmpty(ConfigFileName))
                {
                    sb.Append(" | ").Append(Path.GetExtension(ConfigFileName).Replace(".", ""));
                }
                if (!string.IsNullOrEmpty(DeployFileName))
                {
                    sb.Append(" | ").Append(Path.GetExtension(DeployFileName).Replace(".", ""));
                }
                return sb.ToString();
            }
        }
    }


}
