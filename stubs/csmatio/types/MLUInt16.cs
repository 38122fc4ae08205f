// Replacement for csmatio (not served by the registry): MATLAB uint16 array.
using csmatio.common;

namespace csmatio.types
{
    public class MLUInt16 : MLNumericArray<ushort>
    {
        public MLUInt16(string name, ushort[][] vals)
            : base(name, vals)
        {
        }

        public MLUInt16(string name, ushort[] vals, int m)
            : base(name, vals, m)
        {
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxUINT16_CLASS; }
        }

        internal override int DataType
        {
            get { return MatDataTypes.miUINT16; }
        }
    }
}
