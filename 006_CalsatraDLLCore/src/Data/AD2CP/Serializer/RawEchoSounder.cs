/*
 * Decodes a version 1 raw echosounder record into RawEchoSounderData: header fields are copied,
 * then the complex samples starting at offsetOfData become normalized intensity, quality, range
 * and magnitude arrays of equal length. The Obsolete overload only wraps its type and bytes in a
 * DataBlock.
 */
using System;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class RawEchoSounder
    {
        [Obsolete("This Method is Deprecated use DeSerializeV1(DataBlock block)")]
        public static RawEchoSounderData DeSerializeV1(this RawEchoSounderData rawEcho, DataBlockType type, byte[] data)
        {
            return DeSerializeV1(rawEcho, new DataBlock(type,data));
        }
        public static RawEchoSounderData DeSerializeV1(this RawEchoSounderData rawEcho, DataBlock block)
        {
            if (rawEcho == null)
                rawEcho = new RawEchoSounderData();
            // Unlike the profile decoders, RawData keeps the passed block object itself.
            rawEcho.RawData = block;

            using (var wrapper = block.PinBlock())
            {
                var data = block.Data;

                var hdr = wrapper.As<RawEchoSounderStructV1>(0);

                if (hdr.version != 1)
                {
                    throw new InvalidVersionException();
                }

                int offset = hdr.offsetOfData;

                rawEcho.Timestamp = hdr.GetDateTime();

                rawEcho.Error = hdr.GetErrorTypes();
                rawEcho.Status = hdr.GetStatus();

                rawEcho.SerialNumber = hdr.serialNumber;
                rawEcho.NumComplexSamples = hdr.nComplexSamples;
                rawEcho.StartSampleIndex = hdr.indStartSamp;
                rawEcho.RawSampleRate = hdr.rawSampleRate;

                // Each complex sample takes eight bytes, a 32-bit real part then a 32-bit
                // imaginary part; the check uses long arithmetic so a large count cannot overflow,
                // and a zero count skips it.
                if (hdr.nComplexSamples > 0 &&
                    (offset < 0 || (long)hdr.nComplexSamples * 2 * sizeof(int) > data.Length - (long)offset))
                {
                    throw new ArgumentOutOfRangeException(nameof(block));
                }

                float[] intensity = new float[hdr.nComplexSamples];
                float[] quality = new float[hdr.nComplexSamples];
                float[] range = new float[hdr.nComplexSamples];
                float[] magnitude = new float[hdr.nComplexSamples];

                int unitIndex = rawEcho.Status.EchoSounderIndex;

                for (int i = 0; i < hdr.nComplexSamples; i++)
                {
                    int realValue = BitConverter.ToInt32(data, offset);
                    offset += 4;
                    int imagValue = BitConverter.ToInt32(data, offset);
                    offset += 4;

                    // Dividing by Int32.MaxValue maps each part to about -1..1: a raw
                    // Int32.MaxValue / 2 gives about 0.5.
                    intensity[i] = realValue / (float)Int32.MaxValue;
                    quality[i] = imagValue / (float)Int32.MaxValue;
                    // The ?? applies to the whole quotient, so a missing sample rate gives 0; with
                    // a rate of 75000, sample 100 gives 100 × 750 / 75000 = 1.
                    range[i] = i * 750 / rawEcho.RawSampleRate ?? 0;
                    // Magnitude is the length of the normalized pair: 0.6 and 0.8 give 1.0.
                    magnitude[i] = (float)Math.Sqrt(intensity[i] * intensity[i] + quality[i] * quality[i]);
                }

                rawEcho.Intensity = intensity;
                rawEcho.Quality = quality;
                rawEcho.Range = range;
                rawEcho.Magnitude = magnitude;
            }

            return rawEcho;
        }
    }
}
