// Replacement for csmatio (not served by the registry): MATLAB uint64 array.
using csmatio.common;

namespace csmatio.types
{
    public class MLUInt64 : MLNumericArray<ulong>
    {
        public MLUInt64(string name, ulong[][] vals)
            : base(name, vals)
        {
        }

        public MLUInt64(string name, ulong[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxUINT64_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miUINT64; }
        }
    }
}
