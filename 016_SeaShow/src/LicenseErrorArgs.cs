using System;
namespace Calsatra.SeaShow.GUI
{
    public class LicenseErrorArgs : EventArgs
    {
        public string BoadId { get; set; }
        /// <summary>
        /// Parameter boardId is stored in the property BoadId.
        /// </summary>
        public LicenseErrorArgs(string boardId) {
            BoadId = boardId;
        }
    }
}
