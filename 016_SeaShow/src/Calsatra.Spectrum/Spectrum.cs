
namespace Calsatra.Spectrum
{
    /// <summary>
    /// FCoef 
    /// </summary>
    public struct FCoef
    {
        /// <summary>
        /// A1
        /// </summary>
        public double A1;
        /// <summary>
        /// A2
        /// </summary>
        public double A2;
        /// <summary>
        /// B1
        /// </summary>
        public double B1;
        /// <summary>
        /// B2
        /// </summary>
        public double B2;
    }
}
