using System.Text;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>The consistency hash of a .deploy file.</summary>
    public static class MD5
    {
        /// <summary>MD5 of the UTF-8 text, as 32 lower-case hex digits.</summary>
        public static string MD5String(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // A null text is hashed as the empty string instead of throwing.
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    // "x2" gives two lower-case digits per byte, so 16 bytes make 32 characters.
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
