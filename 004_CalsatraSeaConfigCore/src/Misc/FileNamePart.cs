/*
 * Start index and length of one fixed-width field inside a standard file name.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    public struct FileNamePart
    {
        public int Pos;
        public int Len;

        public FileNamePart(int pos, int len)
        {
            Pos = pos;
            Len = len;
        }
    }
}
