/*
 * Carries the previous and the new data file path; the constructor takes the old path first.
 */
using System;
namespace Calsatra.SeaShow.GUI
{
    public class DataFileChangedEventArgs : EventArgs
    {
        public string NewFile { get; set; }
        public string OldFile { get; set; }

        public DataFileChangedEventArgs(string oldFile, string newFile)
        {
            OldFile = oldFile;
            NewFile = newFile;
        }
    }
}
