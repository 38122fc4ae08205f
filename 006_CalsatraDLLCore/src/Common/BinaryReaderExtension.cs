using System.IO;

namespace Calsatra.Core.Common
{
    public static class BinaryReaderExtension
    {
        /// <summary>
        /// Reads the string of length nChars. The string is 0-padded so the returned string is trimmed
        /// </summary>
        /// <param name="br">BinaryReader</param>
        /// <param name="nChars">integer with length of reading</param>
        /// <returns>string, trimmed to the included string</returns>
        public static string ReadString(this BinaryReader br, int nChars){
            // nChars counts characters in the reader's encoding, not bytes.
            var result = br.ReadChars(nChars);
            int i = 0;
            // Cut at the first NUL; any text after it is dropped.
            for (; i < nChars && result[i] != 0; i++) ;
            return new string(result, 0, i);
        }
    }
}
