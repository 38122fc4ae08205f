/*
 * Pairs a data file name with its matching configuration file name.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    public class SignatureFileName
    {
        public string DataName;
        public string CFGName;
    }
}
