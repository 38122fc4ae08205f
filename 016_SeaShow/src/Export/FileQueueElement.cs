/*
 * Pairs a file name with a count of attempts that starts at zero.
 */
namespace Calsatra.SeaShow.GUI.Export {
    class FileQueueElement {
        public string Filename;
        public int NTries;

        public FileQueueElement(string filename) {
            Filename = filename;
            NTries = 0;
        }

    }
}
