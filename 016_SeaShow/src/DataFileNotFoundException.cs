/*
 * Event arguments that hold one base folder path, set through the constructor.
 */
using System;
namespace Calsatra.SeaShow.GUI
{
    public class DataFileNotFoundArgs : EventArgs
    {
        public string BaseFolder { get; set; }
        public DataFileNotFoundArgs(string baseFolder) {
            BaseFolder = baseFolder;
        }
    }
}
