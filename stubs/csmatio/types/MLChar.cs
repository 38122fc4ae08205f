// Replacement for csmatio (not served by the registry): MATLAB char array (one row).
using System.IO;
using csmatio.common;

namespace csmatio.types
{
    public class MLChar : MLArray
    {
        private readonly string value;

        public MLChar(string name, string value)
            : base(name, new[] { value == null ? 0 : 1, value == null ? 0 : value.Length })
        {
            this.value = value ?? string.Empty;
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxCHAR_CLASS; }
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            var data = new byte[this.value.Length * 2];
            for (var i = 0; i < this.value.Length; i++)
            {
                data[2 * i] = (byte)this.value[i];
                data[2 * i + 1] = (byte)(this.value[i] >> 8);
            }

            WriteElement(writer, MatDataTypes.miUINT16, data);
        }
    }
}
