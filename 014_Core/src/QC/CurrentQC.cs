/*
 * Computes quality-control flags for one current-profiler record and stores them in a lazily
 * created QualityData that holds a profile-wide QC word, per-cell CellQC and per-beam BeamQC[beam,
 * cell] words. Calculate runs the enabled checks in a fixed order. First come the profile-level
 * orientation, pressure and tilt checks. Next, for upward-looking setups, the pressure-based
 * surface check returns the first cell above the surface, which bounds every later per-cell check.
 * Flags are only ever OR-ed in, so results build up across calls until Reset discards them.
 * Profile arrays are beam-major and flat, indexed as beam * NCells + cell.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.QC
{
    /// <summary>
    /// Quality Check Class for Current Profiler data
    /// </summary>
    public class CurrentQC
    {                        
		/// <summary>
		/// Fraction of the pressure reading taken as the surface range; with pressure 10 the cutoff
		/// is 9, and cells whose position exceeds 9 count as above the surface.
		/// </summary>
		public const double SurfaceCutoffMargin = 0.9;
		/// <summary>
		/// Scale from raw amplitude counts to dB: 0.43 dB per count, so a 6 dB threshold becomes 6
		/// / 0.43 ≈ 13.95 counts.
		/// </summary>
		const double DbPerCount = 0.43;
        readonly IInstrumentConfiguration config;
        /// <summary>
        /// Stays null until QC is first read or after Reset; the QC getter then builds a fresh one
        /// sized from the configuration.
        /// </summary>
        QualityData qcData;
        /// <summary>
        /// CurrentQC Constructor
        /// </summary>
        /// <param name="config"></param>
        public CurrentQC(IInstrumentConfiguration config)
        {
            this.config = config;            
        }
        /// <summary>
        /// Quality data for results from current check
        /// </summary>
        public QualityData QC
        {
            get {
                if (qcData == null)
                {
                    // Sized from the instrument configuration, not from the ProfileData later
                    // passed in, so per-cell indexing assumes both agree on beams and cells.
                    qcData = new QualityData(config.NBeams, config.NCells);
                }

                return qcData; }
            set { qcData = value; }
        }

        /// <summary>
        /// Reset current check
        /// </summary>
        public void Reset()
        {
            // The next read of QC creates an empty QualityData; without this, flags from an
            // earlier profile stay OR-ed into the next one.
            qcData = null;
        }

        /// <summary>
        /// Calculate quality codes using check parameters
        /// </summary>
        /// <param name="sd"></param>
        /// <param name="pd"></param>
        /// <param name="qcParameters"></param>
        public void Calculate(SensorData sd, ProfileData pd, QCParameters qcParameters)
        {
            if ((qcParameters.Checks & QCChecks.OrientationCheck) == QCChecks.OrientationCheck)
            {
                FlagByOrientation(sd, qcParameters.ExpectedOrientation);
            }
            if ((qcParameters.Checks & QCChecks.PressureCheck) == QCChecks.PressureCheck)
            {
                FlagByLowPressure(sd, qcParameters.LowPressureTreshold);
            }
            if ((qcParameters.Checks & QCChecks.TiltCheck) == QCChecks.TiltCheck)
            {
                FlagByHighTilt(sd, qcParameters.HighTitlTreshold);
            }

            // Stays null unless the surface check runs and finds a cell above the cutoff; null
            // makes the later checks scan all cells.
            int? surfaceBin = null;
            // The surface check runs only when an upward setup is expected, the check is enabled
            // and the sensor status does not report downward orientation; a missing pressure reads
            // as 0, giving a cutoff of 0.
            if (qcParameters.ExpectedOrientation == PdOrientation.UP && (qcParameters.Checks & QCChecks.SurfacePressureCheck) == QCChecks.SurfacePressureCheck && (sd.Status & PdStatusBits.OrientationDown) != PdStatusBits.OrientationDown)
            {
                surfaceBin = FlagSurfaceByPressure(pd, sd.Pressure.GetValueOrDefault());
            }
            // Each per-cell check below receives surfaceBin as the count of cells to examine, so
            // cells at and beyond the surface are skipped.
            if ((qcParameters.Checks & QCChecks.LowSNRCheck) == QCChecks.LowSNRCheck)
            {
                FlagByLowSNR(surfaceBin, pd, qcParameters.SnrTreshold);
            }
            if ((qcParameters.Checks & QCChecks.LowCorrelationCheck) == QCChecks.LowCorrelationCheck)
            {
                FlagByLowCorrelation(surfaceBin, pd, qcParameters.CorrelationTreshold);
            }
            if ((qcParameters.Checks & QCChecks.AmplitudeDiffCheck) == QCChecks.AmplitudeDiffCheck)
            {
                FlagByAmplitudeDiff(surfaceBin, pd, qcParameters.AmplitudeDiffTreshold);
            }
            if ((qcParameters.Checks & QCChecks.AmplitudeSpikeCheck) == QCChecks.AmplitudeSpikeCheck)
            {
                FlagByAmplitudeSpikes(surfaceBin, pd, qcParameters.AmplitudeSpikeTreshold);
            }
            if ((qcParameters.Checks & QCChecks.VelocitySpikeCheck) == QCChecks.VelocitySpikeCheck)
            {
                FlagByVelocitySpikes(surfaceBin, pd, sd, qcParameters.VelocitySpikeTreshold);
            }
        }

        /// <summary>
        /// Check pressure
        /// </summary>
        /// <param name="sd"></param>
        /// <param name="pressureTreshold"></param>
        public void FlagByLowPressure(SensorData sd, double pressureTreshold)
        {
            // Pressure is nullable; a lifted comparison with null is false, so a missing reading
            // raises no flag.
            if (sd.Pressure < pressureTreshold)
            {
                this.QC.QC |= 1 << (int)QualityCodes.LowPressure;
            }

        }

        /// <summary>
        /// Check tilt and pitch
        /// </summary>
        /// <param name="sd"></param>
        /// <param name="tiltTreshold"></param>
        public void FlagByHighTilt(SensorData sd, double tiltTreshold)
        {
            // A status bit for pitch or roll out of range flags high tilt directly, without
            // computing the tilt angle.
            if ((sd.Status & PdStatusBits.PitchOutOfRange) == PdStatusBits.PitchOutOfRange || (sd.Status & PdStatusBits.RollOutOfRange) == PdStatusBits.RollOutOfRange)
            {
                this.QC.QC |= 1 << (int) QualityCodes.HighTilt;
                return;
            }

            // Missing pitch or roll is treated as 0 before the combined tilt is computed.
            if (DataHelper.Tilt(sd.Pitch.GetValueOrDefault(), sd.Roll.GetValueOrDefault()) > tiltTreshold)
            {
                this.QC.QC |= 1 << (int) QualityCodes.HighTilt;
            }
        }

        /// <summary>
        /// Check orientation
        /// </summary>
        /// <param name="sd"></param>
        /// <param name="expectedOrientation">User expected orientation</param>
        public void FlagByOrientation(SensorData sd, PdOrientation expectedOrientation)
        {
            // The status bit alone decides the measured orientation: a set bit means down, a clear
            // bit means up.
            if ((sd.Status & PdStatusBits.OrientationDown) == PdStatusBits.OrientationDown)
            {
                if (expectedOrientation != PdOrientation.DOWN)
                {
                    this.QC.QC |= 1 << (int) QualityCodes.Orientation;
                }
                return;
            }
            // Reached only when the instrument reports up, so any other expected orientation is a
            // mismatch.
            if (expectedOrientation != PdOrientation.UP)
            {
                this.QC.QC |= 1 << (int) QualityCodes.Orientation;
            }
        }

        /// <summary>
        /// Flag all control cells in surface region beyond the surface cutoff as suspicious (bad velocity). 
        /// Currently claiming that surface is at 0.9 times the pressure sensor reading in cell numbers, counted from bin 0
        /// </summary>
        /// <returns>Top cell flagged bad if at least one bad cell was found, null if not</returns>
        public int? FlagSurfaceByPressure(ProfileData pd, double pressure)
        {
			// Records the lowest-index cell flagged; because the loop runs upward from bin 0, the
			// first match is kept.
			int? topFlaggedBinByPressure = null;

			var cutoff = pressure * SurfaceCutoffMargin;
            for (int bin = 0; bin < pd.NCells; bin++)
			{
				var rang = GetPos(pd.FromBin(bin));
				if (rang > cutoff)
                {
                    this.QC.CellQC[bin] |= 1 << (int) QualityCodes.AboveTheSurfacePressure;
					// Every cell beyond the cutoff is flagged, but only the first index is
					// returned to the caller.
					if (topFlaggedBinByPressure == null)
					{
						topFlaggedBinByPressure = bin;
					}
                }
            }
			return topFlaggedBinByPressure;
        }

        /// <summary>
        /// Flag Bins above the surface detected by amplitude peak. 
        /// </summary>
        /// <param name="pd"></param>
        public void FlagSurfaceByAmplitude(ProfileData pd)
        {
            // Per beam, the surface is taken as the cell with the largest rise in amplitude over
            // the cell before it, counted only if the rise exceeds 7 dB (7 / 0.43 ≈ 16.3 counts).
            bool detected = false;
            // Starts at NCells so that any detection lowers it; it ends as the earliest surface
            // cell across all beams.
            int bin = pd.NCells;
            // Beams with no detection keep 0 here, which widens the spread tested below.
            int[] surfaceBin = new int[pd.NBeams];
            for (int b = 0; b < pd.NBeams; b++)
            {
                int dif = 0;
                for (int c = 1; c < pd.NCells; c++)
                {
                    byte firstValue = pd.Amplitude[(b*pd.NCells) + c - 1];
                    int diff = pd.Amplitude[(b * pd.NCells) + c] - firstValue;
                    if (diff > 7 / DbPerCount && diff > dif)
                    {
                        dif = diff;
                        surfaceBin[b] = c;
                        detected = true;
                        if (c < bin)
                        {
                            bin = c;
                        }
                    }
                }
            }
            //if none are above the first , do not flag the above the first
            if (ArrayExtensions.StdDev(surfaceBin,0, surfaceBin.Length) < 2 && detected)
            {
                // Flags from the earliest detected surface cell to the last cell, but only when
                // some beam detected a rise and the per-beam surface cells agree within a standard
                // deviation of 2.
                for (int z = bin; z < pd.NCells; z++)
                {
                    this.QC.CellQC[z] |= 1 << (int)QualityCodes.AboveTheSurfaceAmplitude;
                }
            }
        }



        /// <summary>
        /// Flag cells per beam below SNR treshold. 
        /// </summary>
        /// <param name="surfaceBin"></param>
        /// <param name="pd"></param>
        /// <param name="treshold"></param>
        public void FlagByLowSNR(int? surfaceBin, ProfileData pd, double treshold)
        {
            // A surfaceBin of n limits the scan to cells 0..n-1; a surfaceBin of 0 means even the
            // first cell is above the surface, so nothing is checked.
            int cellsLength = pd.NCells;
            if (surfaceBin != null)
            {
                if(surfaceBin != 0)
                    cellsLength = (int)surfaceBin - 1 + 1;
                else
                {
                    cellsLength = 0;
                    return;
                }
           }
            // The noise floor per beam comes first because GetSNR subtracts it from every
            // amplitude except a zero cell.
            int[] noiseFloor = NoiseFloorPerBeam(pd);
            //calculate SNR
            double[] snr = GetSNR(noiseFloor,pd);
            for (int beam = 0; beam < pd.NBeams; beam++)
            {
                for (int cell = 0; cell < cellsLength; cell++)
                {
                    //if first cell is zero cell and first row on zero beam do not flag
                    if (cell == 0 && beam > 1 && pd.ZeroCell)
                        continue;
                    // A low SNR is recorded both in the per-beam word and in the cell word shared
                    // by all beams, so one weak beam marks the whole cell.
                    if (snr[beam*pd.NCells + cell] < treshold)
                    {
                        this.QC.BeamQC[beam, cell] |= 1 << (int) QualityCodes.LowSNR;
                        this.QC.CellQC[cell] |= 1 << (int)QualityCodes.LowSNR;
                    }
                }
            }
        }

        /// <summary>
        /// Flag cells per beam below correlation treshold. 
        /// </summary>
        /// <param name="surfaceBin"></param>
        /// <param name="pd"></param>
        /// <param name="treshold"></param>
        public void FlagByLowCorrelation(int? surfaceBin, ProfileData pd, double treshold)
        {
            // Same surface bounding as the SNR check: cells 0..surfaceBin-1, or none when
            // surfaceBin is 0.
            int cellsLength = pd.NCells;
            if (surfaceBin != null)
            {
                if (surfaceBin != 0)
                    cellsLength = (int)surfaceBin - 1 + 1;
                else
                {
                    cellsLength = 0;
                    return;
                }
            }

            //calculate correlation
            double[] correlation = GetCorrelation(pd);
            // Without correlation data nothing is flagged here, including the velocity test below.
            if (correlation != null)
            {
                for (int beam = 0; beam < pd.NBeams; beam++)
                {
                    for (int cell = 0; cell < cellsLength; cell++)
                    {
                        //if first cell is zero cell and first row on zero beam do not flag
                        if (cell == 0 && beam > 1 && pd.ZeroCell)
                            continue;
                        if ((correlation[beam * pd.NCells + cell] < treshold ))
                        {
                            this.QC.BeamQC[beam, cell] |= 1 << (int) QualityCodes.LowCorrelation;
                            this.QC.CellQC[cell] |= 1 << (int)QualityCodes.LowCorrelation; // sets single value result flags for velocity 
                        }
                        // Velocities below -32 are also recorded under the low-correlation code,
                        // in both the beam and cell words.
                        if (pd.Velocity[beam * pd.NCells + cell] < -32)
                        {
                            this.QC.BeamQC[beam, cell] |= 1 << (int)QualityCodes.LowCorrelation;
                            this.QC.CellQC[cell] |= 1 << (int)QualityCodes.LowCorrelation; // sets single value result flags for velocity 
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns SNR in dB for every beam and cell in the same flat layout as Amplitude; for
        /// example amplitude 80 with noise floor 30 gives 0.43 * 50 = 21.5 dB.
        /// </summary>
        double[] GetSNR(int[] noiseFloor, ProfileData pd)
        {
            double[] snr = new double[pd.NCells*pd.NBeams];

            for (int b = 0; b < pd.NBeams; b++)
            {
                for (int c = 0; c < pd.NCells; c++)
                {
                    double amplitude = pd.Amplitude[b * pd.NCells + c];
                    // When the profile has a zero cell, cell 0 uses a fixed floor of 20 counts
                    // instead of the beam's measured floor.
                    snr[b * pd.NCells + c] = (c == 0) && (pd.ZeroCell) ? DbPerCount * (amplitude - 20) : DbPerCount * (amplitude - noiseFloor[b]);
                }
            }
            return snr;
        }

        /// <summary>
        /// Copies correlation into a double array in the same flat layout, or returns null when the
        /// profile has none.
        /// </summary>
        double[] GetCorrelation(ProfileData pd)
        {
            if (pd.Correlation == null)
                return null;

            double[] corr = new double[pd.NCells * pd.NBeams];

            for (int b = 0; b < pd.NBeams; b++)
            {
                for (int c = 0; c < pd.NCells; c++)
                {
                    var correlation = pd.Correlation[b * pd.NCells + c];
                    corr[b * pd.NCells + c] = (c == 0) && (pd.ZeroCell) ? correlation : correlation;
                }
            }
            return corr;
        }

        /// <summary>
        /// Each beam's floor starts at the frequency-based value and drops to the smallest
        /// amplitude seen in that beam, so it never exceeds the frequency value.
        /// </summary>
        int[] NoiseFloorPerBeam(ProfileData pd)
        {
            int[] noiseFloor = new int[pd.NBeams];
            // Read once from the configuration and used as the starting ceiling for every beam.
            int nfByFrequency = GetNoiseFloorByFrequency();
            for (int b = 0; b < pd.NBeams; b++)
            {
                noiseFloor[b] = nfByFrequency;
                //find minimal amplitude over the bins
                for (int c = 0; c < pd.NCells; c++)
                {
                    if (c == 0 && pd.ZeroCell) continue;

                    // A missing amplitude becomes 0, which then pulls that beam's floor down to 0.
                    byte amp = pd.GetAmplitude(b, pd.FromBin(c)).GetValueOrDefault();
                    if (amp < noiseFloor[b])
                        noiseFloor[b] = amp;
                }
            }
            return noiseFloor;
        }

        /// <summary>
        /// Flags a cell as an amplitude spike when it is higher than both neighbours and the mean
        /// of the two rises exceeds the dB threshold.
        /// </summary>
        public void FlagByAmplitudeSpikes(int? surfaceBin, ProfileData pd, double thresholdDb)
        {
            int cellsLength = pd.NCells;
            if (surfaceBin != null)
            {
                if (surfaceBin != 0)
                    cellsLength = (int)surfaceBin - 1 + 1;
                else
                {
                    cellsLength = 0;
                    return;
                }
            }

            // For example 6 dB / 0.43 ≈ 13.95 counts; amplitudes are compared in raw counts.
            double threshold = thresholdDb/DbPerCount; // from Db to amplitude units 

            for (int b = 0; b < pd.NBeams; b++)
            {
                // The first and last examined cells are skipped because each test needs a
                // neighbour on both sides; fewer than three cells means no test.
                for (int c = 1; c < cellsLength-1; c++)
                {
                    byte amplitudefirstValue = pd.Amplitude[(b*pd.NCells) + c + 1];
                    byte amplitude = pd.Amplitude[(b * pd.NCells) + c];
                    byte amplitudeLast = pd.Amplitude[(b * pd.NCells) + c - 1];

                    int? diff = amplitude - amplitudefirstValue;
                    int? diffLast = amplitude - amplitudeLast;

                    // Neighbours of 100 and 104 around 120 give rises of 20 and 16 and a mean of
                    // 18, which exceeds 13.95 and is flagged.
                    double? localAmplitudeStd = (diff + diffLast) / 2d;
                    
                    if (diff > 0 && diffLast > 0 && localAmplitudeStd > threshold)
                    {
                        this.QC.BeamQC[b, c] |= 1 << (int)QualityCodes.AmplitudeSpike;
                        this.QC.CellQC[c] |= 1 << (int)QualityCodes.AmplitudeSpike;
                    }
                }
            }
        }

        /// <summary>
        /// Flag all profiles where spread of amplitide between individual beams exceeds amplitude treshold. 
        /// </summary>
        /// <param name="boundryBin">first bin not to check for</param>
        /// <param name="pd"></param>
        /// <param name="amplitudeDiffTreshold"></param>
        void FlagByAmplitudeDiff(int? boundryBin, ProfileData pd, double amplitudeDiffTreshold)
        {
            // The cell range is bounded by the surface in the same way as the other per-cell
            // checks.
            int cellsLength = pd.NCells;
            if (boundryBin != null)
            {
                if (boundryBin != 0)
                    cellsLength = (int)boundryBin - 1 + 1;
                else
                {
                    cellsLength = 0;
                    return;
                }
            }
            //find max and then if mostly diffrent from other beams find plus std below tralshold
            for (int bin = 0; bin < cellsLength; bin++)
            {
                // Collects one amplitude per beam for the current cell to compare the transducers
                // against each other.
                byte[] amplitude = new byte[pd.NBeams];
                for (int beam = 0; beam < pd.NBeams; beam++)
                {
                    amplitude[beam] = pd.Amplitude[(beam*pd.NCells) + bin];
                }
                // The strongest beam is the candidate; the remaining beams form the reference
                // group.
                int maxIndex = amplitude.MaxIndex();
                byte maxValue = amplitude[maxIndex];
                // Assumes at least two beams; with one beam the reference group would be empty.
                byte[] secondArray = new byte[pd.NBeams - 1];
                int secondIndex = 0;
                //populate second array with remaining values to measure sdt dev
                for (int beam = 0; beam < pd.NBeams; beam++)
                {
                    if (beam != maxIndex)
                    {
                        secondArray[secondIndex++] = pd.Amplitude[(beam * pd.NCells) + bin];
                    }
                }
                double firstOneAmplitude = secondArray.Mean();
                double stdFirstOne = ArrayExtensions.StdDev(secondArray);
                // The strongest beam is flagged only if it exceeds the mean of the others by more
                // than the threshold, in raw counts, while the others agree closely (standard
                // deviation below 8).
                if (maxValue - firstOneAmplitude > (amplitudeDiffTreshold) && stdFirstOne < 8)
                {
                    this.QC.BeamQC[maxIndex, bin] |= 1 << (int)QualityCodes.TransducerAmplitudeDifference;
               }
            }
        }

        /// <summary>
        /// Flag cells over Velocity std treshold
        /// </summary>
        /// <param name="surfaceBin"></param>
        /// <param name="pd"></param>
        /// <param name="sd"></param>
        /// <param name="threshold"></param>
        public void FlagByVelocitySpikes(int? surfaceBin, ProfileData pd, SensorData sd, double threshold)
        {
            int cellsLength = pd.NCells;
            if (surfaceBin != null)
            {
                if (surfaceBin != 0)
                    cellsLength = (int)surfaceBin - 1 + 1;
                else
                {
                    cellsLength = 0;
                    return;
                }
            }
            for (int beam = 0; beam < pd.NBeams; beam++)
            {
                // Mean and standard deviation are taken per beam over only the cells below the
                // surface, so cells above the surface do not skew them.
                double velocityAvarage = pd.Velocity.Mean(beam * pd.NCells, cellsLength);
                double velocityStdDev = pd.Velocity.StdDev(beam * pd.NCells, cellsLength);
                for (int cell = 0; cell < cellsLength; cell++)
                {
                    double velocity = pd.Velocity[beam * pd.NCells + cell];
                    // Flags values outside mean ± threshold * stddev; with mean 0.1, stddev 0.05
                    // and threshold 3, anything outside -0.05..0.25 is a spike.
                    if (( velocity > velocityAvarage + velocityStdDev * threshold)
                        || ( velocity < velocityAvarage - velocityStdDev * threshold))
                    {
                        this.QC.CellQC[cell] |= 1 << (int)QualityCodes.VelocitySpike; // sets single value result flags for velocity 
                    }
                }
            }
        }


        /// <summary>
        /// Combines all cell words with OR into one word holding every code set on any cell; an
        /// empty array gives 0.
        /// </summary>
        public uint SingleValueQC(uint[] CellQC)
        {
            uint result = 0;
            for (int i = 0; i < CellQC.Length; i++)
            {
                result |= CellQC[i];
            }
            return result;
        }

        /// <summary>
        /// Converts a cell number to its range from the instrument, using the configured blanking
        /// distance and cell size; FlagSurfaceByPressure compares this value with the pressure
        /// cutoff.
        /// </summary>
        double GetPos(int cell)
        {
            return DataHelper.Position(config.BlankingDistance, config.CellSize, cell);
        }

        /// <summary>
        /// Maps the configured frequency to a starting noise floor in counts; frequencies not
        /// listed fall back to 50.
        /// </summary>
        int GetNoiseFloorByFrequency()
        {
            switch (config.Frequency)
            {
                case 2000000:
                    return 20;
                case 1000000:
                    return 20;
                case 600000:
                    return 30;
                case 400000:
                    return 30;
                case 470000:
                    return 50;
                default: return 50; // none of the above, should not ever happen.
            }
        }

        /// <summary>
        /// Evaluates qc data by treating each bin as one data item. 
        /// It yields a sequence of true and false values to indicate all the bins of one profile are valid or not. 
        ///</summary>
        ///<returns>IEnumerable(bool)</returns>
        public static IEnumerable IsValid(uint [] qc, uint [,] levelQC)
        {
            // A lazy iterator that runs only as the result is enumerated; it yields one boxed bool
            // per entry of qc.
            for (int c = 0; c < qc.Length; c++)
            {
                // A cell is invalid when its own word has any flag, or when any value in the slice
                // ReduceRank returns for index c is nonzero.
                if (qc[c] != 0)
                {
                    yield return false;
                }
                else if (levelQC.ReduceRank<uint[]>(c).Any(x => x != 0))
                {
                    yield return false;
                }
                else yield return true;
            }
        }
    }
}
