/*
 * Converts an EventMessage to and from a little-endian binary packet made of fixed tags, a 16-bit
 * word count, header fields, a length-prefixed ASCII text padded to an even byte count, and a
 * trailing 16-bit checksum. Serialize runs PrepareForSerialization, which alters the caller's
 * message, and then patches the checksum into the last two bytes. Deserialize checks the tags and
 * both size fields before filling the message.
 */
using Calsatra.Common;
using Calsatra.Core.Common;
using Calsatra.DataModels.Online;
using Calsatra.DataModels.Pd;
using System;
using System.IO;
using System.Text;

namespace Calsatra.Convert.Online
{
    public static class EventMessageSerializer
    {
        /// <summary>
        /// Sets the fixed tags and the packet size in bytes, rounding text length plus MinSize up
        /// to an even count because the size is sent as 16-bit words; the message is changed in
        /// place.
        /// </summary>
        public static EventMessage PrepareForSerialization(this EventMessage d)
        {
            d.Id = 0x40;
            d.Type = 0x4D;

            d.Size = (ushort)(((d.Message == null ? 0 : d.Message.Length) + EventMessage.MinSize + 1) / 2 * 2);

            return d;
        }

        /// <summary>
        /// The return value is always true; failures surface as exceptions from Serialize or the
        /// stream.
        /// </summary>
        public static bool Serialize(this EventMessage d, Stream ms)
        {
            byte[] bytes = Serialize(d);

            ms.Write(bytes, 0, bytes.Length);

            return true;
        }

        public static byte[] Serialize(this EventMessage m)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // Must run before the writes so that the header carries the prepared Id, Type and
                // Size.
                m.PrepareForSerialization();

                w.Write(m.Id);
                w.Write(m.Type);
                // Size is in bytes and the header holds words, so a Size of 40 is written as 20.
                w.Write((ushort)(m.Size / 2));
                w.Write(m.StationTime.DateTimeToClock());
                w.Write(m.StationId);
                w.Write(m.DeviceId);
                w.Write(m.Spare);
                w.Write(m.SequenceNo);
                w.Write(m.Level);
                w.Write(m.Code);
                w.Write(m.Source);

                // The length prefix counts only the text bytes, not the pad byte below.
                byte[] msg = Encoding.ASCII.GetBytes(m.Message ?? string.Empty);
                w.Write((ushort)msg.Length);
                w.Write(msg);

                if (msg.Length % 2 == 1)
                    w.Write((byte)0x00);

                // Placeholder that keeps the two trailing bytes reserved until the real checksum
                // is patched in.
                w.Write(m.Checksum);
            }
            // ToArray still works after the using block has closed the MemoryStream.
            byte[] data = ms.ToArray();
            // The checksum covers every byte except its own two.
            ushort? checksum = CalsatraChecksum.CalculateCalsatraChecksum(data, 0, data.Length - 2);

            if (checksum == null)
                throw new FormatException("Unable to calculate checksum for EventMessage.");

            m.Checksum = checksum ?? 0;
            data[data.Length - 2] = (byte)(m.Checksum & 0x00FF);
            data[data.Length - 1] = (byte)((m.Checksum & 0xFF00) >> 8);

            ms.Close();
            return data;
        }

        public static EventMessage Deserialize(this EventMessage m, byte[] data)
        {
            // Guards the fixed-field reads; the exact length is checked again below.
            if (data.Length < EventMessage.MinSize)
                throw new FormatException("Data structure for EventMessage is wrong size for deserialization (" + EventMessage.MinSize + ").");

            using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
            {
                m.Id = r.ReadByte();
                if (m.Id != 0x40)
                    throw new FormatException("Invalid EventMessage structure, id tag is not '@' : 0x" + m.Id.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { m.Id }) + "').");
                m.Type = r.ReadByte();
                if (m.Type != 0x4D)
                    throw new FormatException("Invalid EventMessage structure, type tag is not 'M' : 0x" + m.Type.ToString("X2") + "('" + Encoding.ASCII.GetString(new byte[] { m.Type }) + "').");
                // Doubling the word count must equal the buffer length exactly, so 20 words
                // require 40 bytes.
                m.Size = (ushort)(r.ReadUInt16() * 2);
                if (m.Size != data.Length)
                    throw new FormatException("Invalid size for EventMessage structure : " + data.Length + " (" + m.Size + ").");
                m.StationTime = r.ReadBytes(6).ClockToDateTime(0);
                m.StationId = r.ReadUInt16();
                m.DeviceId = r.ReadByte();
                m.Spare = r.ReadByte();
                m.SequenceNo = r.ReadUInt16();
                m.Level = r.ReadUInt16();
                m.Code = r.ReadUInt32();
                m.Source = r.ReadUInt32();

                // An odd text length carries one pad byte, so 5 text bytes occupy 6, and padded
                // length plus MinSize must equal the packet length.
                uint msgSize = r.ReadUInt16();
                uint msgData = 0U;
                if ((msgSize & 1) == 0)
                {
                    msgData = msgSize;
                }
                else
                {
                    msgData = msgSize + 1;
                }

                if (msgData + EventMessage.MinSize != data.Length)
                    throw new FormatException("Data size for EventMessage does not fit packet size.");

                byte[] msg = r.ReadBytes((int)msgSize);
                m.Message = Encoding.ASCII.GetString(msg);

                // Skips the pad byte so the reader lands on the checksum.
                if ((msgSize & 1) == 1)
                    r.ReadByte();

                m.Checksum = r.ReadUInt16();
            }

            return m;
        }

        public static EventMessage Deserialize(byte[] data)
        {
            return new EventMessage().Deserialize(data);
        }
    }
}
