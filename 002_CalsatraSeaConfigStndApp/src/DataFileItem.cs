/*
 * Holds a file's name and a path as two independently settable strings.
 */
namespace Calsatra.SeaConfig.StndApp
{
    public class DataFileItem
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
