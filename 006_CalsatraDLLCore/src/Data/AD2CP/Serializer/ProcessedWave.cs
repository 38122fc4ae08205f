/*
 * Turns a processed-wave data block into a ProcessedWaveData object. DeSerializeV1 pins the block,
 * reads a fixed header struct at offset zero, rejects any version other than 1, and copies header
 * fields across. The header's included-data flags and data offset then drive a walk through
 * optional sections stored back to back: wave parameters, swell band, sea band, energy spectrum,
 * Fourier coefficients and direction spectrum. Each section's start is the previous start plus
 * that section's size when present, and each read is preceded by EnsureWithinBlock, which throws
 * DataFormatException when the bytes would run past the block.
 */
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class ProcessedWave
    {
        /// <summary>
        /// Kept for older callers; builds a DataBlock from type and bytes and forwards to the block
        /// overload, so both paths decode the same way.
        /// </summary>
        [Obsolete("This Method is Deprecated use DeSerializeV1(DataBlock block)")]
        public static ProcessedWaveData DeSerializeV1(this ProcessedWaveData processedWave, DataBlockType type, byte[] data)
        {
            return processedWave.DeSerializeV1(new DataBlock(type, data));
        }

        /// <summary>
        /// A null target gets a fresh object; otherwise the caller's instance is filled in place
        /// and returned, and sections whose flags are clear keep whatever values it already held.
        /// </summary>
        public static ProcessedWaveData DeSerializeV1(this ProcessedWaveData processedWave, DataBlock block)
        {
            if (processedWave == null)
            {
                processedWave = new ProcessedWaveData();
            }

            // RawData is a new DataBlock built from the same type and data, and it is set before
            // any check, so it changes even if decoding later throws.
            processedWave.RawData = new DataBlock(block.Type, block.Data);

            // All struct reads happen inside this using, so the pinned block is disposed on exit,
            // including when a check throws.
            using (var pinnedBlock = block.PinBlock())
            {
                var rawData = block.Data;
                // The header is checked against the block length before being viewed as a struct,
                // so a short block fails with DataFormatException rather than reading past the
                // end.
                EnsureWithinBlock(rawData, 0, Marshal.SizeOf<ProcessedWaveStructV1>());
                var pd = pinnedBlock.As<ProcessedWaveStructV1>();
                if (pd.version != 1) { throw new InvalidVersionException(); }
                // Bit flags saying which optional sections follow; each is tested on its own, so
                // any combination can be set.
                var includedWaveData = (IncludedWaveDataTypes)pd.includedData;

                processedWave.Timestamp = ConvertHelper.GetDateTime(pd, DateTimeKind.Unspecified);

                processedWave.Error = ConvertHelper.GetErrorTypes(pd);

                processedWave.Status = ConvertHelper.GetStatus(pd);

                processedWave.SerialNumber = pd.serialNumber;
                processedWave.WaveCounter = pd.waveCounter;
                processedWave.SpectrumType = (SpectrumType)pd.spectrumType;
                processedWave.ProcessingMethod = (ProcessingMethod)pd.processingMethod;
                processedWave.TargetCell = pd.targetCell;
                processedWave.NumberOfNoDetects = pd.numberOfNoDetects;
                processedWave.NumberOfBadDetects = pd.numberOfBadDetects;
                processedWave.CutOffFrequency = pd.cutOffFrequency;
                processedWave.ProcessingTime = pd.processingTime;
                processedWave.NumberOfZeroCrossings = pd.numberOfZeroCrossings;
                // Decodes every byte of versionString as ASCII, so any padding bytes in it stay in
                // the resulting string.
                processedWave.Version = Encoding.ASCII.GetString(pd.versionString);

                // Start of the first optional section; each later section begins where the
                // previous one ends, counting only sections whose flag is set.
                var offsetOfdData = pd.offsetOfData;

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveParameters))
                {
                    EnsureWithinBlock(rawData, offsetOfdData, Marshal.SizeOf<WaveParametersStruct>());
                    var wp = pinnedBlock.As<WaveParametersStruct>(offsetOfdData);

                    processedWave.WaveParameters = new WaveParameters
                    {

                        heightS = wp.heightS,
                        height3 = wp.height3,
                        height10 = wp.height10,
                        heightMax = wp.heightMax,
                        heightMean = wp.heightMean,
                        periodMean = wp.periodMean,
                        periodPeak = wp.periodPeak,
                        periodZ = wp.periodZ,
                        period3 = wp.period3,
                        period10 = wp.period10,
                        periodMax = wp.periodMax,
                        periodEnergy = wp.periodEnergy,
                        directionPeakPeriod = wp.directionPeakPeriod,
                        spreadingPeakPeriod = wp.spreadingPeakPeriod,
                        directionMean = wp.directionMean,
                        uniDirectivityIndex = wp.uniDirectivityIndex,
                        pressureMean = wp.pressureMean,
                        currentSpeedMean = wp.currentSpeedMean,
                        currentDirectionMean = wp.currentDirectionMean,
                        astDistanceMean = wp.astDistanceMean


                    };

                }

                // Swell starts right after wave parameters when present; with that flag clear it
                // starts at offsetOfData itself.
                var offsetOfSwellWaveData = offsetOfdData + (
                        (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveParameters))
                        ? Marshal.SizeOf<WaveParametersStruct>()
                        : 0);

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveBandParameters))
                {
                    EnsureWithinBlock(rawData, offsetOfSwellWaveData, Marshal.SizeOf<SwellWaveParametersStruct>());
                    var swellData = pinnedBlock.As<SwellWaveParametersStruct>(offsetOfSwellWaveData);

                    processedWave.SwellWaveParameters = new WaveBandParameters
                    {
                        frequencyLow = swellData.frequencyLow,
                        frequencyHigh = swellData.frequencyHigh,
                        heightS = swellData.heightS,
                        periodMean = swellData.periodMean,
                        periodPeak = swellData.periodPeak,
                        directionPeakPeriod = swellData.directionPeakPeriod,
                        directionMean = swellData.directionMean,
                        spreadingPeakPeriod = swellData.spreadingPeakPeriod
                    };
                }

                // Swell and sea bands share the WaveBandParameters flag, so they are either both
                // present or both absent, and when present the sea band follows the swell band.
                var offsetOfSeaWaveData = offsetOfSwellWaveData + (
                        (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveBandParameters))
                        ? Marshal.SizeOf<SwellWaveParametersStruct>()
                        : 0);

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveBandParameters))
                {
                    EnsureWithinBlock(rawData, offsetOfSeaWaveData, Marshal.SizeOf<SeaWaveParametersStruct>());
                    var seaData = pinnedBlock.As<SeaWaveParametersStruct>(offsetOfSeaWaveData);

                    processedWave.SeaWaveParameters = new WaveBandParameters
                    {
                        frequencyLow = seaData.frequencyLow,
                        frequencyHigh = seaData.frequencyHigh,
                        heightS = seaData.heightS,
                        periodMean = seaData.periodMean,
                        periodPeak = seaData.periodPeak,
                        directionPeakPeriod = seaData.directionPeakPeriod,
                        directionMean = seaData.directionMean,
                        spreadingPeakPeriod = seaData.spreadingPeakPeriod
                    };

                }

                // The energy spectrum begins after the sea band when band data is present.
                var offsetOfEnergySpectra = offsetOfSeaWaveData + (
                        (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveBandParameters))
                        ? Marshal.SizeOf<SeaWaveParametersStruct>()
                        : 0);

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.EnergySpectra))
                {
                    EnsureWithinBlock(rawData, offsetOfEnergySpectra, Marshal.SizeOf<EnergySpectrumStruct>());
                    var ess = pinnedBlock.As<EnergySpectrumStruct>(offsetOfEnergySpectra);
                    // This second check covers numBins 4-byte floats after the header, computed in
                    // long so a large count cannot overflow int; numBins 64 needs 256 bytes.
                    EnsureWithinBlock(rawData, (long)offsetOfEnergySpectra + Marshal.SizeOf<EnergySpectrumStruct>(), (long)ess.numBins * 4);
                    processedWave.EnergySpectrum = new WaveSpectrum
                    {
                        frequencyLow = ess.frequencyLow,
                        frequencyHigh = ess.frequencyHigh,
                        frequencyStep = ess.frequencyStep,
                        numBins = ess.numBins,
                        Energy = new float[ess.numBins]
                    };

                    var ptrToEnergyMatrix = offsetOfEnergySpectra + Marshal.SizeOf<EnergySpectrumStruct>();

                    for (var i = 0; i < ess.numBins; i++)
                    {
                        // BitConverter reads each float in the machine's byte order.
                        processedWave.EnergySpectrum.Energy[i] = BitConverter.ToSingle(rawData, ptrToEnergyMatrix + i * 4);
                    }
                }

                // The section size is header plus numBins * 4, read from EnergySpectrum, which the
                // block above has set whenever this flag is set.
                var offsetOfFourierCoefficients = offsetOfEnergySpectra + (
                        (includedWaveData.HasFlag(IncludedWaveDataTypes.EnergySpectra))
                        ? Marshal.SizeOf<EnergySpectrumStruct>() + (processedWave.EnergySpectrum.numBins * 4)
                        : 0);

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.FourierCoefficients))
                {
                    EnsureWithinBlock(rawData, offsetOfFourierCoefficients, Marshal.SizeOf<FourierCoefficientsStruct>());
                    var fc = pinnedBlock.As<FourierCoefficientsStruct>(offsetOfFourierCoefficients);
                    // Four float arrays of numBins each follow the header, so 16 bytes per bin.
                    EnsureWithinBlock(rawData, (long)offsetOfFourierCoefficients + Marshal.SizeOf<FourierCoefficientsStruct>(), (long)fc.numBins * 16);
                    processedWave.FourierCoefficients = new FourierCoefficients
                    {
                        frequencyLow = fc.frequencyLow,
                        frequencyHigh = fc.frequencyHigh,
                        frequencyStep = fc.frequencyStep,
                        numBins = fc.numBins,
                        A1 = new float[fc.numBins],
                        B1 = new float[fc.numBins],
                        A2 = new float[fc.numBins],
                        B2 = new float[fc.numBins]
                    };

                    var offsetForA1 = offsetOfFourierCoefficients + Marshal.SizeOf<FourierCoefficientsStruct>();

                    // Arrays are stored one after another, not interleaved: with numBins 10, A1
                    // starts at the base, B1 at base + 40, A2 at base + 80 and B2 at base + 120,
                    // 160 bytes in all.
                    var offsetForB1 = offsetForA1 + (fc.numBins * 4);
                    var offsetForA2 = offsetForB1 + (fc.numBins * 4);
                    var offsetForB2 = offsetForA2 + (fc.numBins * 4);

                    for (var i = 0; i < fc.numBins; i++)
                    {
                        processedWave.FourierCoefficients.A1[i] = BitConverter.ToSingle(rawData, offsetForA1 + i * 4);
                        processedWave.FourierCoefficients.B1[i] = BitConverter.ToSingle(rawData, offsetForB1 + i * 4);
                        processedWave.FourierCoefficients.A2[i] = BitConverter.ToSingle(rawData, offsetForA2 + i * 4);
                        processedWave.FourierCoefficients.B2[i] = BitConverter.ToSingle(rawData, offsetForB2 + i * 4);
                    }
                }

                // sizeof(float) * 4 is the same 16 bytes per bin checked above, so the direction
                // spectrum starts right after B2.
                var offsetOfDirectionSpectra = offsetOfFourierCoefficients + (
                    (includedWaveData.HasFlag(IncludedWaveDataTypes.FourierCoefficients))
                        ? Marshal.SizeOf<FourierCoefficientsStruct>() + (
                            processedWave.FourierCoefficients.numBins * (sizeof(float) * 4))
                        : 0);

                if (includedWaveData.HasFlag(IncludedWaveDataTypes.WaveDirectionSpectra))
                {
                    EnsureWithinBlock(rawData, offsetOfDirectionSpectra, Marshal.SizeOf<DirectionSpectrumStruct>());
                    var ds = pinnedBlock.As<DirectionSpectrumStruct>(offsetOfDirectionSpectra);
                    // Two float arrays follow the header, the directional spectrum and then the
                    // spread spectrum, so 8 bytes per bin.
                    EnsureWithinBlock(rawData, (long)offsetOfDirectionSpectra + Marshal.SizeOf<DirectionSpectrumStruct>(), (long)ds.numBins * 8);
                    processedWave.DirectionSpectrum = new WaveDirection
                    {
                        frequencyLow = ds.frequencyLow,
                        frequencyHigh = ds.frequencyHigh,
                        frequencyStep = ds.frequencyStep,
                        numBins = ds.numBins,
                        DirectionalSpectrum = new float[ds.numBins],
                        SpreadSpectrum = new float[ds.numBins]
                    };

                    var offsetOfDirectionalSpectrum = offsetOfDirectionSpectra + Marshal.SizeOf<DirectionSpectrumStruct>();
                    // Spread values start numBins * 4 bytes after the directional values; with
                    // numBins 20 that is 80 bytes later.
                    var offsetOfSpreadSpectrum = offsetOfDirectionalSpectrum + (ds.numBins * 4);

                    for (var i = 0; i < ds.numBins; i++)
                    {
                        processedWave.DirectionSpectrum.DirectionalSpectrum[i] = BitConverter.ToSingle(rawData, offsetOfDirectionalSpectrum + i * 4);
                        processedWave.DirectionSpectrum.SpreadSpectrum[i] = BitConverter.ToSingle(rawData, offsetOfSpreadSpectrum + i * 4);
                    }
                }
            }

            return processedWave;
        }

        /// <summary>
        /// Throws DataFormatException for a null array, a negative offset or length, or a range
        /// ending beyond the array; a range ending exactly at the array length passes, as does a
        /// zero length at that position. Example: a 100-byte block with offset 90 and length 12
        /// ends at 102 and throws.
        /// </summary>
        private static void EnsureWithinBlock(byte[] data, long offset, long length)
        {
            if (data == null || offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new DataFormatException("Wave data exceeds block length");
            }
        }
    }
}
