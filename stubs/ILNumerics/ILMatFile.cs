// Replacement for ILNumerics (not served by the registry): writes the arrays added as a MATLAB Level 5 MAT-file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ILNumerics
{
    public class ILMatFile : IDisposable
    {
        private readonly List<KeyValuePair<string, ILBaseArray>> arrays = new List<KeyValuePair<string, ILBaseArray>>();

        public void AddArray(ILBaseArray array, string name)
        {
            arrays.Add(new KeyValuePair<string, ILBaseArray>(name, array));
        }

        /// <summary>Writes a MAT-file v5: 128-byte header, then one uncompressed miMATRIX element per array.</summary>
        public void Write(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                var header = Encoding.ASCII.GetBytes(("MATLAB 5.0 MAT-file, Created by ILNumerics on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture)).PadRight(116));
                writer.Write(header, 0, 116);
                writer.Write(new byte[8]);
                writer.Write((short)0x0100);
                writer.Write(Encoding.ASCII.GetBytes("IM"));
                foreach (var pair in arrays)
                    WriteMatrix(writer, pair.Key, pair.Value);
            }
        }

        public void Dispose()
        {
            arrays.Clear();
        }

        private static void WriteMatrix(BinaryWriter writer, string name, ILBaseArray array)
        {
            Array data = array.Data;
            int dataType, classType;
            switch (Type.GetTypeCode(data.GetType().GetElementType()))
            {
                case TypeCode.Double: dataType = 9; classType = 6; break;
                case TypeCode.Single: dataType = 7; classType = 7; break;
                case TypeCode.SByte: dataType = 1; classType = 8; break;
                case TypeCode.Byte: dataType = 2; classType = 9; break;
                case TypeCode.Int16: dataType = 3; classType = 10; break;
                case TypeCode.UInt16: dataType = 4; classType = 11; break;
                case TypeCode.Int32: dataType = 5; classType = 12; break;
                case TypeCode.UInt32: dataType = 6; classType = 13; break;
                case TypeCode.Int64: dataType = 12; classType = 14; break;
                case TypeCode.UInt64: dataType = 13; classType = 15; break;
                default: throw new NotSupportedException("MAT-file element type " + data.GetType().GetElementType());
            }

            var dims = array.Size.Dims;
            var dimBytes = new byte[dims.Length * 4];
            Buffer.BlockCopy(dims, 0, dimBytes, 0, dimBytes.Length);
            var bytes = new byte[Buffer.ByteLength(data)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);

            using (var body = new MemoryStream())
            using (var w = new BinaryWriter(body))
            {
                WriteElement(w, 6, BitConverter.GetBytes((long)classType));   // array flags (miUINT32 x 2)
                WriteElement(w, 5, dimBytes);                                  // dimensions (miINT32)
                WriteElement(w, 1, Encoding.ASCII.GetBytes(name));             // name (miINT8)
                WriteElement(w, dataType, bytes);                              // real part
                w.Flush();
                writer.Write(14);                                              // miMATRIX
                writer.Write((int)body.Length);
                body.WriteTo(writer.BaseStream);
            }
        }

        private static void WriteElement(BinaryWriter writer, int type, byte[] data)
        {
            writer.Write(type);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Write(new byte[(8 - data.Length % 8) % 8]);
        }
    }
}
