/*
 * Packs a set of tagged variant elements into a record with a 0xA5 header, a word-count size, a
 * clock timestamp and a trailing checksum, and unpacks it again. Serialize first writes every
 * element into one stream through VariantDataElementSerializer, so the body length is known before
 * the header is built. Deserialize reads the body as a separate slice and parses elements from it
 * until at most one byte remains. Both directions update and return the VariantData passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.DataModels.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd
{
    /// <summary>
    /// Utility class to serialize a VariantData instance.
    /// </summary>
    public static class VariantSerializer
    {
        /// <summary>
        /// Serializes a VariantData instance
        /// </summary>
        /// <param name="v">VariantData instance to serialize.</param>
        public static byte[] Serialize(this VariantData v)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Elements are written in dictionary enumeration order, one after another, each with
            // its own padding.
            foreach (KeyValuePair<UInt16, VariantDataElement> kvp in v.DataElements)
            {
                kvp.Value.Serialize(ms);
            }
            byte[] data = ms.ToArray();
            ms.Close();
            // Size rounds up to even because the header stores words; e.g. a 51-byte total becomes
            // 52 and is written as 26.
            v.Size = (UInt16)(VariantData.MinSize+data.Length);
            if (v.Size % 2 == 1) { v.Size++; } // Pad if necessary.
            byte[] output = null;
            using (System.IO.MemoryStream msOut = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(msOut))
                {
                    bw.Write(v.Id);
                    bw.Write(v.Type);
                    bw.Write((UInt16)(v.Size / 2));
                    bw.Write(PdTools.DateTimeToClock(v.TimeStamp));
                    bw.Write(data);
                    if (v.Size % 2 == 1)
                    {
                        bw.Write((byte)0);
                    }
                    bw.Write(v.Checksum);
                    output = msOut.ToArray();
                    // The checksum spans all bytes before its own two slots; it is saved on v and
                    // written low byte first over the placeholder.
                    UInt16? ckSum = CalsatraChecksum.CalculateCalsatraChecksum(output,0,output.Length-2);
                    if(ckSum==null) { throw new FormatException("Unable to calculate checksum for Station."); }
                    v.Checksum=ckSum??0;
                    output[output.Length - 2] = (byte)((v.Checksum >> 0) & 0xFF);
                    output[output.Length - 1] = (byte)((v.Checksum >> 8) & 0xFF);
                }
            }
            return output;
        }

        /// <summary>
        /// Deserializes a VariantData instance.
        /// </summary>
        /// <param name="v">Instance of VariantData to deserialize.</param>
        /// <param name="data">Byte array to read from.</param>
        public static VariantData Deserialize(this VariantData v, byte[] data)
        {
            if (data.Length < VariantData.MinSize)
            {
                throw new System.FormatException("VariantData is too short (" + VariantData.MinSize + " byte minimum), unable to desrialize.");
            }
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
            {
                v.Id = br.ReadByte();
                if (v.Id != 0xA5) { throw new System.FormatException("Invalid VariantData, unknown Id:" + v.Id); }
                v.Type = br.ReadByte();
                // Converts words to bytes; the array must be exactly that long.
                v.Size = (UInt16)(br.ReadUInt16() * 2);
                if (v.Size != data.Length)
                {
                    throw new System.FormatException(string.Format("Invalid size for VariantData : {0} : {1}", v.Size, data.Length));
                }
                // An unreadable timestamp becomes the default DateTime here rather than raising an
                // error.
                v.TimeStamp = br.ReadBytes(6).ClockToDateTime(0) ?? new DateTime();
                v.DataElements.Clear();
                // The body is whatever lies beyond the MinSize part; parsing it from its own
                // stream keeps element reads from running into the checksum.
                byte[] deBytes = br.ReadBytes(v.Size - VariantData.MinSize);
                using (System.IO.BinaryReader deReader = new System.IO.BinaryReader(new System.IO.MemoryStream(deBytes)))
                {
                    // A single leftover byte is padding and is not parsed as an element.
                    while (deReader.BaseStream.Length - deReader.BaseStream.Position > 1)
                    {
                        VariantDataElement de = new VariantDataElement();
                        de.Deserialize(deReader);
                        // Dictionary.Add throws if two elements share a DataIdentifier.
                        v.DataElements.Add(de.DataIdentifier, de);
                    }
                }
                // Stored as read, without recomputation.
                v.Checksum = br.ReadUInt16();
            }
            return v;
        }

    }
}
