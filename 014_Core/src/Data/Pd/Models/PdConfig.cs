using System;
using System.Text;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// The configuration of a Paradopp instrument, as its three configuration chunks hold it:
    /// hardware (0x05, 48 bytes), head (0x04, 224 bytes) and user (0x00, 512 bytes). Each chunk starts with
    /// the 0xA5 sync, its id and its size in 16 bit words, and ends with the Calsatra checksum; values are
    /// little-endian. A file starts with the three chunks in that order (784 bytes).
    /// </summary>
    public class PdConfig
    {
        /// <summary>
        /// Chunk sizes in bytes, including the 4 byte header and the 2 byte checksum. The header's
        /// size field holds half of these, for example 24 for the hardware chunk.
        /// </summary>
        public const int HardwareConfigSize = 48;
        public const int HeadConfigSize = 224;
        public const int UserConfigSize = 512;

        // hardware configuration
        private const int HwSerialNo = 4;           // char[14]
        /// <summary>
        /// Offsets count from the start of their chunk, header included, so the first field sits at
        /// byte 4.
        /// </summary>
        private const int HwFrequency = 20;         // kHz

        // head configuration
        private const int HeadConfigBits = 4;       // bit 3: tilt sensor mounted down
        private const int HeadFrequency = 6;        // kHz
        private const int HeadSerialNo = 10;        // char[12]
        /// <summary>
        /// For 4 beams the matrix occupies head bytes 30 to 61 (16 values of 2 bytes).
        /// </summary>
        private const int HeadSystem = 22;          // char[176], beam to XYZ matrix (int16 / 4096) from its byte 8
        private const int HeadNBeams = 220;

        // user configuration
        private const int UserT1 = 4;               // transmit pulse length (counts)
        private const int UserT2 = 6;               // blanking distance (counts)
        private const int UserAvgInterval = 16;     // s
        private const int UserNBeams = 18;
        private const int UserCoordSystem = 32;     // 0 ENU, 1 XYZ, 2 BEAM
        private const int UserNBins = 34;
        private const int UserBinLength = 36;       // counts
        private const int UserMeasInterval = 38;    // s
        private const int UserDiagInterval = 54;    // uint32, s (wave burst interval)
        private const int UserMode = 58;            // bit 1: wave (diagnostics) measurements enabled
        private const int UserAnaInAddr = 70;       // bits 0/1: analog 1/2 with the profiles, bits 2/3: with the waves
        private const int UserSalinity = 74;        // 0.1 PSU
        private const int UserWaveMode = 436;       // bit 0: wave sampling rate 2 Hz (else 1 Hz)
        private const int UserWaveNSamp = 446;
        private const int UserTiLag2 = 462;         // lag-2 time, set by the HR firmware

        /// <summary>
        /// Cosine of the beam angle projects along-beam distances to the vertical: cos 25° ≈ 0.906.
        /// </summary>
        private const double BeamAngle = 25.0 * Math.PI / 180.0;
        private const double MatrixScale = 4096.0;

        private byte[] hardwareConfig;
        private byte[] headConfig;
        private byte[] userConfig;

        /// <summary>
        /// Empty configuration: three zero-filled chunks with their sync, id, size and checksum.
        /// </summary>
        public PdConfig()
        {
            hardwareConfig = NewChunk(PdDataTypes.HardwareConfig, HardwareConfigSize);
            headConfig = NewChunk(PdDataTypes.HeadConfig, HeadConfigSize);
            userConfig = NewChunk(PdDataTypes.UserConfig, UserConfigSize);
        }

        /// <summary>
        /// Configuration from the first 784 bytes of a file: hardware, head and user chunk in that order.
        /// </summary>
        public PdConfig(byte[] data)
        {
            // Only the first 784 bytes are used, and longer input is accepted. Nothing is
            // validated here; call IsValid.
            if (data == null || data.Length < HardwareConfigSize + HeadConfigSize + UserConfigSize)
                throw new ArgumentException("A Pd configuration needs " + (HardwareConfigSize + HeadConfigSize + UserConfigSize) + " bytes.", "data");

            hardwareConfig = Slice(data, 0, HardwareConfigSize);
            headConfig = Slice(data, HardwareConfigSize, HeadConfigSize);
            userConfig = Slice(data, HardwareConfigSize + HeadConfigSize, UserConfigSize);
        }

        /// <summary>
        /// True when the three chunks have their sync, id, size and a matching checksum.
        /// </summary>
        public bool IsValid()
        {
            return IsValidChunk(hardwareConfig, PdDataTypes.HardwareConfig, HardwareConfigSize) &&
                   IsValidChunk(headConfig, PdDataTypes.HeadConfig, HeadConfigSize) &&
                   IsValidChunk(userConfig, PdDataTypes.UserConfig, UserConfigSize);
        }

        /// <summary>
        /// Setters copy the first chunk-size bytes, so later changes to the caller's array have no
        /// effect. The checksum is not recomputed until Update.
        /// </summary>
        public void SetHardwareConfig(byte[] data) { hardwareConfig = Slice(data, 0, HardwareConfigSize); }

        public void SetHeadConfig(byte[] data) { headConfig = Slice(data, 0, HeadConfigSize); }

        public void SetUserConfig(byte[] data) { userConfig = Slice(data, 0, UserConfigSize); }

        /// <summary>
        /// Getters return the stored array, not a copy. Writing to it changes this configuration.
        /// </summary>
        public byte[] GetHardwareConfig() { return hardwareConfig; }

        public byte[] GetHeadConfig() { return headConfig; }

        public byte[] GetUserConfig() { return userConfig; }

        public string GetBoardId() { return GetString(hardwareConfig, HwSerialNo, 14); }

        public string GetHeadId() { return GetString(headConfig, HeadSerialNo, 12); }

        /// <summary>
        /// Acoustic frequency in Hz (the head's, else the hardware's).
        /// </summary>
        public int GetFrequency()
        {
            // A head frequency of 0 falls back to the hardware chunk, and the result is 0 when
            // both are 0. For example, 1000 kHz gives 1,000,000.
            var kHz = BitConverter.ToUInt16(headConfig, HeadFrequency);
            if (kHz == 0)
                kHz = BitConverter.ToUInt16(hardwareConfig, HwFrequency);
            return kHz * 1000;
        }

        /// <summary>
        /// Number of beams in use (user configuration, else the head's).
        /// </summary>
        public int GetNBeams()
        {
            int n = BitConverter.ToUInt16(userConfig, UserNBeams);
            return n != 0 ? n : BitConverter.ToUInt16(headConfig, HeadNBeams);
        }

        public int GetNCells() { return BitConverter.ToUInt16(userConfig, UserNBins); }

        public void SetNCells(int nCells) { PutUInt16(userConfig, UserNBins, nCells); }

        /// <summary>
        /// Beam to XYZ matrix, NBeams x NBeams row by row.
        /// </summary>
        public double[] GetBeamToXYZMatrix()
        {
            // The result has NBeams² values, so NBeams decides how far into the head chunk the
            // read goes.
            var n = GetNBeams();
            var m = new double[n * n];
            for (var i = 0; i < m.Length; i++)
                m[i] = BitConverter.ToInt16(headConfig, HeadSystem + 8 + i * 2) / MatrixScale;
            return m;
        }

        public int GetAverageInterval() { return BitConverter.ToUInt16(userConfig, UserAvgInterval); }

        public void SetAverageInterval(int seconds) { PutUInt16(userConfig, UserAvgInterval, seconds); }

        public int GetMeasurementInterval() { return BitConverter.ToUInt16(userConfig, UserMeasInterval); }

        public void SetMeasurementInterval(int seconds) { PutUInt16(userConfig, UserMeasInterval, seconds); }

        /// <summary>
        /// 0 ENU, 1 XYZ, 2 BEAM.
        /// </summary>
        public int GetCoordinateSystem() { return BitConverter.ToUInt16(userConfig, UserCoordSystem); }

        public void SetCoordinateSystem(int coordinateSystem) { PutUInt16(userConfig, UserCoordSystem, coordinateSystem); }

        /// <summary>
        /// Cell size in m: the bin length (counts / 256) times the distance of one count, along the vertical.
        /// </summary>
        public double GetCellSize()
        {
            // At 1000 kHz one count is 0.0135 m. A bin length of 5120 gives 5120 / 256 × 0.0135 =
            // 0.27 m along the beam, or ≈ 0.245 m vertically.
            return Math.Cos(BeamAngle) * BitConverter.ToUInt16(userConfig, UserBinLength) / 256.0 * MetersPerCount();
        }

        public void SetCellSize(float meters)
        {
            // Rounds to the nearest count. Results outside 0 to 65535 are clamped by PutUInt16.
            PutUInt16(userConfig, UserBinLength, (int)Math.Round(meters / (Math.Cos(BeamAngle) * MetersPerCount()) * 256.0));
        }

        /// <summary>
        /// Blanking distance in m, from the blanking counts less the transmit pulse, along the vertical.
        /// </summary>
        public double GetBlankingDistance()
        {
            var t1 = BitConverter.ToUInt16(userConfig, UserT1);
            var t2 = BitConverter.ToUInt16(userConfig, UserT2);
            // At 1000 kHz with t2 = 30 and t1 = 10: 0.405 − 0.12 = 0.285 m, or ≈ 0.258 m
            // vertically. This goes negative when the pulse term exceeds the blanking term.
            return Math.Cos(BeamAngle) * (MetersPerCount() * t2 - 12.0 * t1 / FrequencyKHz());
        }

        public void SetBlankingDistance(float meters)
        {
            var t1 = BitConverter.ToUInt16(userConfig, UserT1);
            // Uses the stored transmit pulse, so set T1 before the blanking distance.
            PutUInt16(userConfig, UserT2, (int)Math.Round((meters / Math.Cos(BeamAngle) + 12.0 * t1 / FrequencyKHz()) / MetersPerCount()));
        }

        /// <summary>
        /// Salinity in PSU.
        /// </summary>
        public double GetSalinity() { return BitConverter.ToUInt16(userConfig, UserSalinity) * 0.1; }

        /// <summary>
        /// 35.0 PSU is stored as 350.
        /// </summary>
        public void SetSalinity(float salinity) { PutUInt16(userConfig, UserSalinity, (int)Math.Round(salinity * 10.0)); }

        /// <summary>
        /// Bit 0 analog input 1, bit 1 analog input 2, sampled with the profiles.
        /// </summary>
        public int GetEnabledAnalogsForProfile() { return BitConverter.ToUInt16(userConfig, UserAnaInAddr) & 0x03; }

        /// <summary>
        /// Bit 0 analog input 1, bit 1 analog input 2, sampled with the waves.
        /// </summary>
        public int GetEnabledAnalogsForWaves() { return (BitConverter.ToUInt16(userConfig, UserAnaInAddr) >> 2) & 0x03; }

        /// <summary>
        /// True when the tilt sensor is mounted up.
        /// </summary>
        public bool GetOrientationUp() { return (BitConverter.ToUInt16(headConfig, HeadConfigBits) & 0x08) == 0; }

        public bool IsWavesEnabled() { return (BitConverter.ToUInt16(userConfig, UserMode) & 0x02) != 0; }

        /// <summary>
        /// Seconds between wave bursts.
        /// </summary>
        public int GetWaveInterval() { return (int)BitConverter.ToUInt32(userConfig, UserDiagInterval); }

        public int GetWaveSamples() { return BitConverter.ToUInt16(userConfig, UserWaveNSamp); }

        /// <summary>
        /// Wave sampling rate in Hz.
        /// </summary>
        public int GetWaveFrequency() { return (BitConverter.ToUInt16(userConfig, UserWaveMode) & 0x01) != 0 ? 2 : 1; }

        /// <summary>
        /// True for the HR firmware, which sets the lag-2 time.
        /// </summary>
        public bool IsHrFW() { return BitConverter.ToUInt16(userConfig, UserTiLag2) != 0; }

        /// <summary>
        /// True when the first cell starts at the transducer (no blanking).
        /// </summary>
        public bool IsZCell() { return BitConverter.ToUInt16(userConfig, UserT2) == 0; }

        /// <summary>
        /// True for an AD2CP head (more than 3 beams) written as Pd chunks.
        /// </summary>
        public bool IsAD2CP() { return BitConverter.ToUInt16(headConfig, HeadNBeams) > 3; }

        /// <summary>
        /// Writes the checksums of the three chunks after the setters; false when a chunk is not valid.
        /// </summary>
        public bool Update()
        {
            // Each checksum covers every byte before it, so this must run after all setters.
            // IsValid also rejects chunks replaced through the Set methods with a wrong sync, id
            // or size.
            PutChecksum(hardwareConfig);
            PutChecksum(headConfig);
            PutChecksum(userConfig);
            return IsValid();
        }

        private double FrequencyKHz()
        {
            // Throws on a configuration with no frequency, such as one from the parameterless
            // constructor. The cell size and blanking getters and setters therefore throw too.
            var kHz = GetFrequency() / 1000.0;
            if (kHz <= 0)
                throw new InvalidOperationException("The head configuration holds no frequency.");
            return kHz;
        }

        // distance of one count in m
        private double MetersPerCount()
        {
            // At 1000 kHz this is 0.0135 m.
            return 13.5 / FrequencyKHz();
        }

        private static byte[] NewChunk(PdDataTypes type, int size)
        {
            var chunk = new byte[size];
            // Every new chunk is valid on its own, because its checksum is written at once.
            chunk[0] = Helper.BlockSyncId;
            chunk[1] = (byte)type;
            PutUInt16(chunk, 2, size / 2);
            PutChecksum(chunk);
            return chunk;
        }

        private static bool IsValidChunk(byte[] chunk, PdDataTypes type, int size)
        {
            // The null and length checks come first, so the later reads stay in range. The size
            // field is in 16 bit words.
            return chunk != null && chunk.Length == size && chunk[0] == Helper.BlockSyncId && chunk[1] == (byte)type &&
                   BitConverter.ToUInt16(chunk, 2) * 2 == size &&
                   BitConverter.ToUInt16(chunk, size - 2) == CalsatraChecksum.CalculateCalsatraChecksum(chunk, 0, size - 2);
        }

        private static void PutChecksum(byte[] chunk)
        {
            // A null checksum result writes 0.
            PutUInt16(chunk, chunk.Length - 2, CalsatraChecksum.CalculateCalsatraChecksum(chunk, 0, chunk.Length - 2).GetValueOrDefault());
        }

        private static void PutUInt16(byte[] data, int offset, int value)
        {
            // Clamps instead of wrapping, so 70000 becomes 65535 and −1 becomes 0. The low byte is
            // written first (little-endian).
            var v = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, value));
            data[offset] = (byte)(v & 0xFF);
            data[offset + 1] = (byte)(v >> 8);
        }

        private static string GetString(byte[] data, int offset, int length)
        {
            // Trailing NULs and spaces are trimmed, but embedded ones are kept. Non-ASCII bytes
            // decode as '?'.
            return Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0', ' ');
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            // Copies the bytes, so each chunk owns its buffer.
            if (data == null || data.Length < offset + length)
                throw new ArgumentException("A Pd configuration chunk needs " + length + " bytes.", "data");
            var chunk = new byte[length];
            Array.Copy(data, offset, chunk, 0, length);
            return chunk;
        }
    }
}
