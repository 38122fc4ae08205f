// Replacement for csmatio (not served by the registry): writes a MATLAB Level 5 MAT-file, optionally zlib-compressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using csmatio.common;
using csmatio.types;

namespace csmatio.io
{
    public class MatFileWriter
    {
        /// <summary>Writes <paramref name="data"/> to <paramref name="fileName"/>; each array becomes one variable.</summary>
        public MatFileWriter(string fileName, List<MLArray> data, bool compress)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                WriteHeader(writer);
                foreach (var array in data)
                {
                    if (compress)
                    {
                        WriteCompressed(writer, array);
                    }
                    else
                    {
                        array.WriteMatrix(writer, null);
                    }
                }
            }
        }

        private static void WriteHeader(BinaryWriter writer)
        {
            var text = "MATLAB 5.0 MAT-file, Platform: " + Environment.OSVersion.Platform + ", Created on: "
                       + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture);
            var header = new byte[116];
            for (var i = 0; i < header.Length; i++)
            {
                header[i] = (byte)' ';
            }

            var b = Encoding.ASCII.GetBytes(text);
            Array.Copy(b, header, Math.Min(b.Length, header.Length));
            writer.Write(header);
            writer.Write(new byte[8]);
            writer.Write((short)0x0100);
            writer.Write((byte)'I');
            writer.Write((byte)'M');
        }

        private static void WriteCompressed(BinaryWriter writer, MLArray array)
        {
            using (var packed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                using (var w = new BinaryWriter(zlib))
                {
                    array.WriteMatrix(w, null);
                }

                writer.Write(MatDataTypes.miCOMPRESSED);
                writer.Write((int)packed.Length);
                packed.WriteTo(writer.BaseStream);
            }
        }
    }
}
