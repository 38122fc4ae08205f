using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>ProfileData</c> Represent profile data.
    /// </summary>
    [XmlType(TypeName = "data_profile")]
    public class ProfileData : BaseData
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProfileData()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProfileData(int nBeams, int nCells)
        {
            NBeams = nBeams;
            NCells = nCells;

            // NBeams and NCells must be set first, because every array size in InitBeamCell is
            // derived from them.
            InitBeamCell( true,true,true,true,true,true,true,true,true);
        }



        /// <summary>
        /// Each true flag allocates a new zeroed array, dropping any earlier contents. A false flag
        /// leaves that member as it was, which may be null or sized for older dimensions.
        /// </summary>
        public void InitBeamCell( bool vel, bool amp, bool corr, bool pctgood,
            bool stddev, bool echo, bool spectrum , bool map, bool qualification)
        {
            // Correlation, Amplitude and Velocity hold every beam: NBeams * NCells entries, for
            // example 4 * 20 = 80.
            if(corr) Correlation = new byte[NBeams * NCells];
            if(amp) Amplitude = new byte[NBeams * NCells];
            if(vel) Velocity = new float[NBeams * NCells];
            // PercentGood, StdDev, Qualification and Echo hold one value per cell only, with no
            // beam dimension.
            if(pctgood) PercentGood = new byte[NCells ];
            if(stddev) StdDev = new float[ NCells ];
            if(qualification) Qualification = new UInt16[NCells];
            if(echo) Echo = new  float[ NCells ];

            // Spectrum samples use the same NBeams * NCells size as the per-beam arrays.
            if(spectrum) SpectrumRawSamples = new float[ NBeams * NCells ];
            // The mapping is regenerated from NBeams here. It also appears on first read of
            // BeamToChannelMapping even when this flag is false.
            if(map) GenDefaultBeamToChannelMapping();
        }

        private void GenDefaultBeamToChannelMapping()
        {
            BeamToChannelMapping = new int [NBeams];
            // This builds an identity mapping where beam i uses channel i. NBeams 4 gives {0, 1,
            // 2, 3}.
            for ( byte i = 0; i < NBeams; i++ )
            {
                BeamToChannelMapping[i] = i;
            }
        }

        /// <summary>
        /// Time stamp
        /// </summary>
        [Description("Time stamp")]
        public DateTime Timestamp
        { get; set; }

        /// <summary>
        /// Status flag.
        /// </summary>
        [Description("Instrument Status flags (See manual for details)")]
        public InstrumentStatus Status
        { get; set; }

        /// <summary>
        /// Error flag.
        /// </summary>
        [Description("Instrument Error flags (See manual for details)")]
        public InstrumentError Error
        { get; set; }

        /// <summary>
        /// Number of beams.
        /// </summary>
        [Description("Number of beams")]
        public int NBeams
        { get; set; }

        /// <summary>
        /// Number of cells.
        /// </summary>
        [Description("Number of cells")]
        public int NCells
        { get; set; }

        /// <summary>
        /// Original CoordinateSystem.
        /// </summary>
        [Description("Coordinate system")]
        public CoordinateSystem OriginalCoordinateSystem
        { get; set; }

        /// <summary>
        /// Zero cell.
        /// </summary>
        [Description("Zero cell")]
        public bool ZeroCell
        { get; set; }

        /// <summary>
        /// Cell size in m.
        /// </summary>
        [Unit("m")]
        [Description("Cell size")]
        public float CellSize
        { get; set; }

        /// <summary>
        /// Blanking distance in m.
        /// </summary>
        [Unit("m")]
        [Description("Blanking distance")]
        public float BlankingDistance
        { get; set; }

        /// <summary>
        /// Number of averaged pings.
        /// </summary>
        [Description("Number of averaged pings")]
        public UInt16 NumAvgPings
        { get; set; }

        /// <summary>
        /// Correlation in per cent.
        /// </summary>
        [Unit("%")]
        [Description("Correlation")]
        public byte[] Correlation
        { get; set; }

        /// <summary>
        /// Amplitude in db.
        /// </summary>
        [Unit("dB")]
        [Description("Amplitude")]
        public byte[] Amplitude
        { get; set; }

        /// <summary>
        /// Velocity in m/s.
        /// </summary>
        [Unit("m/s")]
        [Description("Velocity")]
        public float[] Velocity
        { get; set; }

        /// <summary>
        /// Percent Good.
        /// </summary>
        [Unit("%")]
        [Description("Percent Good (See manual for details)")]
        public byte[] PercentGood
        { get; set; }

        /// <summary>
        /// StdDev.
        /// </summary>
        [Description("Standard Deviation")]
        public float[] StdDev
        { get; set; }

        /// <summary>
        /// Qualification.
        /// </summary>
        [Description("Qualification (See manual for details)")]
        public UInt16[] Qualification
        { get; set; }

        /// <summary>
        /// Nominal Correlation.
        /// </summary>
        [Unit("%")]
        [Description("Nominal correlation")]
        public byte NominalCorrelation
        { get; set; }

        /// <summary>
        /// Ambiguity velocity in m/sec.
        /// </summary>
        [Unit("m/s")]
        [Description("Ambiguity velocity")]
        public float AmbiguityVelocity
        { get; set; }


        /// <summary>
        /// EchoSounder data.
        /// </summary>
        [Description("Echo Sounder")]
        public float[] Echo
        { get; set; }


        /// <summary>
        /// EchoSounder sampling frequency in kHz.
        /// </summary>
        [Unit("kHz")]
        [Description("EchoSounder frequency")]
        public float EchoSounderFrequency
        { get; set; }

        /// <summary>
        /// Ensemble counter.
        /// </summary>
        [Description("Ensemble counter")]
        public UInt32 EnsembleCounter
        { get; set; }

        /// <summary>
        /// Depth Average Speed in m/sec.
        /// </summary>
        [Unit("m/sec")]
        [Description("Depth Average Speed")]
        public Single? DepthAverageSpeed
        { get; set; }

        /// <summary>
        /// Depth Average Direction in degree.
        /// </summary>
        [Unit("deg")]
        [Description("Depth Average Direction")]
        public Single? DepthAverageDirection
        { get; set; }

        /// <summary>
        /// Altimeter distance leading edge in m.
        /// </summary>
        [Unit("m")]
        [Description("Altimeter distance leading edge")]
        public Single? AltimeterDistanceLE
        { get; set; }

        /// <summary>
        /// Altimeter quality leading edge.
        /// </summary>
        [Description("Altimeter quality leading edge")]
        public UInt16? AltimeterQualityLE
        { get; set; }

        /// <summary>
        /// Altimeter status.
        /// </summary>
        [Description("Altimeter status")]
        public UInt16? AltimeterStatus
        { get; set; }

        /// <summary>
        /// Altimeter distance AST in m.
        /// </summary>
        [Unit("m")]
        [Description("Altimeter distance AST")]
        public Single? AltimeterDistanceAST
        { get; set; }

        /// <summary>
        /// Altimeter quality AST.
        /// </summary>
        [Description("Altimeter quality AST")]
        public UInt16? AltimeterQualityAST
        { get; set; }

        /// <summary>
        /// Altimeter time offset AST in ms.
        /// </summary>
        [Unit("msec")]
        [Description("Altimeter time offset AST")]
        public Single? AltimeterTimeOffsetAST
        { get; set; }

        /// <summary>
        /// Altimeter pressure in dbar.
        /// </summary>
        [Unit("dbar")]
        [Description("Altimeter pressure")]
        public Single? AltimeterPressure
        { get; set; }

        /// <summary>
        /// Altimeter sample distance in mm.
        /// </summary>
        [Unit("mm")]
        [Description("Altimeter sample distance")]
        public Single? AltimeterSampleDistance
        { get; set; }

        /// <summary>
        /// Altimeter raw samples.
        /// </summary>
        [Unit("db")]
        [Description("Altimeter raw samples")]
        public Single?[] AltimeterRawSamples
        { get; set; }

        /// <summary>
        /// Beam to channel mapping
        /// </summary>
        private int[] beamToChannelMapping;

        /// <summary>
        /// Beam to channel mapping
        /// </summary>
        [Description("Beam to channel mapping")]
        public Int32[] BeamToChannelMapping
        {
            get
            {
                // The getter never returns null. A null mapping, including one set to null, is
                // rebuilt as identity from the current NBeams on the next read.
                if (beamToChannelMapping == null )
                {
                    GenDefaultBeamToChannelMapping();
                }
                return beamToChannelMapping;
            }
            // An assigned array is kept as given; its length is not checked against NBeams.
            set { beamToChannelMapping = value; }
        }

        /// <summary>
        /// Start frequency for spectrum data in Hz.
        /// </summary>
        [Unit("Hz")]
        [Description("Spectrum start frequency")]
        public Single? SpectrumFrequencyStart
        { get; set; }

        /// <summary>
        /// Frequency step for spectrum data in Hz.
        /// </summary>
        [Unit("Hz")]
        [Description("Spectrum frequency step")]
        public Single? SpectrumFrequencyStep
        { get; set; }

        /// <summary>
        /// Spectrum raw samples.
        /// </summary>
        [Unit("dB")]
        [Description("Spectrum raw samples")]
        public Single[] SpectrumRawSamples { get; set; }

        #region Methods

        /// <summary>
        /// Retrieve Velocity a given bin and output dataset (beam or cartesian).
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>Velocity</returns>
        public Single? GetVelocity(int dataSet, int cell)
        {
            if (Velocity == null) return null; 

            // Valid datasets are 0..NBeams-1. Negative or larger values give null.
            if (dataSet >= NBeams || dataSet < 0) return null;

            // ToBin turns the cell number into a zero-based array index. With ZeroCell false, cell
            // 1 maps to index 0 and cell 0 maps to -1, which the next check rejects.
            int bin = ToBin(cell);

            // A cell outside the profile gives null instead of an exception, as do a missing array
            // and a bad dataset.
            if (bin >= NCells || bin < 0) return null;

            // Per-beam arrays are laid out beam-major, at dataSet * NCells + bin. With NCells =
            // 20, dataSet 2 and bin 4, the index is 44.
            return Velocity[dataSet*NCells + bin];

        }

        /// <summary>
        /// Retrieve Amplitude at a given bin and output dataset (beam or cartesian).
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>Amplitude</returns>
        public Byte? GetAmplitude(int dataSet, int cell)
        {
            if (Amplitude == null) return null; 

            if (dataSet >= NBeams || dataSet < 0) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            return Amplitude[dataSet * NCells + bin];
        }

        /// <summary>
        /// Retrieve Correlation at a given bin and dataset (beam or cartesian).
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>Correlation</returns>
        public Byte? GetCorrelation(int dataSet, int cell)
        {
            if (Correlation == null) return null;  

            if (dataSet >= NBeams || dataSet < 0) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            return Correlation[dataSet * NCells + bin]; 
        }

        /// <summary>
        /// Retrieve Echo at a given cell.
        /// </summary>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>Echo</returns>
        public Single? GetEcho(int cell)
        {
            // Echo is indexed by cell alone, so no dataset argument is taken.
            if (Echo == null) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            return Echo[bin];
        }

        /// <summary>
        /// Retrieve PercentGood at a given cell.
        /// </summary>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>PercentGood</returns>
        public Byte? GetPercentGood(int cell)
        {
            if (PercentGood == null) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            return PercentGood[bin];
        }

        /// <summary>
        /// Retrieve SrdDev at a given cell.
        /// </summary>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>SrdDev</returns>
        public Single? GetStdDev(int cell)
        {
            if (StdDev == null) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            return StdDev[bin];
        }

        /// <summary>
        /// Retrieve Qualification at a given cell.
        /// </summary>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero.</param>
        /// <returns>Qualification</returns>
        public Single? GetQualification(int cell)
        {
            if (Qualification == null) return null;

            int bin = ToBin(cell);

            if (bin >= NCells || bin < 0) return null;

            // The stored value is UInt16; it is widened to Single to fit the nullable return type.
            return (Single)Qualification[bin];
        }


        /// <summary>
        /// Retrieve Velocity a given output dataset (beam or cartesian).<see cref="ProfileData"/>
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <returns>Velocity data for a given dataset</returns>
        public float[] GetVelocity(int dataSet)
        {
            // The result is always a new array of NCells values, so callers can change it freely.
            var velocity = new float[ NCells ];
            for(var i = 0; i < NCells; i++)
            {
               // There is no range or null check here, unlike the single-cell overload. Velocity
               // must be set, and dataSet must lie in 0..NBeams-1.
               velocity[i] = Velocity[dataSet * NCells + i];
            }
            return velocity;
        }

        /// <summary>
        /// Retrieve Amplitude at a given output dataset (beam or cartesian).
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <returns>Amplitude data for a given dataset</returns>
        public byte[] GetAmplitude(int dataSet)
        {
            var amplitude = new byte[NCells];
            for ( var i = 0; i < NCells; i++)
            {
                amplitude[i] = Amplitude[dataSet * NCells + i];
            }
            return amplitude;
        }

        /// <summary>
        /// Retrieve Correlation at a given output dataset (beam or cartesian).
        /// </summary>
        /// <param name="dataSet">0-3</param>
        /// <returns>Correlation data for a given dataset</returns>
        public byte[] GetCorrelation(int dataSet)
        {
            var correlation = new byte[NCells];
            for ( var i = 0; i < NCells; i++)
            {
                correlation[i] = Correlation[dataSet * NCells + i];
            }
            return correlation;
        }

        /// <summary>
        /// Retrieve Echo.
        /// </summary>
        /// <returns>Echo data</returns>
        public float[] GetEcho()
        {
            // A copy is returned so that callers cannot modify Echo. Echo must be non-null.
            return (float[])Echo.Clone();
        }

        /// <summary>
        /// Retrieve Altimeter raw samples.
        /// </summary>
        /// <returns>Altimeter raw samples</returns>
        public float[] GetAltimeterRawSamples()
        {
            // Missing samples (null) come back as 0f, so a real zero cannot be told apart from an
            // absent value.
            return Array.ConvertAll(AltimeterRawSamples, sample => sample.GetValueOrDefault());
        }

        /// <summary>
        /// Retrieve PercentGood.
        /// </summary>
        /// <returns>PercentGood data</returns>
        public byte[] GetPercentGood()
        {
            var percentGood = new byte[NCells];
            // When PercentGood is null, a zero-filled array of NCells entries is returned instead
            // of null. GetStdDev and GetQualification follow the same rule.
            if ( PercentGood != null )
            {
                for (var i = 0; i < NCells; i++)
                {
                    percentGood[i] = PercentGood[i];
                }
            }
            return percentGood;
        }

        /// <summary>
        /// Retrieve STD.
        /// </summary>
        /// <returns>StdDev data</returns>
        public float[] GetStdDev()
        {
            var stddev = new float[NCells];
            if (StdDev != null)
            {
                for ( var i = 0; i < NCells; i++ )
                {
                    stddev[i] = StdDev[i];
                }
            }
            return stddev;
        }

        /// <summary>
        /// Retrieve Qualification.
        /// </summary>
        /// <returns>Qualification data</returns>
        public UInt16[] GetQualification()
        {
            var qualification = new UInt16[NCells];
            if (Qualification != null)
            {
                for (var i = 0; i < NCells; i++ )
                {
                    qualification[i] = Qualification[i];
                }
            }
            return qualification;
        }

        /// <summary>
        /// This returns a copy of SpectrumRawSamples, which must be non-null.
        /// </summary>
        public float[] GetSpectrumSamples()
        {
            return (float[])SpectrumRawSamples.Clone();
        }

        /// <summary>
        /// Transform bin number to array indexing.
        /// </summary>
        /// <param name="cell">1-n - bin zero is retrieved as bin 0 is from a dataset that included bin zero</param>
        /// <returns>indexing based on ZeroCell status</returns>
        public int ToBin(int cell)
        {
            // When ZeroCell is set, the dataset includes bin zero, so the cell number is already
            // the index. Otherwise cells count from 1: with NCells 20, cells 1..20 map to indices
            // 0..19.
            return (ZeroCell) ? cell : cell - 1;
        }

        /// <summary>
        /// Transform bin number to array indexing.
        /// </summary>
        /// <param name="bin">0-(n-1)</param>
        /// <returns>indexing based on ZeroCell status</returns>
        public int FromBin(int bin)
        {
            // This is the inverse of ToBin: index 0 gives cell 1 when ZeroCell is false, and cell
            // 0 when it is true.
            return (ZeroCell) ? bin : bin + 1;
        }

        #endregion

        #region Overrides

        public override Object Clone()
        {
            // MemberwiseClone shares every array with the source, so each array below is replaced
            // by its own copy. Scalars and nullable values are already copied, which lets the
            // clone be edited without touching the source.
            ProfileData clone = (ProfileData) MemberwiseClone();

            if (Correlation != null)
            {
                clone.Correlation = (byte[])this.Correlation.Clone();
            }

            if ( Amplitude != null )
            {
                clone.Amplitude = (byte[])this.Amplitude.Clone();
            }

            if ( Velocity != null )
            {
                clone.Velocity = (float[])this.Velocity.Clone();
            }

            if ( PercentGood != null )
            {
                clone.PercentGood = (byte[])this.PercentGood.Clone();
            }

            if ( StdDev != null )
            {
                clone.StdDev = (float[])this.StdDev.Clone();
            }

            if ( Echo != null )
            {
                clone.Echo = (float[])this.Echo.Clone();
            }

            if ( Qualification != null )
            {
                clone.Qualification = (UInt16[])this.Qualification.Clone();
            }

            if ( SpectrumRawSamples != null )
            {
                clone.SpectrumRawSamples = (Single[])this.SpectrumRawSamples.Clone();
            }

            // This reads the backing field rather than the property, so cloning never creates a
            // default mapping on the source. A null field stays null in the clone and is generated
            // when first read.
            if ( beamToChannelMapping != null )
            {
                clone.beamToChannelMapping = (int[])this.beamToChannelMapping.Clone();
            }

            if ( AltimeterRawSamples != null )
            {
                clone.AltimeterRawSamples = (Single?[])this.AltimeterRawSamples.Clone();
            }
            return clone;
        }

        #endregion
    }
}
