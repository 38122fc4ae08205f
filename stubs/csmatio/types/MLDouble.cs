// Replacement for csmatio (not served by the registry): MATLAB double array.
using csmatio.common;

namespace csmatio.types
{
    public class MLDouble : MLNumericArray<double>
    {
        public MLDouble(string name, int[] dims)
            : base(name, dims)
        {
        }

        public MLDouble(string name, double[][] vals)
            : base(name, vals)
        {
        }

        public MLDouble(string name, double[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxDOUBLE_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miDOUBLE; }
        }
    }
}
