// Replacement for csmatio (not served by the registry): MATLAB int32 array.
using csmatio.common;

namespace csmatio.types
{
    public class MLInt32 : MLNumericArray<int>
    {
        public MLInt32(string name, int[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxINT32_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miINT32; }
        }
    }
}
