/*
 * Part of the MATLAB exporter that turns a sequence of processed wave records into named columns,
 * each holding one value per record. Every column name is the shared `prefix` plus a field name.
 * `AddProcessedWaveData` reads header fields, scalar wave statistics and optional spectral groups,
 * and passes each as a projection over the sequence to `AddData`. It also writes units and
 * descriptions for the "Waves_" group once per exporter, guarded by the `wavesUnits` flag.
 * `Dispose` delegates to `Flush`, so a `using` block over the exporter ends with the same flush as
 * an explicit call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using csmatio.io;
using csmatio.types;
using Calsatra.Core.Data.Models;

namespace Calsatra.SeaConfig.Core.Export
{
    public partial class MatlabExporter : IDisposable, IExporter
    {
        /// <summary>
        /// Writes one column per field for the whole batch `dl`, so all columns written here have
        /// the same length, one entry per record.
        /// </summary>
        private void AddProcessedWaveData(IEnumerable<ProcessedWaveData> dl)
        {
            // Only the first record is inspected, both for the unit and description metadata and
            // for deciding which optional groups exist. An empty `dl` leaves `wd` null, and the
            // group checks below read its members, so callers are expected to pass at least one
            // record.
            ProcessedWaveData wd = dl.FirstOrDefault();

            // Units and descriptions are per field, not per batch. Setting the flag before the
            // calls means a second batch, even with a different prefix, adds no further "Waves_"
            // metadata.
            if (!wavesUnits)
            {
                wavesUnits = true;
                AddUnit("Waves_", wd);
                AddDescription("Waves_", wd);
            }

            // Time, Status and Error are checked for existing keys because these common columns
            // may already have been written under the same prefix by another record type. Skipping
            // them avoids adding the same key twice. The columns below are not checked and are
            // written on every call.
            if (!mdata.ContainsKey(prefix + "Time"))
            {
                AddData(prefix + "Time", dl.Select(x => DateTimeToSerialMatlabTime(x.Timestamp)));
            }
            if (!mdata.ContainsKey(prefix + "Status"))
            {
                // Status and Error are stored through their underlying values rather than the
                // wrapper objects.
                AddData(prefix + "Status", dl.Select(x => x.Status.UnderlyingStatus));
            }
            if (!mdata.ContainsKey(prefix + "Error"))
            {
                AddData(prefix + "Error", dl.Select(x => x.Error.UnderlyingError));
            }
            AddData(prefix + "SerialNumber", dl.Select(x => x.SerialNumber));
            AddData(prefix + "WaveCounter", dl.Select(x => x.WaveCounter));

            // `SpectrumType` and `ProcessingMethod` are cast to `byte`, so the export holds their
            // numeric codes, not names.
            AddData(prefix + "SpectrumType", dl.Select(x => (byte)x.SpectrumType));
            AddData(prefix + "ProcessingMethod", dl.Select(x => (byte)x.ProcessingMethod));
            AddData(prefix + "TargetCell", dl.Select(x => x.TargetCell));
            AddData(prefix + "NumberOfNoDetects", dl.Select(x => x.NumberOfNoDetects));
            AddData(prefix + "CutOffFrequency", dl.Select(x => x.CutOffFrequency));
            AddData(prefix + "ProcessingTime", dl.Select(x => x.ProcessingTime));
            AddData(prefix + "NumberOfZeroCrossings", dl.Select(x => x.NumberOfZeroCrossings));

            AddData(prefix + "Version", dl.Select(x => x.Version));

            // Each optional group is included only when the first record has it, but the
            // projection then reads that group from every record. A mixed batch, where a later
            // record has a null group, would fail inside the projection. All records in a batch
            // are expected to share the first record's layout.
            if (wd.WaveParameters != null)
            {
                AddData(prefix + "HeightS", dl.Select(x => x.WaveParameters.heightS));
                AddData(prefix + "Height3", dl.Select(x => x.WaveParameters.height3));
                AddData(prefix + "Height10", dl.Select(x => x.WaveParameters.height10));
                AddData(prefix + "HeightMax", dl.Select(x => x.WaveParameters.heightMax));
                AddData(prefix + "HeightMean", dl.Select(x => x.WaveParameters.heightMean));
                AddData(prefix + "PeriodMean", dl.Select(x => x.WaveParameters.periodMean));
                AddData(prefix + "PeriodPeak", dl.Select(x => x.WaveParameters.periodPeak));
                AddData(prefix + "PeriodZ", dl.Select(x => x.WaveParameters.periodZ));
                AddData(prefix + "Period3", dl.Select(x => x.WaveParameters.period3));
                AddData(prefix + "Period10", dl.Select(x => x.WaveParameters.period10));
                AddData(prefix + "PeriodMax", dl.Select(x => x.WaveParameters.periodMax));
                AddData(prefix + "PeriodEnergy", dl.Select(x => x.WaveParameters.periodEnergy));
                AddData(prefix + "DirectionPeakPeriod", dl.Select(x => x.WaveParameters.directionPeakPeriod));
                AddData(prefix + "SpreadingPeakPeriod", dl.Select(x => x.WaveParameters.spreadingPeakPeriod));
                AddData(prefix + "DirectionMean", dl.Select(x => x.WaveParameters.directionMean));
                AddData(prefix + "UniDirectivityIndex", dl.Select(x => x.WaveParameters.uniDirectivityIndex));
                AddData(prefix + "PressureMean", dl.Select(x => x.WaveParameters.pressureMean));
                AddData(prefix + "CurrentSpeedMean", dl.Select(x => x.WaveParameters.currentSpeedMean));
                AddData(prefix + "CurrentDirectionMean", dl.Select(x => x.WaveParameters.currentDirectionMean));
                AddData(prefix + "ASTDistanceMean", dl.Select(x => x.WaveParameters.astDistanceMean));
            }
            // Swell and sea groups write the same eight fields each, told apart by the "Swell_"
            // and "Sea_" name parts, so each group's frequency bounds stay paired with its own
            // statistics.
            if (wd.SwellWaveParameters != null)
            {
                AddData(prefix + "Swell_FrequencyLow", dl.Select(x => x.SwellWaveParameters.frequencyLow));
                AddData(prefix + "Swell_FrequencyHigh", dl.Select(x => x.SwellWaveParameters.frequencyHigh));

                AddData(prefix + "Swell_HeightS", dl.Select(x => x.SwellWaveParameters.heightS));
                AddData(prefix + "Swell_PeriodMean", dl.Select(x => x.SwellWaveParameters.periodMean));
                AddData(prefix + "Swell_PeriodPeak", dl.Select(x => x.SwellWaveParameters.periodPeak));
                AddData(prefix + "Swell_DirectionPeakPeriod", dl.Select(x => x.SwellWaveParameters.directionPeakPeriod));
                AddData(prefix + "Swell_DirectionMean", dl.Select(x => x.SwellWaveParameters.directionMean));
                AddData(prefix + "Swell_SpreadingPeakPeriod", dl.Select(x => x.SwellWaveParameters.spreadingPeakPeriod));
            }

            if (wd.SeaWaveParameters != null)
            {
                AddData(prefix + "Sea_FrequencyLow", dl.Select(x => x.SeaWaveParameters.frequencyLow));
                AddData(prefix + "Sea_FrequencyHigh", dl.Select(x => x.SeaWaveParameters.frequencyHigh));
                AddData(prefix + "Sea_HeightS", dl.Select(x => x.SeaWaveParameters.heightS));
                AddData(prefix + "Sea_PeriodMean", dl.Select(x => x.SeaWaveParameters.periodMean));
                AddData(prefix + "Sea_PeriodPeak", dl.Select(x => x.SeaWaveParameters.periodPeak));
                AddData(prefix + "Sea_DirectionPeakPeriod", dl.Select(x => x.SeaWaveParameters.directionPeakPeriod));
                AddData(prefix + "Sea_DirectionMean", dl.Select(x => x.SeaWaveParameters.directionMean));
                AddData(prefix + "Sea_SpreadingPeakPeriod", dl.Select(x => x.SeaWaveParameters.spreadingPeakPeriod));
            }

            // Each spectral group exports its frequency range, step and bin count next to its
            // data, so a reader can rebuild the frequency axis from these values. For example, low
            // 0.02, step 0.01 and 49 bins give bins at 0.02, 0.03 and so on.
            if (wd.EnergySpectrum != null)
            {
                AddData(prefix + "EnergySpectrum_FrequencyLow", dl.Select(x => x.EnergySpectrum.frequencyLow));
                AddData(prefix + "EnergySpectrum_FrequencyHigh", dl.Select(x => x.EnergySpectrum.frequencyHigh));
                AddData(prefix + "EnergySpectrum_FrequencyStep", dl.Select(x => x.EnergySpectrum.frequencyStep));
                AddData(prefix + "EnergySpectrum_NumBins", dl.Select(x => x.EnergySpectrum.numBins));
                AddData(prefix + "EnergySpectrum_Energy", dl.Select(x => x.EnergySpectrum.Energy));

            }
            // The four coefficient columns `A1`, `B1`, `A2` and `B2` are written under matching
            // suffixes, so their order here only affects column insertion order.
            if (wd.FourierCoefficients != null)
            {
                AddData(prefix + "FourierCoefficients_FrequencyLow", dl.Select(x => x.FourierCoefficients.frequencyLow));
                AddData(prefix + "FourierCoefficients_FrequencyHigh", dl.Select(x => x.FourierCoefficients.frequencyHigh));
                AddData(prefix + "FourierCoefficients_FrequencyStep", dl.Select(x => x.FourierCoefficients.frequencyStep));
                AddData(prefix + "FourierCoefficients_NumBins", dl.Select(x => x.FourierCoefficients.numBins));

                AddData(prefix + "FourierCoefficients_A1", dl.Select(x => x.FourierCoefficients.A1));
                AddData(prefix + "FourierCoefficients_B1", dl.Select(x => x.FourierCoefficients.B1));
                AddData(prefix + "FourierCoefficients_A2", dl.Select(x => x.FourierCoefficients.A2));
                AddData(prefix + "FourierCoefficients_B2", dl.Select(x => x.FourierCoefficients.B2));
            }
            if (wd.DirectionSpectrum != null)
            {
                AddData(prefix + "DirectionSpectrum_FrequencyLow", dl.Select(x => x.DirectionSpectrum.frequencyLow));
                AddData(prefix + "DirectionSpectrum_FrequencyHigh", dl.Select(x => x.DirectionSpectrum.frequencyHigh));
                AddData(prefix + "DirectionSpectrum_FrequencyStep", dl.Select(x => x.DirectionSpectrum.frequencyStep));
                AddData(prefix + "DirectionSpectrum_NumBins", dl.Select(x => x.DirectionSpectrum.numBins));
                AddData(prefix + "DirectionSpectrum_DirectionalSpectrum", dl.Select(x => x.DirectionSpectrum.DirectionalSpectrum));
                AddData(prefix + "DirectionSpectrum_SpreadSpectrum", dl.Select(x => x.DirectionSpectrum.SpreadSpectrum));
            }
        }

        /// <summary>
        /// Ending the exporter's lifetime triggers `Flush`, so any data added above is handed on
        /// before disposal completes.
        /// </summary>
        public void Dispose()
        {
            Flush();
        }
    }
}
