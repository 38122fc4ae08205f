using System;
using System.Linq;
using System.Text;
using System.IO;
using Calsatra.DataModels.Online;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Online
{
    public static class DeviceDataSerializer
    {
        /// <summary>
        /// Prepares the DeviceData struct for serialization.
        /// This is a convinience method that checks and corrects the Id,
        /// Type and Size fields of the struct.
        /// </summary>
        /// <param name="d"></param>
        /// <returns>this struct</returns>
        public static Calsatra.DataModels.Online.DeviceData PrepareForSerialization(this Calsatra.DataModels.Online.DeviceData d)
        {
            // Prepare for serialization (no variable length)
            d.Id = (int)'@';    // 0x40
            d.Type = (int)'D';  // 0x44
            // A payload of 3 bytes with a sum of 25 gives Size 26; null Data counts as 0.
            d.Size = (ushort)(((d.Data == null ? 0 : d.Data.Length) + Calsatra.DataModels.Online.DeviceData.MinSize + 1) / 2 * 2);  // Make it |2|
            return d;
        }

        /// <summary>
        /// Serialize this structure into the stream ms.
        /// </summary>
        /// <param name="ms"></param>
        /// <returns>true if serialization was a success, false otherwise</returns>
        public static bool Serialize(this Calsatra.DataModels.Online.DeviceData d, Stream ms)
        {
            byte[] data = d.Serialize();

            ms.Write(data, 0, data.Length);

            return true;
        }

        /// <summary>
        /// Changes d itself: Id, Type, Size and then Checksum are overwritten.
        /// </summary>
        public static byte[] Serialize(this Calsatra.DataModels.Online.DeviceData d)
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
                bw.Write((ushort)(d.Size / 2));     // Records the Size in number of Words in the structure 
                bw.Write(PdTools.DateTimeToClock(d.StationTime));
                bw.Write(d.StationId);
                bw.Write(d.DeviceId);
                bw.Write(d.Spare);
                bw.Write(d.SequenceNo);
                bw.Write(d.SampleNo);
                bw.Write(d.PacketNo);
                // Null Data writes nothing, which matches Size treating null as 0 bytes.
                if (d.Data != null) bw.Write(d.Data);
                if (ms.Length % 2 == 1) bw.Write((byte)0); // Number of Words must be even, for alignment.. Could be little endian aligned here (on the Calsatra protocol), but for now big-endian (on the byte array)
                bw.Write(d.Checksum);

                data = ms.ToArray();

                // Covers everything except the trailing two-byte placeholder written just above.
                ushort? checksum = CalsatraChecksum.CalculateCalsatraChecksum(data,0,data.Length-2);

                if (checksum == null)
                    throw new FormatException("Unable to calculate checksum for DeviceData.");

                d.Checksum = checksum ?? 0;
                // Low byte first, matching ReadUInt16 in Deserialize.
                data[data.Length - 2] = (byte)(d.Checksum & 0x00FF);
                data[data.Length - 1] = (byte)((d.Checksum & 0xFF00) >> 8);
            }
            ms.Close();

            return data;
        }



        public static Calsatra.DataModels.Online.DeviceData Deserialize(this Calsatra.DataModels.Online.DeviceData d, byte[] data)
        {
            // Only guards the minimum; the exact length is enforced by the size check below.
            if (data.Length < Calsatra.DataModels.Online.DeviceData.MinSize)
                throw new FormatException("Data structure for DeviceData is wrong size for deserialization (" + Calsatra.DataModels.Online.DeviceData.MinSize + ").");

            using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
            {
                d.Id = br.ReadByte();
                if (d.Id != (int)'@')
                    throw new FormatException("Invalid Station structure, id tag is not '@' : 0x" + d.Id.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { d.Id }) + "').");
                
                d.Type = br.ReadByte();
                if (d.Type != (int)'D')
                    throw new FormatException("Invalid Station structure, type tag is not 'D' : 0x" + d.Type.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { d.Type }) + "').");
                
                // The header counts words, so 13 becomes 26 bytes. It must equal data.Length
                // exactly, so a truncated or oversized buffer is rejected here.
                d.Size = (ushort)(br.ReadUInt16()*2);
                if (d.Size != data.Length)
                    throw new FormatException("Invalid size for Station structure : " +  data.Length + " (" + d.Size + ").");

                d.StationTime = PdTools.ClockToDateTime(br.ReadBytes(6),0);
                d.StationId = br.ReadUInt16();
                d.DeviceId = br.ReadByte();
                d.Spare = br.ReadByte();
                d.SequenceNo = br.ReadUInt16();
                d.SampleNo = br.ReadByte();
                d.PacketNo = br.ReadByte();
                // Takes every byte between the fixed fields and the checksum, including any pad
                // byte.
                d.Data = br.ReadBytes(data.Length - Calsatra.DataModels.Online.DeviceData.MinSize);
                d.Checksum = br.ReadUInt16();
            }

            return d;

        }

        public static Calsatra.DataModels.Online.DeviceData Deserialize(byte[] data)
        {
            return DeviceDataSerializer.Deserialize(new Calsatra.DataModels.Online.DeviceData(), data);
        }

    }
}
