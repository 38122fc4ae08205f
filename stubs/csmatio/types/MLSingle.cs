// Replacement for csmatio (not served by the registry): MATLAB single array.
using csmatio.common;

namespace csmatio.types
{
    public class MLSingle : MLNumericArray<float>
    {
        public MLSingle(string name, int[] dims)
            : base(name, dims)
        {
        }

        public MLSingle(string name, float[][] vals)
            : base(name, vals)
        {
        }

        public MLSingle(string name, float[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxSINGLE_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miSINGLE; }
        }
    }
}
