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
        private void AddProcessedWaveData(IEnumerable<ProcessedWaveData> dl)
        {
            ProcessedWaveData wd = dl.FirstOrDefault();

            if (!wavesUnits)
            {
                wavesUnits = true;
                AddUnit("Waves_", wd);
                AddDescription("Waves_", wd);
            }

            if (!mdata.ContainsKey(prefix + "Time"))
            {
                AddData(prefix + "Time", dl.Select(x => x.Time));
            }
            if (!mdata.ContainsKey(prefix + "Status"))
            {
                AddData(prefix + "Status", dl.Select(x => x.Status));
            }
            if (!mdata.ContainsKey(prefix + "Error"))
            {
                AddData(prefix + "Error", dl.Select(x => x.Error));
            }
            AddData(prefix + "SerialNumber", dl.Select(x => x.SerialNumber));
            AddData(prefix + "WaveCounter", dl.Select(x => x.WaveCounter));

            AddData(prefix + "SpectrumType", dl.Select(x => x.SpectrumType));
            AddData(prefix + "ProcessingMethod", dl.Select(x => x.ProcessingMethod));
            AddData(prefix + "TargetCell", dl.Select(x => x.TargetCell));
            AddData(prefix + "NumberOfNoDetects", dl.Select(x => x.NumberOfNoDetects));
            AddData(prefix + "CutOffFrequency", dl.Select(x => x.CutOffFrequency));
            AddData(prefix + "ProcessingTime", dl.Select(x => x.ProcessingTime));
            AddData(prefix + "NumberOfZeroCrossings", dl.Select(x => x.NumberOfZeroCrossings));

            AddData(prefix + "Version", dl.Select(x => x.Version));

            if (wd.WaveParameters != null)
            {
                AddData(prefix + "HeightS", dl.Select(x => x.HeightS));
                AddData(prefix + "Height3", dl.Select(x => x.Height3));
                AddData(prefix + "Height10", dl.Select(x => x.Height10));
                AddData(prefix + "HeightMax", dl.Select(x => x.HeightMax));
                AddData(prefix + "HeightMean", dl.Select(x => x.HeightMean));
                AddData(prefix + "PeriodMean", dl.Select(x => x.PeriodMean));
                AddData(prefix + "PeriodPeak", dl.Select(x => x.PeriodPeak));
                AddData(prefix + "PeriodZ", dl.Select(x => x.PeriodZ));
                AddData(prefix + "Period3", dl.Select(x => x.Period3));
                AddData(prefix + "Period10", dl.Select(x => x.Period10));
                AddData(prefix + "PeriodMax", dl.Select(x => x.PeriodMax));
                AddData(prefix + "PeriodEnergy", dl.Select(x => x.PeriodEnergy));
                AddData(prefix + "DirectionPeakPeriod", dl.Select(x => x.DirectionPeakPeriod));
                AddData(prefix + "SpreadingPeakPeriod", dl.Select(x => x.SpreadingPeakPeriod));
                AddData(prefix + "DirectionMean", dl.Select(x => x.DirectionMean));
                AddData(prefix + "UniDirectivityIndex", dl.Select(x => x.UniDirectivityIndex));
                AddData(prefix + "PressureMean", dl.Select(x => x.PressureMean));
                AddData(prefix + "CurrentSpeedMean", dl.Select(x => x.CurrentSpeedMean));
                AddData(prefix + "CurrentDirectionMean", dl.Select(x => x.CurrentDirectionMean));
                AddData(prefix + "ASTDistanceMean", dl.Select(x => x.ASTDistanceMean));
            }
            if (wd.SwellWaveParameters != null)
            {
                AddData(prefix + "Swell_FrequencyLow", dl.Select(x => x.Swell_FrequencyLow));
                AddData(prefix + "Swell_FrequencyHigh", dl.Select(x => x.Swell_FrequencyHigh));

                AddData(prefix + "Swell_HeightS", dl.Select(x => x.Swell_HeightS));
                AddData(prefix + "Swell_PeriodMean", dl.Select(x => x.Swell_PeriodMean));
                AddData(prefix + "Swell_PeriodPeak", dl.Select(x => x.Swell_PeriodPeak));
                AddData(prefix + "Swell_DirectionPeakPeriod", dl.Select(x => x.Swell_DirectionPeakPeriod));
                AddData(prefix + "Swell_DirectionMean", dl.Select(x => x.Swell_DirectionMean));
                AddData(prefix + "Swell_SpreadingPeakPeriod", dl.Select(x => x.Swell_SpreadingPeakPeriod));
            }

            if (wd.SeaWaveParameters != null)
            {
                AddData(prefix + "Sea_FrequencyLow", dl.Select(x => x.Sea_FrequencyLow));
                AddData(prefix + "Sea_FrequencyHigh", dl.Select(x => x.Sea_FrequencyHigh));
                AddData(prefix + "Sea_HeightS", dl.Select(x => x.Sea_HeightS));
                AddData(prefix + "Sea_PeriodMean", dl.Select(x => x.Sea_PeriodMean));
                AddData(prefix + "Sea_PeriodPeak", dl.Select(x => x.Sea_PeriodPeak));
                AddData(prefix + "Sea_DirectionPeakPeriod", dl.Select(x => x.Sea_DirectionPeakPeriod));
                AddData(prefix + "Sea_DirectionMean", dl.Select(x => x.Sea_DirectionMean));
                AddData(prefix + "Sea_SpreadingPeakPeriod", dl.Select(x => x.Sea_SpreadingPeakPeriod));
            }

            if (wd.EnergySpectrum != null)
            {
                AddData(prefix + "EnergySpectrum_FrequencyLow", dl.Select(x => x.EnergySpectrum.frequencyLow));
                AddData(prefix + "EnergySpectrum_FrequencyHigh", dl.Select(x => x.EnergySpectrum.frequencyHigh));
                AddData(prefix + "EnergySpectrum_FrequencyStep", dl.Select(x => x.EnergySpectrum.frequencyStep));
                AddData(prefix + "EnergySpectrum_NumBins", dl.Select(x => x.EnergySpectrum.numBins));
                AddData(prefix + "EnergySpectrum_Energy", dl.Select(x => x.EnergySpectrum.energy));

            }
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
                AddData(prefix + "DirectionSpectrum_DirectionalSpectrum", dl.Select(x => x.DirectionSpectrum.directionalSpectrum));
                AddData(prefix + "DirectionSpectrum_SpreadSpectrum", dl.Select(x => x.DirectionSpectrum.spreadSpectrum));
            }
        }

        public void Dispose()
        {
            Flush();
        }
    }
}
