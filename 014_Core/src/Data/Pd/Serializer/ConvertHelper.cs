/*
 * Converts between PD-specific types and the shared instrument models. Error and status codes keep
 * their raw value as a uint, and status also exposes a wakeup field taken from two of its bits.
 * ToInstrumentConfiguration copies the values from PdConfig's getters into an
 * InstrumentConfiguration<PdConfig>, keeping the PdConfig itself as InternalConfig.
 * FromInstrumentConfiguration writes a smaller set of fields back and reports whether
 * config.Update() succeeded.
 */
using System;



using Calsatra.Core.Common;

using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;

using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Pd.Serializer
{
    public static class ConvertHelper
    {
        public static InstrumentError ToInstrumentError(PdErrors error)
        {
            return new InstrumentError
            {
                UnderlyingError = (uint)error,
            };
        }

        public static InstrumentStatus ToInstrumentStatus(PdStatusBits status)
        {
            // Mask 0x30 keeps bits 4 and 5, and the shift brings them down to the range 0..3. For
            // example, status 0x25 gives (0x25 & 0x30) >> 4 = 2.
            return new InstrumentStatus
            {
                UnderlyingStatus = (uint)status,
                WakeupStatus = (WakeupStatusType)(((int)status & 0x30) >> 4)
            };
        }

        public static CoordinateSystem ToCoordinateSystem(int cs)
        {
            // A plain numeric cast, so any int is accepted, including one with no named
            // CoordinateSystem member.
            return (CoordinateSystem)cs;
        }

        public static Analogs ToAnalogs(int analogs)
        {
            // The byte cast drops everything above the low 8 bits before the flags are tested.
            return ToAnalogs((PdAnalogs)(byte)analogs);
        }

        /// <summary>
        /// Only Analog1 and Analog2 are carried across, and any other PdAnalogs bits are ignored.
        /// With neither flag set, the result is the zero value.
        /// </summary>
        public static Analogs ToAnalogs(PdAnalogs analogs)
        {
            var result = (Analogs)0;
            if (analogs.HasFlag(PdAnalogs.Analog1))
                result |= Analogs.Analog1;
            if (analogs.HasFlag(PdAnalogs.Analog2))
                result |= Analogs.Analog2;
            return result;
        }

        /// <summary>
        /// Copies the flat array from GetBeamToXYZMatrix row by row into the matrix, so element
        /// (i,j) comes from index i*Cols+j. With 3 columns, element (1,2) comes from index 5.
        /// </summary>
        public static DataMatrix<float> Beam2Xyz(this PdConfig config)
        {
            var beam2xyz1 = config.GetBeamToXYZMatrix();
            var beam2xyz2 = new DataMatrix<float>(3);
            for (int i = 0; i < beam2xyz2.Rows; i++)
                for (int j = 0; j < beam2xyz2.Cols; j++)
                    beam2xyz2[i, j] = (float)beam2xyz1[i * beam2xyz2.Cols + j];
            return beam2xyz2;
        }

        /// <summary>
        /// Interval getters are taken as seconds and turned into TimeSpans. Double values are
        /// narrowed to float. Orientation is Up only when GetOrientationUp is true, and Down
        /// otherwise.
        /// </summary>
        public static InstrumentConfiguration<PdConfig> ToInstrumentConfiguration(this PdConfig config)
        {
            var result = new InstrumentConfiguration<PdConfig>
            {
                InternalConfig = config,
                AverageInterval = TimeSpan.FromSeconds(config.GetAverageInterval()),
                BeamToXYZMatrix = Beam2Xyz(config),
                BlankingDistance = (float)config.GetBlankingDistance(),
                BoardId = config.GetBoardId(),
                CellSize = (float)config.GetCellSize(),
                CoordinateSystem = ToCoordinateSystem(config.GetCoordinateSystem()),
                EnabledAnalogs = ToAnalogs(config.GetEnabledAnalogsForProfile()),
                EnabledAnalogsWave = ToAnalogs(config.GetEnabledAnalogsForWaves()),
                Frequency = config.GetFrequency(),
                HeadId = config.GetHeadId(),
                IsWavesEnabled = config.IsWavesEnabled(),
                MeasurementInterval = TimeSpan.FromSeconds(config.GetMeasurementInterval()),
                NBeams = config.GetNBeams(),
                NCells = config.GetNCells(),
                Orientation = config.GetOrientationUp() ? Calsatra.Core.Data.Models.Orientation.Up : Calsatra.Core.Data.Models.Orientation.Down,
                Salinity = (float)config.GetSalinity(),
                WaveFrequency = (float)config.GetWaveFrequency(),
                WaveInterval = config.GetWaveInterval(),
                WaveSamples = config.GetWaveSamples(),
                IsHRFW = config.IsHrFW(),
                IsZCell = config.IsZCell()
            };

            var ha = config.GetHardwareConfig();
            var he = config.GetHeadConfig();
            var us = config.GetUserConfig();
            var at = new byte[ha.Length + he.Length + us.Length];
            Array.Copy(ha, 0, at, 0, ha.Length);
            Array.Copy(he, 0, at, ha.Length, he.Length);
            Array.Copy(us, 0, at, he.Length + ha.Length, us.Length);

            return result;
        }

        /// <summary>
        /// Only the measurement and average intervals, blanking distance, cell size, coordinate
        /// system, cell count and salinity are written. Convert.ToInt32 rounds each interval to
        /// whole seconds, with halves going to the even number, so 2.5 s becomes 2.
        /// </summary>
        public static bool FromInstrumentConfiguration(this PdConfig config, InstrumentConfiguration<PdConfig> instrumentConfiguration)
        {
            config.SetMeasurementInterval(System.Convert.ToInt32(instrumentConfiguration.MeasurementInterval.TotalSeconds));
            config.SetAverageInterval(System.Convert.ToInt32(instrumentConfiguration.AverageInterval.TotalSeconds));
            config.SetBlankingDistance(instrumentConfiguration.BlankingDistance);
            config.SetCellSize(instrumentConfiguration.CellSize);
            config.SetCoordinateSystem((int)instrumentConfiguration.CoordinateSystem);
            config.SetNCells(instrumentConfiguration.NCells);
            config.SetSalinity(instrumentConfiguration.Salinity);

            // The return value is the result of Update(). The setters above have already been
            // called whether it succeeds or not.
            if (config.Update())
            {
                var ha = config.GetHardwareConfig();
                var he = config.GetHeadConfig();
                var us = config.GetUserConfig();
                var at = new byte[ha.Length + he.Length + us.Length];
                Array.Copy(ha, 0, at, 0, ha.Length);
                Array.Copy(he, 0, at, ha.Length, he.Length);
                Array.Copy(us, 0, at, he.Length + ha.Length, us.Length);
                return true;
            }
            return false;
        }
    }
}
