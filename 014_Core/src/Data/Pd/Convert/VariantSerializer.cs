/*
 * Converts a VariantData to and from its byte form: a sync byte, a type byte, the length in 16-bit
 * words, a six-byte clock, the encoded elements, an optional pad byte and a trailing 16-bit
 * checksum. Both directions hand each element to VariantDataElementSerializer and change the
 * object they are given. Serialize sets Size and Checksum, and Deserialize overwrites every field.
 * Serialize encodes the elements first because the header length depends on their byte count.
 */
using System;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class VariantSerializer
    {
        /// <summary>
        /// Serializes the PD Variant into bytes
        /// Memory Layout:
        /// ID(1), Type(1), Size(2), TimeStamp(6)
        /// </summary>
        public static byte[] Serialize(this VariantData v)
        {
            using (var dataMs = new MemoryStream())
            {
                // Elements are written in the collection's enumeration order, and Deserialize
                // re-adds them keyed by DataIdentifier.
                foreach (var kvp in v.DataElements)
                {
                    VariantDataElementSerializer.Serialize(kvp.Value, dataMs);
                }

                var elementData = dataMs.ToArray();
                dataMs.Close();

                // The length is rounded up to an even byte count because the header stores it in
                // 16-bit words; for example, 23 bytes becomes 24 and is stored as 12.
                v.Size = (ushort) (VariantData.MinSize + elementData.Length);
                if ((v.Size % 2) == 1) v.Size++;

                byte[] data = null;

                using (var ms = new MemoryStream())
                {
                    var msWriter = new BinaryWriter(ms);
                    msWriter.Write(v.Id);
                    msWriter.Write(v.Type);

                    // 2-byte words
                    msWriter.Write((ushort) (v.Size/2));

                    // Write Timestamp
                    msWriter.Write(PdTools.DateTimeToClock(v.TimeStamp));

                    // Write other byte data...
                    msWriter.Write(elementData);

                    // The pad byte is written exactly when the unrounded length was odd, so the
                    // written byte count matches the rounded Size.
                    if (((VariantData.MinSize + elementData.Length) % 2) == 1)
                        msWriter.Write((byte) 0);

                    // The old checksum is written only as a two-byte placeholder, which gives the
                    // array its final length before the real checksum is computed over every byte
                    // before it.
                    msWriter.Write(v.Checksum);

                    data = ms.ToArray();

                    var checkSum = CalsatraChecksum.CalculateCalsatraChecksum(data, 0, data.Length - 2);
                    // A null checksum result raises FormatException after Size has already been
                    // changed on the object.
                    if (checkSum == null)
                        throw new FormatException("Unable to calculate checksum for Station.");

                    v.Checksum = checkSum.Value;
                    // The checksum overwrites the placeholder, low byte first.
                    data[data.Length - 2] = (byte) (v.Checksum & 0xFF);
                    data[data.Length - 1] = (byte) ((v.Checksum & 0xFF00) >> 8);
                }

                return data;
            }
        }

        public static VariantData Deserialize(this VariantData v, byte[] data)
        {
            if (data.Length < VariantData.MinSize)
                throw new FormatException("VariantData is too short (" + VariantData.MinSize +
                                          " byte minimum), unable to desrialize.");

            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                v.Id = reader.ReadByte();

                if (v.Id != 0xA5)
                    throw new FormatException("Invalid VariantData, unknown Id:" + v.Id);

                v.Type = reader.ReadByte();
                // The header word count is doubled back to bytes and must equal the array length
                // exactly.
                v.Size = (ushort) (reader.ReadUInt16()*2);

                if(v.Size != data.Length)
                    throw new FormatException($"Invalid size for VariantData : {v.Size} : {data.Length}");

                // A clock that cannot be converted yields the default DateTime rather than an
                // exception.
                v.TimeStamp = PdTools.ClockToDateTime(reader.ReadBytes(6), 0).GetValueOrDefault();


                v.DataElements.Clear();

                // parse elements individually...
                using (var br = new BinaryReader(new MemoryStream(reader.ReadBytes(v.Size - VariantData.MinSize))))
                {
                    // The loop stops when one byte or none is left, so a single trailing pad byte
                    // is never parsed as an element.
                    while (br.BaseStream.Length - br.BaseStream.Position > 1)
                    {
                        var element = new VariantDataElement();
                        VariantDataElementSerializer.Deserialize(element, br);
                        v.DataElements.Add(element.DataIdentifier, element);
                    }
                }

                // The checksum is read as stored and is not compared with a recomputed value.
                v.Checksum = reader.ReadUInt16();
            }

            return v;
        }
    }
}
