using Calsatra.Core.Data.Models;
using System;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Class to carry collected Current Profile data
    /// </summary>
    [XmlType(TypeName = "pd_profiledata")]
    public class ProfileData
    {
        /// <summary>
        /// Timeoffset UTC
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Bitfield for status bits
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Trina INT AST failure counter.
        /// </summary>
        public ushort Error { get; set; }

        /// <summary>
        /// Number of Beams
        /// </summary>
        public int NBeams { get; set; }

        /// <summary>
        /// Number of cells.
        /// </summary>
        public int NCells { get; set; }

        /// <summary>
        /// Original CoorditateSystem
        /// </summary>
        public CoordinateSystem OriginalCoordinateSystem { get; set; }

        /// <summary>
        /// From version 2 Zerocell
        /// True - The first and ZeroCell position is identical 
        /// all calculations are made from ZeroCell ( ex. distance ).
        /// False - The ZeroCell is the first cell in the profile.
        /// </summary>
        public bool ZeroCell { get; set; }

        /// <summary>
        /// Correlation data from instrument. Correlation, Amplitude, Velocity are all the profile velocity data.
        /// </summary>
        public byte[] Correlation { get; set; }

        /// <summary>
        /// Amplitude data from instrument. Correlation, Amplitude, Velocity are all the profile velocity data
        /// </summary>
        public byte[] Amplitude { get; set; }

        /// <summary>
        /// Velocity data from instrument. Correlation, Amplitude, Velocity are all the profile velocity data
        /// </summary>
        public double[] Velocity { get; set; }

        /// <summary>
        /// Sensor block.
        /// </summary>
        public SensorData Sensors { get; set; }

        /// <summary>
        /// Configuration at the time the data was collected.
        /// </summary>
        public IInstrumentConfiguration Configuration { get; set; }


        /// <summary>
        /// Get a velocity/beam/cell value.
        /// Returns null when there is no data or the beam or cell is out of range.
        /// </summary>
        public double? GetVelocity(int beam, int cell)
        {
            // The arrays are beam-major: value = array[beam × NCells + bin]. Each array must hold
            // NBeams × NCells values. For example, with NCells 20, beam 2 and bin 5 give index 45.
            if (Velocity == null)
                return null;

            if (beam >= NBeams || beam < 0)
                return null;

            // Without ZeroCell, cells are numbered from 1, so cell 0 maps to −1 and returns null.
            var index = ToBin(cell);

            if (index >= NCells || index < 0)
                return null;

            return Velocity[beam * NCells + index];
        }

        /// <summary>
        /// Get an amplitude/beam/cell value.
        /// Returns null when there is no data or the beam or cell is out of range.
        /// </summary>
        public byte? GetAmplitude(int beam, int cell)
        {
            // Same layout and cell numbering as GetVelocity.
            if (Amplitude == null)
                return null;

            if (beam >= NBeams || beam < 0)
                return null;

            var index = ToBin(cell);

            if (index >= NCells || index < 0)
                return null;

            return Amplitude[beam * NCells + index];
        }

        /// <summary>
        /// Get a correlation/beam/cell value.
        /// Returns null when there is no data or the beam or cell is out of range.
        /// </summary>
        public byte? GetCorrelation(int beam, int cell)
        {
            // Same layout and cell numbering as GetVelocity.
            if (Correlation == null)
                return null;

            if (beam >= NBeams || beam < 0)
                return null;

            var index = ToBin(cell);

            if (index >= NCells || index < 0)
                return null;

            return Correlation[beam * NCells + index];
        }

        /// <summary>
        /// Recalculate cell number to index in beam ProfileData
        /// </summary>
        public int ToBin(int cell)
        {
            // With ZeroCell false, cell 1 is bin 0. FromBin is the exact inverse.
            return ZeroCell ? cell : cell - 1;
        }

        /// <summary>
        /// Recalculate index in ProfileData to cell number
        /// </summary>
        public int FromBin(int bin)
        {
            return ZeroCell ? bin : bin + 1;
        }

        /// <summary>
        /// Make a copy this container of data.
        /// Used by HistoricData to store the last sensor+profiledata.
        /// </summary>
        public ProfileData Clone()
        {
            // The arrays are copied only when present, so a null array stays null in the clone.
            // Configuration is not copied, so the clone's stays null.
            var clone = new ProfileData();

            if (Correlation != null)
                clone.Correlation = (byte[])Correlation.Clone();

            if (Amplitude != null)
                clone.Amplitude = (byte[])Amplitude.Clone();

            if (Velocity != null)
                clone.Velocity = (double[])Velocity.Clone();

            clone.Error = Error;
            clone.NBeams = NBeams;
            clone.NCells = NCells;
            clone.OriginalCoordinateSystem = OriginalCoordinateSystem;
            clone.ZeroCell = ZeroCell;
            clone.Sensors = Sensors;
            clone.Status = Status;
            clone.Timestamp = Timestamp;

            return clone;
        }
    }
}
