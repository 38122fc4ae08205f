/*
 * Converts a DeviceMultiple record to and from bytes. The layout is an '@' id byte, an 'E' type
 * byte, the length in 16-bit words, the station clock, station id, sequence number, an entry
 * count, the DeviceValueQuality entries, optional zero padding and a trailing checksum. Serialize
 * sets the tags and size through PrepareForSerialization, writes the fields with a BinaryWriter,
 * then computes the checksum over the finished buffer and patches it into the last two bytes.
 * Deserialize checks the tags, the word count and the entry count against the buffer length before
 * it reads each entry through DeviceValueQualitySerializer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Calsatra.Convert.Online;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Online
{
    public static class DeviceMultipleSerializer
    {

        /// <summary>
        /// Prepares the DeviceMultiple struct for serialization.
        /// This is a convinience method that checks and corrects the Id,
        /// Type and Size fields of the struct.
        /// </summary>
        /// <param name="s"></param>
        /// <returns>this struct</returns>
        public static Calsatra.DataModels.Online.DeviceMultiple PrepareForSerialization(this Calsatra.DataModels.Online.DeviceMultiple s)
        {
            // Prepare for serialization (no variable length)
            s.Id = (int)'@';    // 0x40
            s.Type = (int)'E';  // 0x45
            // Size is the byte length rounded up to an even number by adding one and halving with
            // integer division, e.g. a 25-byte total gives 26 and a 24-byte total stays 24; a null
            // Data counts as zero entries.
            s.Size = (ushort)((Calsatra.DataModels.Online.DeviceMultiple.MinSize + (s.Data != null ? s.Data.Length : 0) * Calsatra.DataModels.Online.DeviceValueQuality.FixedSize + 1) / 2 * 2);  // Make it |2|        
            return s;
        }

        /// <summary>
        /// Serialize this structure into the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>true if serialization was a success, false otherwise</returns>
        public static bool Serialize(this Calsatra.DataModels.Online.DeviceMultiple s, Stream stream)
        {
            // The whole buffer is built first, so nothing reaches the stream if the checksum step
            // throws, and exceptions propagate instead of a false result.
            byte[] data = s.Serialize();
            stream.Write(data, 0, data.Length);
            return true;
        }

        public static byte[] Serialize(this Calsatra.DataModels.Online.DeviceMultiple d)
        {
            // Serialize
            MemoryStream ms = new MemoryStream();

            byte[] data;
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // Prepare for serialization (no variable length)
                d.PrepareForSerialization();

                bw.Write(d.Id);
                bw.Write(d.Type);
                // The length is stored in words, so a 26-byte Size is written as 13; Deserialize
                // multiplies it back by two.
                bw.Write((ushort)(d.Size / 2));     // Records the Size in number of Words in the structure 
                bw.Write(PdTools.DateTimeToClock(d.StationTime));
                bw.Write(d.StationId);
                bw.Write(d.SequenceNo);
                bw.Write((ushort)d.Data.Length);
                foreach (var v in d.Data)
                {
                    bw.Write(DeviceValueQualitySerializer.Serialize(v));
                }
                // An odd byte count gets one zero byte here, so the checksum starts on an even
                // offset and the total matches the even Size.
                if (ms.Length % 2 == 1)
                {
                    bw.Write((byte)0); // Number of Words must be even, for alignment.. Could be little endian aligned here (on the Calsatra protocol), but for now big-endian (on the byte array)
                }

                // Writes the current Checksum only as a two-byte placeholder, which is overwritten
                // below once the real value is known.
                bw.Write(d.Checksum);

                // ToArray is taken inside the using block, before the writer and stream are
                // disposed.
                data = ms.ToArray();

                // The checksum covers every byte except the two placeholder bytes at the end.
                ushort? checksum = CalsatraChecksum.CalculateCalsatraChecksum(data, 0, data.Length - 2);

                if (checksum == null)
                    throw new FormatException("Unable to calculate checksum for DeviceMultiple.");

                d.Checksum = checksum ?? 0;
                // Stored low byte first, e.g. 0x1234 becomes 0x34 then 0x12.
                data[data.Length - 2] = (byte)(d.Checksum & 0x00FF);
                data[data.Length - 1] = (byte)((d.Checksum & 0xFF00) >> 8);
            }
            ms.Close();

            return data;
        }



        public static Calsatra.DataModels.Online.DeviceMultiple Deserialize(this Calsatra.DataModels.Online.DeviceMultiple d, byte[] data)
        {
            if (data.Length < Calsatra.DataModels.Online.DeviceMultiple.MinSize)
                throw new FormatException("Data structure for DeviceMultiple is wrong size for deserialization (" + Calsatra.DataModels.Online.DeviceMultiple.MinSize + ").");

            using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
            {
                d.Id = br.ReadByte();
                if (d.Id != (int)'@')
                    throw new FormatException("Invalid DeviceMultiple structure, id tag is not '@' : 0x" + d.Id.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { d.Id }) + "').");

                d.Type = br.ReadByte();
                if (d.Type != (int)'E')
                    throw new FormatException("Invalid DeviceMultiple structure, type tag is not 'E' : 0x" + d.Type.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { d.Type }) + "').");

                // The word count from the header, once doubled, must equal the buffer length in
                // bytes.
                d.Size = (ushort)(2 * br.ReadUInt16());
                if (d.Size != data.Length)
                    throw new FormatException("Invalid size for DeviceMultiple structure : " + data.Length + " (" + d.Size + ").");

                d.StationTime = PdTools.ClockToDateTime(br.ReadBytes(6), 0);
                d.StationId = br.ReadUInt16();
                d.SequenceNo = br.ReadUInt16();
                int numValues = br.ReadUInt16();
                // The buffer must be exactly MinSize plus numValues times
                // DeviceValueQuality.FixedSize bytes, so the stored entry count and the real
                // length agree before any entry is read.
                if (data.Length != Calsatra.DataModels.Online.DeviceMultiple.MinSize + numValues * Calsatra.DataModels.Online.DeviceValueQuality.FixedSize)
                    throw new FormatException(string.Format("Size of DeviceMultiple structure does not match number of Data ({0}) defined in structure ({1},{2}", numValues, data.Length, Calsatra.DataModels.Online.DeviceMultiple.MinSize + numValues * Calsatra.DataModels.Online.DeviceValueQuality.FixedSize));

                d.Data = new Calsatra.DataModels.Online.DeviceValueQuality[numValues];

                for (int x = 0; x < numValues; x++)
                {
                    // Each entry gets its own FixedSize slice, read in order from the current
                    // stream position.
                    byte[] structBytes = br.ReadBytes((int)Calsatra.DataModels.Online.DeviceValueQuality.FixedSize);
                    d.Data[x] = new Calsatra.DataModels.Online.DeviceValueQuality();
                    DeviceValueQualitySerializer.Deserialize(d.Data[x], structBytes);
                }

                d.Checksum = br.ReadUInt16();
            }

            return d;

        }

        public static Calsatra.DataModels.Online.DeviceMultiple Deserialize(byte[] data)
        {
            return DeviceMultipleSerializer.Deserialize(new Calsatra.DataModels.Online.DeviceMultiple(), data);
        }


    }
}
