// Replacement for csmatio (not served by the registry): MATLAB struct array.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using csmatio.common;

namespace csmatio.types
{
    /// <summary>
    /// MATLAB struct. As in csmatio, <c>this[field, index] = value</c> files the value under the element index it is
    /// given, and the writer writes the fields of all indices one after the other in field order.
    /// </summary>
    public class MLStructure : MLArray
    {
        private const int MaxFieldNameLength = 64;

        private readonly List<string> keys = new List<string>();
        private readonly SortedDictionary<int, Dictionary<string, MLArray>> fields = new SortedDictionary<int, Dictionary<string, MLArray>>();

        public MLStructure(string name, int[] dims)
            : base(name, dims)
        {
        }

        public MLArray this[string name, int index]
        {
            set
            {
                if (!this.keys.Contains(name))
                {
                    this.keys.Add(name);
                }

                Dictionary<string, MLArray> element;
                if (!this.fields.TryGetValue(index, out element))
                {
                    element = new Dictionary<string, MLArray>();
                    this.fields.Add(index, element);
                }

                element[name] = value;
            }
        }

        internal override int ClassType
        {
            get { return MatDataTypes.mxSTRUCT_CLASS; }
        }

        internal override void WriteContent(BinaryWriter writer)
        {
            var nameLength = System.Math.Min(MaxFieldNameLength, this.keys.Select(k => k.Length).DefaultIfEmpty(0).Max() + 1);
            WriteElement(writer, MatDataTypes.miINT32, System.BitConverter.GetBytes(nameLength));

            var names = new byte[nameLength * this.keys.Count];
            for (var i = 0; i < this.keys.Count; i++)
            {
                var b = Encoding.ASCII.GetBytes(this.keys[i]);
                System.Array.Copy(b, 0, names, i * nameLength, System.Math.Min(b.Length, nameLength - 1));
            }

            WriteElement(writer, MatDataTypes.miINT8, names);

            foreach (var element in this.fields.Values)
            {
                foreach (var key in this.keys)
                {
                    MLArray value;
                    if (element.TryGetValue(key, out value))
                    {
                        value.WriteMatrix(writer, string.Empty);
                    }
                }
            }
        }
    }
}
