// Replacement for csmatio (not served by the registry): base of every MATLAB array.
using System;
using System.IO;
using csmatio.common;

namespace csmatio.types
{
    /// <summary>A named MATLAB array with its dimensions (column-major, M rows, N = product of the other dimensions).</summary>
    public abstract class MLArray
    {
        private readonly string name;
        private readonly int[] dims;

        protected MLArray(string name, int[] dims)
        {
            this.name = name ?? string.Empty;
            this.dims = dims.Length >= 2 ? (int[])dims.Clone() : new[] { dims.Length > 0 ? dims[0] : 0, 1 };
        }

        public string Name
        {
            get { return this.name; }
        }

        public int[] Dimensions
        {
            get { return (int[])this.dims.Clone(); }
        }

        public int M
        {
            get { return this.dims[0]; }
        }

        public int N
        {
            get
            {
                var n = 1;
                for (var i = 1; i < this.dims.Length; i++)
                {
                    n *= this.dims[i];
                }

                return n;
            }
        }

        public int Size
        {
            get { return this.M * this.N; }
        }

        /// <summary>mxXXX class of the array.</summary>
        internal abstract int ClassType { get; }

        /// <summary>Writes the sub-elements that follow the array name (real part, or the struct's fields).</summary>
        internal abstract void WriteContent(BinaryWriter writer);

        /// <summary>Writes the whole miMATRIX element; <paramref name="nameOverride"/> replaces the name (fields of a struct have none).</summary>
        internal void WriteMatrix(BinaryWriter writer, string nameOverride)
        {
            using (var body = new MemoryStream())
            {
                using (var w = new BinaryWriter(body, System.Text.Encoding.ASCII, true))
                {
                    var flags = new byte[8];
                    BitConverter.GetBytes((uint)this.ClassType).CopyTo(flags, 0);
                    WriteElement(w, MatDataTypes.miUINT32, flags);
                    var dimBytes = new byte[this.dims.Length * 4];
                    for (var i = 0; i < this.dims.Length; i++)
                    {
                        BitConverter.GetBytes(this.dims[i]).CopyTo(dimBytes, i * 4);
                    }

                    WriteElement(w, MatDataTypes.miINT32, dimBytes);
                    WriteElement(w, MatDataTypes.miINT8, System.Text.Encoding.ASCII.GetBytes(nameOverride ?? this.name));
                    this.WriteContent(w);
                }

                writer.Write(MatDataTypes.miMATRIX);
                writer.Write((int)body.Length);
                body.WriteTo(writer.BaseStream);
            }
        }

        /// <summary>Writes one data element: tag (type, byte count), data, padding to 8 bytes.</summary>
        internal static void WriteElement(BinaryWriter writer, int type, byte[] data)
        {
            writer.Write(type);
            writer.Write(data.Length);
            writer.Write(data);
            var pad = (8 - data.Length % 8) % 8;
            writer.Write(new byte[pad]);
        }
    }
}
