// Replacement for csmatio (not served by the registry): MATLAB uint32 array.
using csmatio.common;

namespace csmatio.types
{
    public class MLUInt32 : MLNumericArray<uint>
    {
        public MLUInt32(string name, uint[][] vals)
            : base(name, vals)
        {
        }

        public MLUInt32(string name, uint[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxUINT32_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miUINT32; }
        }
    }
}
