// Replacement for csmatio (not served by the registry): MATLAB uint8 array.
using csmatio.common;

namespace csmatio.types
{
    public class MLUInt8 : MLNumericArray<byte>
    {
        public MLUInt8(string name, int[] dims)
            : base(name, dims)
        {
        }

        public MLUInt8(string name, byte[][] vals)
            : base(name, vals)
        {
        }

        public MLUInt8(string name, byte[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxUINT8_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miUINT8; }
        }
    }
}
