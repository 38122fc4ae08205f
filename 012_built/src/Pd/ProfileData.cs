/*
 * Holds one velocity profile: velocities and amplitudes for NBeams beams by NCells cells, stored
 * beam-major in flat arrays. It also holds status, error, the coordinate system the data arrived
 * in and the sensor readings of the same sample. GetVelocity and GetAmplitude turn a beam and cell
 * into index beam * NCells + cell. They return null instead of reading when the array is unset or
 * the beam is out of range.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    [XmlType(TypeName = "pd_profiledata")]
    public class ProfileData
    {
        public static readonly int MinSize = 32;
        private int nBeams;

        private int nCells;

        private DateTime timeStamp;

        private ushort status;

        private ushort error;

        private PdCoordinateSystem originalCoordinateSystem;

        private byte[] amplitude;

        private double[] velocity;

        private SensorData sensors;

        private ushort checksum;

        /// <summary>
        /// NBeams and NCells set the layout the getters assume. Changing them without replacing the
        /// arrays changes which element each beam and cell pair reads.
        /// </summary>
        public int NBeams { get => nBeams; set => nBeams = value; }

        public int NCells { get => nCells; set => nCells = value; }

        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }

        public ushort Status { get => status; set => status = value; }

        public ushort Error { get => error; set => error = value; }

        public PdCoordinateSystem OriginalCoordinateSystem { get => originalCoordinateSystem; set => originalCoordinateSystem = value; }

        public byte[] Amplitude { get => amplitude; set => amplitude = value; }

        public double[] Velocity { get => velocity; set => velocity = value; }

        public ushort Checksum { get => checksum; set => checksum = value; }

        public SensorData Sensors { get => sensors; set => sensors = value; }

        public double? GetVelocity(int beam, int cell)
        {
            if (velocity == null)
                return null;
            if (beam >= nBeams || beam < 0)
                return null;
            if (nCells < cell || cell == -1)
                return null;
            // For example, with NCells 20, beam 1 and cell 5 read index 25. The arrays must hold
            // at least NBeams * NCells entries.
            return velocity[beam * nCells + cell];
        }

        public byte? GetAmplitude(int beam, int cell)
        {
            if (amplitude == null)
                return null;
            if (beam >= nBeams || beam < 0)
                return null;
            if (nCells < cell)
                return null;
            return amplitude[beam * nCells + cell];
        }
        public struct ENU
        {
            public double east;
            public double north;
            public double up;
        }

        public struct XYZ
        {
            public double x;
            public double y;
            public double z;
        }
    }

}
