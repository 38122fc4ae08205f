using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.NetCDF.CF;
using System;
using Calsatra.Core.Data.Models;
using IInstrumentConfiguration = Calsatra.Core.Data.Pd.Models.IInstrumentConfiguration;

namespace Calsatra.NetCDF.SDS.Compliance
{
    /// <summary>
    /// Helper class used to access instrument configuration from a specified dataset
    /// </summary>
    public class ConfigVariable : IInstrumentConfiguration
    {
        /// <summary> Attributes containing configuration data</summary>
        public const string AverageIntervalKey = "average_interval";
        /// <summary>The blanking distance key</summary>
        public const string BlankingDistanceKey = "blanking_distance";
        /// <summary>The board configuration key</summary>
        public const string BoardIdKey = "board_Id";
        /// <summary>The Head configuration key</summary>
        public const string HeadIdKey = "head_Id";
        /// <summary>The coordinate system configuration key</summary>
        public const string CoordinateSystemKey = "coordinate_system";
        /// <summary>The cell size configuration key</summary>
        public const string CellSizeKey = "cell_size";
        /// <summary>The frequency configuration key</summary>
        public const string FrequencyKey = "frequency";
        /// <summary>The measurement interval configuration key</summary>
        public const string MeasurementIntervalKey = "measurement_interval";
        /// <summary>The beam count key</summary>
        public const string BeamCountKey = "beams";
        /// <summary>The cell count key</summary>
        public const string CellCountKey = "cells";
        /// <summary>The salinity configuration key</summary>
        public const string SalinityKey = "salinity";
        /// <summary>The instrument orientation (down/up)configuration key</summary>
        public const string OrientationKey = "orientation";
        /// <summary>The raw configuration data key</summary>
        public const string RawDataKey = "raw_data";
        /// <summary>The enabled analogs key</summary>
        public const string EnabledAnologsKey = "analogs";
        /// <summary>The enabled wave analogs key</summary>
        public const string EnabledAnologsWaveKey = "analogs_wave";
        /// <summary>The beam to xyz matrix key.</summary>
        public const string BeamToXYZMatrixKey = "beam_to_xyz_matrix";
        /// <summary>The wave enabled key</summary>
        public const string WaveEnabledKey = "wave_enabled";
        /// <summary>The HR Firmware key.</summary>
        public const string HrFirmewareKey = "hr_firmware";
        /// <summary>The wave frequency key</summary>
        public const string WaveFrequencyKey = "wave_frequency";
        /// <summary>The wave interval key</summary>
        public const string WaveIntervalKey = "wave_interval";
        /// <summary>The wave samples key</summary>
        public const string WaveSamplesKey = "wave_samples";
        /// <summary>The recording latitude key</summary>
        public const string LatitudeKey = "latitude";
        /// <summary>The recording longitude key</summary>
        public const string LongitudeKey = "longitude";
        /// <summary>The original file name key</summary>
        public const string RawFileKey = "origin_name";
        /// <summary>The map zoom key</summary>
        public const string MapZoomKey = "map_zoom";
        /// <summary>The map height key</summary>
        public const string MapHeightKey = "map_height";
        /// <summary>The map width key</summary>
        public const string MapWidthKey = "map_width";
        /// <summary>The start time of the selection key</summary>
        public const string SelectionStartTimeKey = "selection_start_time";
        /// <summary>The end time of the selection key</summary>
        public const string SelectionEndTimeKey = "selection_end_time";
        /// <summary>The measured water reference flag key</summary>
        public const string IsWaterReferenceKey = "isWaterReference";
        /// <summary>The is z cell key</summary>
        public const string IsZCellKey = "isZCell";
        /// <summary>The pressure offset key</summary>
        public const string PressureOffsetKey = "pressure_offset";
        /// <summary>The compass offset key</summary>
        public const string CompassOffsetKey = "compass_offset";
        /// <summary>The AD2CP instrument key</summary>
        public const string IsAD2CPKey = "isAD2CP";

        /// <summary> Underlying attribute reference</summary>
        private Variable varObj;

        /// <summary>
        /// Configuration variable from specified netCDF variable
        /// </summary>
        /// <param name="variable">The variable to convert</param>
        /// <returns>Configuration variable</returns>
        internal static ConfigVariable From(Variable variable)
        {
            // Every property below reads and writes the wrapped variable's Metadata; nothing is
            // cached in this object.
            return new ConfigVariable(variable);
        }

        /// <summary>
        /// Configuration variable from specified netCDF variable
        /// </summary>
        /// <param name="variable">The variable to convert</param>        
        internal ConfigVariable(Variable variable)
        {
            this.varObj = variable;
        }

        public XmlTimeSpan AverageInterval
        {
            // The stored text is parsed with TimeSpan.Parse, so it must be in that format, for
            // example "00:10:00" for ten minutes.
            get { return (XmlTimeSpan)TimeSpan.Parse((string)this.varObj.Metadata[AverageIntervalKey]);}
            // The getter parses this text with TimeSpan.Parse, so the text written here must be in
            // a format it accepts.
            set { this.varObj.Metadata[AverageIntervalKey] = value.ToString(); }
        }
           /// <summary>
        /// Distance from transducer to start of measurements
        /// </summary>
         public double BlankingDistance
        {
            // The getter unboxes, so the value must have been stored as a double. A boxed int
            // under this key fails the cast.
            get { return (double)varObj.Metadata[BlankingDistanceKey]; }
            set { this.varObj.Metadata[BlankingDistanceKey] = value; }
        }
         /// <summary>
         /// The board ID.
         /// </summary>
        public string BoardId
         {
            get { return (string)this.varObj.Metadata[BoardIdKey]; }
            // Converter.SetUp adds correlation when this contains "AD2CP".
            set { this.varObj.Metadata[BoardIdKey] = value; }
        }

        /// <summary>
        /// The size of a cell
        /// </summary>
         public double CellSize
         {
             get { return (double)this.varObj.Metadata[CellSizeKey]; }
             set { this.varObj.Metadata[CellSizeKey] = value; }
         }
        /// <summary>
        /// Transmit frequency
        /// </summary>
         public int Frequency
         {
             // The getter unboxes, so the value must have been stored as an int.
             get { return (int)this.varObj.Metadata[FrequencyKey]; }
             set { this.varObj.Metadata[FrequencyKey] = value; }
         }
        /// <summary>
        /// Time between profiles
        /// </summary>
         public XmlTimeSpan MeasurementInterval
        {
             // Same TimeSpan text format as AverageInterval.
             get { return (XmlTimeSpan)TimeSpan.Parse((string)this.varObj.Metadata[MeasurementIntervalKey]);}
            set { this.varObj.Metadata[MeasurementIntervalKey] = value.ToString(); }
        }
        /// <summary>
        /// A coefficient used for salinity correction of the speed of sound.  Salinity in PSU
        /// </summary>
         public double Salinity
        {
             get { return (double)varObj.Metadata[SalinityKey]; }
             set { this.varObj.Metadata[SalinityKey] = value; }
        }

        /// <summary>
        /// The head ID.
        /// </summary>
        public string HeadId
        {
            get { return (string)this.varObj.Metadata[HeadIdKey]; }
            set { this.varObj.Metadata[HeadIdKey] = value; }
        }
        /// <summary>
        /// The number of cells to measure
        /// </summary>
        public int NCells
        {
            // Sizes the cell axis in SetUp and every per-record array in AppendData.
            get { return (int)this.varObj.Metadata[CellCountKey]; }
            set { this.varObj.Metadata[CellCountKey] = value; }
        }

        /// <summary>
        /// The number of beams used.
        /// </summary>
        public int NBeams
        {
            // Sizes the beam axis in SetUp and the per-record arrays in AppendData. Profiles with
            // fewer beams are padded.
            get { return (int)this.varObj.Metadata[BeamCountKey]; }
            set { this.varObj.Metadata[BeamCountKey] = value; }
        }

        /// <summary>
        /// The beam to xyz matrix
        /// </summary>
        public double[][] BeamToXYZMatrix
        {
            // Stored flattened and rebuilt on read, so Flatten and ToJagged must agree on the row
            // layout.
            get { return ((double[])this.varObj.Metadata[BeamToXYZMatrixKey]).ToJagged(); }
            set { this.varObj.Metadata[BeamToXYZMatrixKey] = value.Flatten(); }
        }

        /// <summary>
        /// Flag indicating whether wave measurements are enabled.
        /// </summary>
        public bool IsWavesEnabled
        {
            get { return (bool)this.varObj.Metadata[WaveEnabledKey]; }
            set { this.varObj.Metadata[WaveEnabledKey] = value; }
        }

        /// <summary>
        /// The wave measuring interval.
        /// </summary>
        public int WaveInterval
        {
            get { return (int)this.varObj.Metadata[WaveIntervalKey]; }
            set { this.varObj.Metadata[WaveIntervalKey] = value; }
        }

        /// <summary>
        /// The number of wave samples per wave measurement.
        /// </summary>
        public int WaveSamples
        {
            get { return (int)this.varObj.Metadata[WaveSamplesKey]; }
            set { this.varObj.Metadata[WaveSamplesKey] = value; }
        }

        /// <summary>
        /// The wave measurement frequency.
        /// </summary>
        public double WaveFrequency
        {
            get { return (double)this.varObj.Metadata[WaveFrequencyKey]; }
            set { this.varObj.Metadata[WaveFrequencyKey] = value; }
        }

        /// <summary>
        /// The status of the analog inputs.
        /// </summary>
        public PdAnalogs EnabledAnalogs
        {
            // Stored as the enum name and parsed without regard to case. Enum.Parse also accepts a
            // comma-separated list, as produced by ToString of a combined value.
            get { return (PdAnalogs)Enum.Parse(typeof(PdAnalogs), (string)this.varObj.Metadata[EnabledAnologsKey], true); }
            set { this.varObj.Metadata[EnabledAnologsKey] = value.ToString(); }
        }

        /// <summary>
        /// The status of the wave analog inputs
        /// </summary>
        public PdAnalogs EnabledAnalogsWave
        {  
            // Falls back to the general analog key when no wave entry exists, so older data
            // reports the general analog setting.
            get { return (PdAnalogs)Enum.Parse(typeof(PdAnalogs), (string)this.varObj.Metadata[IsValid(EnabledAnologsWaveKey) ? EnabledAnologsWaveKey : EnabledAnologsKey], true); }
            set { this.varObj.Metadata[EnabledAnologsWaveKey] = value.ToString(); }
        }

        /// <summary>
        /// Gets the raw data configuration.
        /// </summary>
        /// <value>
        /// The raw data.
        /// </value>
        public byte[] RawData
        {
            get { return (byte[])this.varObj.Metadata[RawDataKey]; }
            set { this.varObj.Metadata[RawDataKey] = value; }
        }

        /// <summary>
        /// Ges or sets flag indicating whether it is a HRProfile.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is hr profile; otherwise, <c>false</c>.
        /// </value>
        public bool IsHRFW
        {
            // When true, Converter.SetUp adds correlation and the lag-2 variables.
            get { return (bool)this.varObj.Metadata[HrFirmewareKey]; }
            set { this.varObj.Metadata[HrFirmewareKey] = value; }
        }

        public Core.Data.Models.CoordinateSystem CoordinateSystem
        {
            // Parsed without regard to case, so "enu" and "ENU" read the same. Converter.SetUp and
            // AppendData pick the velocity variable from this.
            get { return (Core.Data.Models.CoordinateSystem)Enum.Parse(typeof(Core.Data.Models.CoordinateSystem), (string)this.varObj.Metadata[CoordinateSystemKey], true); }
            set { this.varObj.Metadata[CoordinateSystemKey] = value.ToString(); }
        }

        public PdOrientation Orientation
        {
            // Stored as the enum name and parsed without regard to case.
            get { return (PdOrientation)Enum.Parse(typeof(PdOrientation), (string)this.varObj.Metadata[OrientationKey], true); }
            set { this.varObj.Metadata[OrientationKey] = value.ToString(); }
        }

        public double Latitude
        {
            get { return (double)this.varObj.Metadata[LatitudeKey]; }
            set { this.varObj.Metadata[LatitudeKey] = value; }
        }


        public double Longitude
        {
            get { return (double)this.varObj.Metadata[LongitudeKey]; }
            set { this.varObj.Metadata[LongitudeKey] = value; }
        }


        public double MapZoom
        {
            get { return (double)this.varObj.Metadata[MapZoomKey]; }
            set { this.varObj.Metadata[MapZoomKey] = value; }
        }

        public double MapHeight
        {
            get { return (double)this.varObj.Metadata[MapHeightKey]; }
            set { this.varObj.Metadata[MapHeightKey] = value; }
        }

        public double MapWidth
        {
            get { return (double)this.varObj.Metadata[MapWidthKey]; }
            set { this.varObj.Metadata[MapWidthKey] = value; }
        }

        public DateTime StartTime
        {
            // Stored under the selection start key, not as a recording start.
            get { return (DateTime)this.varObj.Metadata[SelectionStartTimeKey]; }
            set { this.varObj.Metadata[SelectionStartTimeKey] = value; }
        }

        public DateTime EndTime
        {
            // Stored under the selection end key, not as a recording end.
            get { return (DateTime)this.varObj.Metadata[SelectionEndTimeKey]; }
            set { this.varObj.Metadata[SelectionEndTimeKey] = value; }
        }

        public bool IsWaterReference
        {
            get { return (bool)this.varObj.Metadata[IsWaterReferenceKey]; }
            set { this.varObj.Metadata[IsWaterReferenceKey] = value; }
        }

        public double PressureOffset
        {
            get { return (double)this.varObj.Metadata[PressureOffsetKey]; }
            set { this.varObj.Metadata[PressureOffsetKey] = value; }
        }

        public double CompassOffset
        {
            get { return (double)this.varObj.Metadata[CompassOffsetKey]; }
            set { this.varObj.Metadata[CompassOffsetKey] = value; }
        }

        /// <summary>
        /// True whenever the key is present, whatever its value. Check this before calling getters
        /// for optional keys.
        /// </summary>
        public bool IsValid(string key)
        {
            if (varObj.Metadata.ContainsKey(key))
            {
                return true;
            }
            return false;
        }

        public string RawFile
        {
            get { return (string)this.varObj.Metadata[RawFileKey]; }
            set { this.varObj.Metadata[RawFileKey] = value; }
        }

        public bool IsZCell
        {
            get { return (bool)this.varObj.Metadata[IsZCellKey]; }
            set { this.varObj.Metadata[IsZCellKey] = value; }
        }

        public bool IsAD2CP
        {
            // A stored flag, separate from the BoardId check Converter.SetUp uses.
            get { return (bool)this.varObj.Metadata[IsAD2CPKey]; }
            set { this.varObj.Metadata[IsAD2CPKey] = value; }
        }
    }
}
