using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Calsatra.Core.Common;
using System.Linq;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class BottomTrackData.
    /// </summary>
    [XmlType(TypeName = "data_bottomtrack")]
    public class BottomTrackData : BaseData
    {
        /// <summary>
        /// Backing field for BeamToChannelMapping. It stays null until it is set or first read.
        /// </summary>
        private int[] beamToChannelMapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="BottomTrackData"/> class.
        /// </summary>
        public BottomTrackData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BottomTrackData"/> class.
        /// </summary>
        /// <param name="nBeams">The n beams.</param>
        public BottomTrackData(int nBeams)
        {
            // NBeams must be set before InitBeams, because every array is sized from it.
            NBeams = nBeams;
            // Allocates the blanking, velocity, distance, figure-of-merit and DVL arrays. The
            // mapping, window, amplitude, correlation and aux arrays stay null here.
            InitBeams(true, true, true, true, true, false, false, false, false);
        }

        /// <summary>
        /// Inits the beams.
        /// </summary>
        /// <param name="vel">if set to <c>true</c> [vel].</param>
        /// <param name="dist">if set to <c>true</c> [dist].</param>
        /// <param name="fom">if set to <c>true</c> [fom].</param>
        /// <param name="dvl">if set to <c>true</c> [dvl].</param>
        /// <param name="map">if set to <c>true</c> [map].</param>
        /// <param name="window">if set to <c>true</c> [window].</param>
        /// <param name="amp">if set to <c>true</c> [amp].</param>
        /// <param name="corr">if set to <c>true</c> [corr].</param>
        /// <param name="aux">if set to <c>true</c> [aux].</param>
        public void InitBeams(bool vel, bool dist, bool fom, bool dvl = false, bool map = false, bool window = false, bool amp = false, bool corr = false, bool aux = false)
        {
            // Blanking is reallocated on every call regardless of flags, which drops its earlier
            // values. Arrays whose flag is false keep whatever they held before.
            Blanking = new float?[NBeams];
            if (vel)
            {
                Velocity = new float?[NBeams];
            }
            if (dist)
            {
                DistBeam = new float?[NBeams];
            }
            if (fom)
            {
                FomBeam = new float?[NBeams];
            }
            if (dvl)
            {
                TimeDiff1Beam = new float?[NBeams];
                TimeDiff2Beam = new float?[NBeams];
                TimeVelEstBeam = new float?[NBeams];
                VelXyz = new float?[NBeams];
                FomXyz = new float?[NBeams];
                TimeDiff1Xyz = new float?[NBeams];
                TimeDiff2Xyz = new float?[NBeams];
                TimeVelEstXyz = new float?[NBeams];
            }
            if (map)
            {
                // Without the map flag, the getter still builds the default mapping lazily on
                // first read.
                GenDefaultBeamToChannelMapping();
            }
            if (window)
            {
                WindowStart = new float?[NBeams];
                WindowEnd = new float?[NBeams];
                WindowCandidates = new int[NBeams];
                WindowXmitPulse = new float?[NBeams];
                WindowLengthScore = new float?[NBeams];
                WindowDistanceScore = new float?[NBeams];
                WindowCorrelationScore = new float?[NBeams];
                WindowTotalScore = new float?[NBeams];
            }
            if (corr)
            {
                // Amplitude and correlation hold NBeams * NCells bytes, so NCells must be set
                // first. 4 beams and 20 cells give 80 bytes; with NCells 0 the arrays are empty.
                Correlation = new byte[NBeams * NCells];
            }
            if (amp)
            {
                Amplitude = new byte[NBeams * NCells];
            }
            if (aux)
            {
                NoiseFloor = new float?[NBeams];
                FilteredDepth = new float?[NBeams];
                FilteredVelocity = new float?[NBeams];
                DetectionBits = new UInt16?[NBeams];
                WaterTrackVelocity = new float?[NBeams];
                TransducerDiameter = new float?[NBeams];
                CorrectionFactor = new float?[NBeams];
                ConfidenceValue = new float?[NBeams];
                D0 = new float?[NBeams];
                PredictionError = new float?[NBeams];
                Ssm = new float?[NBeams];
            }
        }

        /// <summary>
        /// Gens the default beam to channel mapping.
        /// </summary>
        private void GenDefaultBeamToChannelMapping()
        {
            // Builds the identity mapping, where beam i uses channel i. The counter is a byte, so
            // NBeams must stay below 256 for the loop to end.
            this.BeamToChannelMapping = new int[this.NBeams];
            for (byte i = 0; i < this.NBeams; i++)
            {
                this.BeamToChannelMapping[i] = i;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [Unit("Date and time")]
        [Description("Timestamp")]
        public DateTime Timestamp
        { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        [Description("Instrument error flag")]
        public InstrumentError Error
        { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [Description("Instrument status flags")]
        public InstrumentStatus Status
        { get; set; }

        /// <summary>
        /// Gets or sets the dvl status.
        /// </summary>
        /// <value>The dvl status.</value>
        [Description("DVL status flags")]
        public DvlStatus DvlStatus
        { get; set; }

        /// <summary>
        /// Gets or sets the n beams.
        /// </summary>
        /// <value>The n beams.</value>
        [Description("Number of beams")]
        public int NBeams
        { get; set; }

        /// <summary>
        /// Gets or sets the n cells.
        /// </summary>
        /// <value>The n cells.</value>
        [Description("Number of cells")]
        public int NCells
        { get; set; }

        /// <summary>
        /// Gets or sets the coordinate system.
        /// </summary>
        /// <value>The coordinate system.</value>
        [Description("Coordinate system")]
        public CoordinateSystem OriginalCoordinateSystem
        { get; set; }

        /// <summary>
        /// Gets or sets the transmit energy.
        /// </summary>
        /// <value>The transmit energy.</value>
        [Unit("dB")]
        [Description("Transmit energy")]
        public Single? TransmitEnergy
        { get; set; }

        /// <summary>
        /// Gets or sets the battery.
        /// </summary>
        /// <value>The battery.</value>
        [Unit("V")]
        [Description("Battery")]
        public Single? Battery
        { get; set; }

        /// <summary>
        /// Gets or sets the sound speed.
        /// </summary>
        /// <value>The sound speed.</value>
        [Unit("m/s")]
        [Description("SoundSpeed")]
        public Single? SoundSpeed
        { get; set; }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>The heading.</value>
        [Unit("deg")]
        [Description("Heading")]
        public Single? Heading
        { get; set; }

        /// <summary>
        /// Gets or sets the pitch.
        /// </summary>
        /// <value>The pitch.</value>
        [Unit("deg")]
        [Description("Pitch")]
        public Single? Pitch
        { get; set; }

        /// <summary>
        /// Gets or sets the roll.
        /// </summary>
        /// <value>The roll.</value>
        [Unit("deg")]
        [Description("Roll")]
        public Single? Roll
        { get; set; }

        /// <summary>
        /// Gets or sets the pressure.
        /// </summary>
        /// <value>The pressure.</value>
        [Unit("dbar")]
        [Description("Pressure")]
        public Single? Pressure
        { get; set; }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>The temperature.</value>
        [Unit("celsius")]
        [Description("Temperature")]
        public Single? Temperature
        { get; set; }

        /// <summary>
        /// Gets or sets the pressure sensor temperature.
        /// </summary>
        /// <value>The pressure sensor temperature.</value>
        [Unit("celsius")]
        [Description("Pressure sensor temperature")]
        public Single? PressureSensorTemperature
        { get; set; }

        /// <summary>
        /// Gets or sets the RTC temperature.
        /// </summary>
        /// <value>The RTC temperature.</value>
        [Unit("celsius")]
        [Description("RTC temperature")]
        public Single? RTCTemperature
        { get; set; }

        /// <summary>
        /// Gets or sets the magnetometer temperature.
        /// </summary>
        /// <value>The magnetometer temperature.</value>
        [Unit("celsius")]
        [Description("Magnetometer temperature")]
        public Single? MagnetometerTemperature
        { get; set; }

        /// <summary>
        /// Gets or sets the acceleration.
        /// </summary>
        /// <value>The acceleration.</value>
        [Description("Accelerometer")]
        public DataVector<Single> Acceleration
        { get; set; }

        /// <summary>
        /// Gets or sets the magnetic flux.
        /// </summary>
        /// <value>The magnetic flux.</value>
        [Description("Magnetometer")]
        public DataVector<Single> MagneticFlux
        { get; set; }

        /// <summary>
        /// Gets or sets the velocity range.
        /// </summary>
        /// <value>The velocity range.</value>
        [Unit("m/s")]
        [Description("Velocity range")]
        public Single? VelocityRange
        { get; set; }

        /// <summary>
        /// Gets or sets the ambiguity velocity.
        /// </summary>
        /// <value>The ambiguity velocity.</value>
        [Unit("m/s")]
        [Description("Ambiguity velocity")]
        public Single AmbiguityVelocity
        { get; set; }

        /// <summary>
        /// Gets or sets the ensemble counter.
        /// </summary>
        /// <value>The ensemble counter.</value>
        [Description("Ensemble counter")]
        public UInt32 EnsembleCounter
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs rot matrix.
        /// </summary>
        /// <value>The ahrs rot matrix.</value>
        [Description("AHRS Rotation Matrix")]
        public DataVector<Single> AhrsRotMatrix
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs quaternion w.
        /// </summary>
        /// <value>The ahrs quaternion w.</value>
        [Description("AHRS Quaternion W")]
        public Single? AhrsQuaternionW
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs quaternion x.
        /// </summary>
        /// <value>The ahrs quaternion x.</value>
        [Description("AHRS Quaternion X")]
        public Single? AhrsQuaternionX
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs quaternion y.
        /// </summary>
        /// <value>The ahrs quaternion y.</value>
        [Description("AHRS Quaternion Y")]
        public Single? AhrsQuaternionY
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs quaternion z.
        /// </summary>
        /// <value>The ahrs quaternion z.</value>
        [Description("AHRS Quaternion Z")]
        public Single? AhrsQuaternionZ
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs gyro x.
        /// </summary>
        /// <value>The ahrs gyro x.</value>
        [Unit("deg/sec")]
        [Description("AHRS Gyro X")]
        public Single? AhrsGyroX
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs gyro y.
        /// </summary>
        /// <value>The ahrs gyro y.</value>
        [Unit("deg/sec")]
        [Description("AHRS Gyro Y")]
        public Single? AhrsGyroY
        { get; set; }

        /// <summary>
        /// Gets or sets the ahrs gyro z.
        /// </summary>
        /// <value>The ahrs gyro z.</value>
        [Unit("deg/sec")]
        [Description("AHRS Gyro Z")]
        public Single? AhrsGyroZ
        { get; set; }

        /// <summary>
        /// Gets or sets the blanking.
        /// </summary>
        /// <value>The blanking.</value>
        [Unit("m")]
        [Description("Blanking Beam")]
        public Single?[] Blanking
        { get; set; }

        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        /// <value>The velocity.</value>
        [Unit("m/s")]
        [Description("Velocity Beam")]
        public Single?[] Velocity
        { get; set; }

        /// <summary>
        /// Gets or sets the dist beam.
        /// </summary>
        /// <value>The dist beam.</value>
        [Unit("m")]
        [Description("Distance Beam")]
        public Single?[] DistBeam
        { get; set; }

        /// <summary>
        /// Gets or sets the fom beam.
        /// </summary>
        /// <value>The fom beam.</value>
        [Description("Figure of Merit Beam")]
        public Single?[] FomBeam
        { get; set; }

        /// <summary>
        /// Gets or sets the window start.
        /// </summary>
        /// <value>The window start.</value>
        [Description("Window Start")]
        public Single?[] WindowStart
        { get; set; }

        /// <summary>
        /// Gets or sets the window end.
        /// </summary>
        /// <value>The window end.</value>
        [Description("Window End")]
        public Single?[] WindowEnd
        { get; set; }

        /// <summary>
        /// Gets or sets the window candidates.
        /// </summary>
        /// <value>The window candidates.</value>
        [Description("Window Candidates")]
        public int[] WindowCandidates
        { get; set; }

        /// <summary>
        /// Gets or sets the window xmit pulse.
        /// </summary>
        /// <value>The window xmit pulse.</value>
        [Description("Window Xmit Pulse")]
        public Single?[] WindowXmitPulse
        { get; set; }

        /// <summary>
        /// Gets or sets the window length score.
        /// </summary>
        /// <value>The window length score.</value>
        [Description("Window Length Score")]
        public Single?[] WindowLengthScore
        { get; set; }

        /// <summary>
        /// Gets or sets the window distance score.
        /// </summary>
        /// <value>The window distance score.</value>
        [Description("Window Distance Score")]
        public Single?[] WindowDistanceScore
        { get; set; }

        /// <summary>
        /// Gets or sets the window correlation score.
        /// </summary>
        /// <value>The window correlation score.</value>
        [Description("Window Correlation Score")]
        public Single?[] WindowCorrelationScore
        { get; set; }

        /// <summary>
        /// Gets or sets the window total score.
        /// </summary>
        /// <value>The window total score.</value>
        [Description("Window Total  Score")]
        public Single?[] WindowTotalScore
        { get; set; }

        /// <summary>
        /// Gets or sets the noise floor.
        /// </summary>
        /// <value>The noise floor.</value>
        [Description("Noise Floor")]
        public Single?[] NoiseFloor
        { get; set; }

        /// <summary>
        /// Gets or sets the filtered depth.
        /// </summary>
        /// <value>The filtered depth.</value>
        [Description("Filtered Depth")]
        public Single?[] FilteredDepth
        { get; set; }

        /// <summary>
        /// Gets or sets the filtered velocity.
        /// </summary>
        /// <value>The filtered velocity.</value>
        [Description("Filtered Velocity")]
        public Single?[] FilteredVelocity
        { get; set; }

        /// <summary>
        /// Gets or sets the detection bits.
        /// </summary>
        /// <value>The detection bits.</value>
        [Description("Detection Bits")]
        public UInt16?[] DetectionBits
        { get; set; }

        /// <summary>
        /// Gets or sets the water track velocity.
        /// </summary>
        /// <value>The water track velocity.</value>
        [Description("Water Track Velocity")]
        public Single?[] WaterTrackVelocity
        { get; set; }

        /// <summary>
        /// Gets or sets the absorption coefficient.
        /// </summary>
        /// <value>The absorption coefficient.</value>
        [Description("Absorption Coefficient")]
        public Single? AbsorptionCoefficient
        { get; set; }

        /// <summary>
        /// Gets or sets the transducer diameter.
        /// </summary>
        /// <value>The transducer diameter.</value>
        [Description("Transducer Diameter")]
        public Single?[] TransducerDiameter
        { get; set; }

        /// <summary>
        /// Gets or sets the correction factor.
        /// </summary>
        /// <value>The correction factor.</value>
        [Description("Correction Factor")]
        public Single?[] CorrectionFactor
        { get; set; }

        /// <summary>
        /// Gets or sets the ptpoffset from master.
        /// </summary>
        /// <value>The ptpoffset from master.</value>
        [Description("PTPoffsetFromMaster")]
        public Single? PTPoffsetFromMaster
        { get; set; }

        /// <summary>
        /// Gets or sets the confidence value.
        /// </summary>
        /// <value>The confidence value.</value>
        [Description("Confidence Value")]
        public Single?[] ConfidenceValue
        { get; set; }

        /// <summary>
        /// Gets or sets the d0.
        /// </summary>
        /// <value>The d0.</value>
        [Description("D0")]
        public Single?[] D0
        { get; set; }

        /// <summary>
        /// Gets or sets the prediction error.
        /// </summary>
        /// <value>The prediction error.</value>
        [Description("Prediction Error")]
        public Single?[] PredictionError
        { get; set; }

        /// <summary>
        /// Gets or sets the ssm.
        /// </summary>
        /// <value>The ssm.</value>
        [Description("S_sm")]
        public Single?[] Ssm
        { get; set; }

        /// <summary>
        /// Gets or sets the correlation.
        /// </summary>
        /// <value>The correlation.</value>
        [Unit("%")]
        [Description("Correlation")]
        public byte[] Correlation
        { get; set; }

        /// <summary>
        /// Gets or sets the amplitude.
        /// </summary>
        /// <value>The amplitude.</value>
        [Unit("dB")]
        [Description("Amplitude")]
        public byte[] Amplitude
        { get; set; }

        /// <summary>
        /// Gets or sets the time diff_1 beam.
        /// </summary>
        /// <value>The time diff_1 beam.</value>
        [Unit("s")]
        [Description("Time diff 1 Beam")]
        public Single?[] TimeDiff1Beam
        { get; set; }

        /// <summary>
        /// Gets or sets the time diff_2 beam.
        /// </summary>
        /// <value>The time diff_2 beam.</value>
        [Unit("s")]
        [Description("Time diff 2 Beam")]
        public Single?[] TimeDiff2Beam
        { get; set; }

        /// <summary>
        /// Gets or sets the time vel est beam.
        /// </summary>
        /// <value>The time vel est beam.</value>
        [Unit("s")]
        [Description("Velocity estimate duration Beam")]
        public Single?[] TimeVelEstBeam
        { get; set; }

        /// <summary>
        /// Gets or sets the vel XYZ.
        /// </summary>
        /// <value>The vel XYZ.</value>
        [Unit("m/s")]
        [Description("Velocity XYZ")]
        public Single?[] VelXyz
        { get; set; }

        /// <summary>
        /// Gets or sets the fom XYZ.
        /// </summary>
        /// <value>The fom XYZ.</value>
        [Description("Figure of Merit XYZ")]
        public Single?[] FomXyz
        { get; set; }

        /// <summary>
        /// Gets or sets the time diff_1 XYZ.
        /// </summary>
        /// <value>The time diff_1 XYZ.</value>
        [Unit("s")]
        [Description("Time diff 1 XYZ")]
        public Single?[] TimeDiff1Xyz
        { get; set; }

        /// <summary>
        /// Gets or sets the time diff_2 XYZ.
        /// </summary>
        /// <value>The time diff_2 XYZ.</value>
        [Unit("s")]
        [Description("Time diff 2 XYZ")]
        public Single?[] TimeDiff2Xyz
        { get; set; }

        /// <summary>
        /// Gets or sets the time vel est XYZ.
        /// </summary>
        /// <value>The time vel est XYZ.</value>
        [Unit("s")]
        [Description("Velocity estimate duration XYZ")]
        public Single?[] TimeVelEstXyz
        { get; set; }

        /// <summary>
        /// Gets or sets the beam to channel mapping.
        /// </summary>
        /// <value>The beam to channel mapping.</value>
        [Description("Beam to channel mapping")]
        public int[] BeamToChannelMapping
        {
            get
            {
                // Fills in the identity mapping on first read, sized from NBeams at that moment.
                // Assigning null brings back the default on the next read.
                if (beamToChannelMapping == null)
                {
                    this.GenDefaultBeamToChannelMapping();
                }
                return beamToChannelMapping;
            }
            set
            {
                beamToChannelMapping = value;
            }
        }

        /// <summary>
        /// Gets the amplitude.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] GetAmplitude(int dataSet)
        {
            // Amplitude is stored one data set after another, NCells bytes each, so set 2 with 20
            // cells copies indices 40 to 59. With NBeams * NCells entries, dataSet must be below
            // NBeams.
            var ampInBeamDirection = new byte[this.NCells];
            for(int bin = 0; bin < this.NCells; bin++)
            {
                ampInBeamDirection[bin] = this.Amplitude[dataSet * this.NCells + bin];
            }
            return ampInBeamDirection;
        }

        /// <summary>
        /// Gets the correlation.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] GetCorrelation(int dataSet)
        {
            // Same layout as GetAmplitude, but reading Correlation.
            var corrInBeamDirection = new byte[this.NCells];
            for (int bin = 0; bin < this.NCells; bin++)
            {
                corrInBeamDirection[bin] = this.Correlation[dataSet * this.NCells + bin];
            }
            return corrInBeamDirection;
        }

        public override object Clone()
        {
            // MemberwiseClone shares every array with the original, so each non-null array is
            // cloned to give the copy its own; null arrays stay null. The elements are value
            // types, so Array.Clone copies their values fully.
            var clone = (BottomTrackData)this.MemberwiseClone();
            if (this.Blanking != null) clone.Blanking = (Single?[])this.Blanking.Clone();
            if (this.Velocity != null) clone.Velocity = (Single?[])this.Velocity.Clone();
            if (this.DistBeam != null) clone.DistBeam = (Single?[])this.DistBeam.Clone();
            if (this.FomBeam != null) clone.FomBeam = (Single?[])this.FomBeam.Clone();
            if (this.WindowStart != null) clone.WindowStart = (Single?[])this.WindowStart.Clone();
            if (this.WindowEnd != null) clone.WindowEnd = (Single?[])this.WindowEnd.Clone();
            if (this.WindowCandidates != null) clone.WindowCandidates = (int[])this.WindowCandidates.Clone();
            if (this.WindowXmitPulse != null) clone.WindowXmitPulse = (Single?[])this.WindowXmitPulse.Clone();
            if (this.WindowLengthScore != null) clone.WindowLengthScore = (Single?[])this.WindowLengthScore.Clone();
            if (this.WindowDistanceScore != null) clone.WindowDistanceScore = (Single?[])this.WindowDistanceScore.Clone();
            if (this.WindowCorrelationScore != null) clone.WindowCorrelationScore = (Single?[])this.WindowCorrelationScore.Clone();
            if (this.WindowTotalScore != null) clone.WindowTotalScore = (Single?[])this.WindowTotalScore.Clone();
            if (this.NoiseFloor != null) clone.NoiseFloor = (Single?[])this.NoiseFloor.Clone();
            if (this.FilteredDepth != null) clone.FilteredDepth = (Single?[])this.FilteredDepth.Clone();
            if (this.FilteredVelocity != null) clone.FilteredVelocity = (Single?[])this.FilteredVelocity.Clone();
            if (this.DetectionBits != null) clone.DetectionBits = (UInt16?[])this.DetectionBits.Clone();
            if (this.WaterTrackVelocity != null) clone.WaterTrackVelocity = (Single?[])this.WaterTrackVelocity.Clone();
            if (this.TransducerDiameter != null) clone.TransducerDiameter = (Single?[])this.TransducerDiameter.Clone();
            if (this.CorrectionFactor != null) clone.CorrectionFactor = (Single?[])this.CorrectionFactor.Clone();
            if (this.ConfidenceValue != null) clone.ConfidenceValue = (Single?[])this.ConfidenceValue.Clone();
            if (this.D0 != null) clone.D0 = (Single?[])this.D0.Clone();
            if (this.PredictionError != null) clone.PredictionError = (Single?[])this.PredictionError.Clone();
            if (this.Ssm != null) clone.Ssm = (Single?[])this.Ssm.Clone();
            if (this.Correlation != null) clone.Correlation = (byte[])this.Correlation.Clone();
            if (this.Amplitude != null) clone.Amplitude = (byte[])this.Amplitude.Clone();
            if (this.TimeDiff1Beam != null) clone.TimeDiff1Beam = (Single?[])this.TimeDiff1Beam.Clone();
            if (this.TimeDiff2Beam != null) clone.TimeDiff2Beam = (Single?[])this.TimeDiff2Beam.Clone();
            if (this.TimeVelEstBeam != null) clone.TimeVelEstBeam = (Single?[])this.TimeVelEstBeam.Clone();
            if (this.VelXyz != null) clone.VelXyz = (Single?[])this.VelXyz.Clone();
            if (this.FomXyz != null) clone.FomXyz = (Single?[])this.FomXyz.Clone();
            if (this.TimeDiff1Xyz != null) clone.TimeDiff1Xyz = (Single?[])this.TimeDiff1Xyz.Clone();
            if (this.TimeDiff2Xyz != null) clone.TimeDiff2Xyz = (Single?[])this.TimeDiff2Xyz.Clone();
            if (this.TimeVelEstXyz != null) clone.TimeVelEstXyz = (Single?[])this.TimeVelEstXyz.Clone();
            // The vector members get new DataVector instances built from the source's Data.
            if (this.Acceleration != null) clone.Acceleration = new DataVector<float>(this.Acceleration.Data);
            if (this.MagneticFlux != null) clone.MagneticFlux = new DataVector<float>(this.MagneticFlux.Data);
            // The beam-to-channel mapping array is not cloned here, so the original and the copy
            // share it.
            return clone;
        }
    }
}
