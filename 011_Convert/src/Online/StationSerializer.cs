/*
 * Converts a Station record and its Device list to and from a little-endian binary block whose
 * size field counts 16-bit words. Serialize first calls PrepareForSerialization to set the two tag
 * bytes and an even byte size. It then writes the fixed header, name and spares, followed by each
 * device's own serialized bytes, pads to an even length and patches a checksum into the final two
 * bytes. Deserialize reverses this, checking the tags, the size field and the device count against
 * the array length before passing each fixed-size device slice to DeviceSerializer. Both
 * directions mutate and return the Station passed in.
 */
using System;
using System.Linq;
using System.Text;
using Calsatra.DataModels.Online;
using Calsatra.Common;
using Calsatra.Core.Common;
using System.IO;

namespace Calsatra.Convert.Online
{
    public static class StationSerializer
    {
        /// <summary>
        /// Size is the fixed part plus one block per device, rounded up to even because the header
        /// stores it in words; e.g. a raw total of 101 bytes becomes (102 / 2) * 2 = 102. A null
        /// Devices array counts as zero devices.
        /// </summary>
        public static Station PrepareForSerialization(this Station s)
        {
            s.Id = 0x40;
            s.Type = 0x53;
            s.Size = (ushort)((((Station.MinSize + ((s.Devices == null) ? 0 : s.Devices.Length) * Device.FixedSize) + 1) / 2) * 2);
            return s;
        }

        public static bool Serialize(this Station s, Stream stream)
        {
            // Writes the complete checksummed block; the result is always true, and failures
            // surface as exceptions.
            byte[] data = Serialize(s);
            stream.Write(data, 0, data.Length);
            return true;
        }

        public static byte[] Serialize(this Station s)
        {
            MemoryStream ms = new MemoryStream();
            byte[] output;
            // The writer emits little-endian values in field order, and this order must match the
            // reads in Deserialize exactly.
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                s.PrepareForSerialization();
                bw.Write(s.Id);
                bw.Write(s.Type);
                // Stored as a word count, so a 102-byte Size goes out as 51.
                bw.Write((UInt16)(s.Size / 2));
                bw.Write(s.StationTime.DateTimeToClock());
                bw.Write(s.StationId);
                bw.Write((UInt16)0); // Spares
                bw.Write(s.SequenceNo);
                bw.Write(s.SampleNo);
                bw.Write(s.PacketNo);
                // The name always occupies StationNameSize bytes whatever its length, which keeps
                // later fields at fixed offsets.
                byte[] sn = new byte[Station.StationNameSize];
                BinaryStructHelper.StringToFixedByteArray(s.StationName, ref sn);
                bw.Write(sn);
                bw.Write(s.ConfigurationInterval);
                bw.Write(s.Method);
                bw.Write(s.Retransmissions);
                // Spares are written raw, so an array of the wrong length would shift every later
                // field; it is rejected instead.
                if (s.Spares.Length != Station.SpareSize)
                {
                    throw new FormatException("Unable to serialize Spares as the field is wrong size " + Station.SpareSize + " bytes (" + s.Spares.Length + ").");
                }
                bw.Write(s.Spares);
                bw.Write((ushort)s.Devices.Length);
                foreach (Device d in s.Devices)
                {
                    bw.Write(d.Serialize());
                }
                // Pads so the trailing checksum starts at an even offset and the total stays a
                // whole number of words.
                if (ms.Length % 2 == 1)
                {
                    bw.Write((byte)0);
                }
                // Placeholder bytes, overwritten below once the checksum over everything before
                // them is known.
                bw.Write(s.Checksum);
                output = ms.ToArray();
                // The checksum covers every byte except its own two; it is stored back on s and
                // patched in low byte first.
                UInt16? ckSum = CalsatraChecksum.CalculateCalsatraChecksum(output, 0, output.Length - 2);
                if (ckSum == null) { throw new FormatException("Unable to calculate checksum for Station."); }
                s.Checksum = ckSum ?? 0;
                output[output.Length - 2] = (byte)((s.Checksum >> 0) & 0xFF);
                output[output.Length - 1] = (byte)((s.Checksum >> 8) & 0xFF);
            }
            ms.Close();
            return output;
        }

        public static Station Deserialize(this Station s, byte[] data)
        {
            if (data.Length < Station.MinSize)
            {
                throw new System.FormatException("Data structure for Station is wrong size for deserialization (" + Station.MinSize + ").");
            }
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
            {
                s.Id = br.ReadByte();
                if (s.Id != 0x40) { throw new System.FormatException("Invalid Station structure, id tag is not @ : 0x" + s.Id.ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { s.Id }) + "')."); }
                s.Type = br.ReadByte();
                if (s.Type != 0x53) { throw new System.FormatException("Invalid Station structure, type tag is not S : 0x" + s.Type.ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { s.Type }) + "')."); }
                // Converts words back to bytes; the record must be exactly as long as it claims.
                s.Size = (UInt16)(2 * br.ReadUInt16());
                if (s.Size != data.Length)
                {
                    throw new System.FormatException("Invalid size for Station structure : " + data.Length + " (" + s.Size + ").");
                }
                s.StationTime = br.ReadBytes(6).ClockToDateTime(0);
                s.StationId = br.ReadUInt16();
                br.ReadUInt16(); // Spare 
                s.SequenceNo = br.ReadUInt16();
                s.SampleNo = br.ReadByte();
                s.PacketNo = br.ReadByte();
                // Padding nulls and surrounding whitespace are stripped, so names come back
                // without their fill.
                s.StationName = System.Text.Encoding.ASCII.GetString(br.ReadBytes(Station.StationNameSize)).Trim(new char[] { '\0' }).Trim();
                s.ConfigurationInterval = br.ReadUInt16();
                s.Method = br.ReadUInt16();
                s.Retransmissions = br.ReadUInt16();
                s.Spares = br.ReadBytes(Station.SpareSize);
                int nDevices = br.ReadUInt16();
                // The array length must equal the fixed part plus exactly nDevices device blocks.
                if (data.Length != Station.MinSize + (nDevices * Device.FixedSize))
                {
                    throw new System.FormatException("Size of Station structure does not match number of Devices (" + nDevices + ") defined in structure (" + data.Length + "," + (Station.MinSize + (nDevices * Device.FixedSize)));
                }
                s.Devices = new Device[nDevices];
                for (int i = 0; i < nDevices; i++)
                {
                    byte[] devDat = br.ReadBytes(Device.FixedSize);
                    s.Devices[i] = new Device();
                    DeviceSerializer.Deserialize(s.Devices[i], devDat);
                }
                // The checksum is stored as read; nothing here recomputes it.
                s.Checksum = br.ReadUInt16();
            }
            return s;
        }

        /// <summary>
        /// Convenience entry that deserializes into a fresh Station.
        /// </summary>
        public static Station Deserialize(byte[] data)
        {
            return new Station().Deserialize(data);
        }

    }
}
