// Replacement for csmatio (not served by the registry): numeric MATLAB array stored column-major.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace csmatio.types
{
    /// <summary>Numeric MATLAB array; element (m, n) is at m + n * M.</summary>
    public abstract class MLNumericArray<T> : MLArray where T : unmanaged
    {
        private readonly T[] real;

        /// <summary>An array of zeros with the given dimensions.</summary>
        protected MLNumericArray(string name, int[] dims)
            : base(name, dims)
        {
            this.real = new T[this.Size];
        }

        /// <summary>A matrix from rows: vals[m][n].</summary>
        protected MLNumericArray(string name, T[][] vals)
            : base(name, new[] { vals.Length, vals.Length > 0 ? vals[0].Length : 0 })
        {
            this.real = new T[this.Size];
            for (var m = 0; m < vals.Length; m++)
            {
                for (var n = 0; n < vals[m].Length && n < this.N; n++)
                {
                    this.real[m + n * this.M] = vals[m][n];
                }
            }
        }

        /// <summary>A matrix of m rows from column-packed values.</summary>
        protected MLNumericArray(string name, T[] vals, int m)
            : base(name, new[] { m, m == 0 ? 0 : vals.Length / m })
        {
            this.real = new T[this.Size];
            Array.Copy(vals, this.real, this.real.Length);
        }

        /// <summary>Data element type (miXXX) of the stored values.</summary>
        internal abstract int DataType { get; }

        public T Get(int m, int n)
        {
            return this.real[m + n * this.M];
        }

        public void Set(T value, int m, int n)
        {
            this.real[m + n * this.M] = value;
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            WriteElement(writer, this.DataType, MemoryMarshal.AsBytes(this.real.AsSpan()).ToArray());
        }
    }
}
