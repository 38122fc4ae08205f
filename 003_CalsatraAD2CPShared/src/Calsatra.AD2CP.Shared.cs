/*
 * Keeps two sets of instrument measurement settings in zero-filled native blocks and turns them
 * into memory and power estimates through Module1.getMemory and Module1.getPower. Each setter
 * writes fields at fixed byte offsets into slot 0 or 1 of a block and marks the object dirty. Each
 * result getter first calls Update, which reruns both native calculations only when something
 * changed, then reads one float from the cached result block. The static members pass sizing and
 * timing questions straight to Module1, adding small conversions such as a bandwidth factor or
 * scaling frequency by 1000. Dispose frees the nine native blocks.
 */
namespace Calsatra.AD2CP.Shared
{
	public class BBPShared: System.IDisposable
	{
		/// <summary>
		/// Each settings pointer below, except the alternate block, points at two consecutive
		/// structs: element 0 for the first setup and element 1 for the second. Update passes both
		/// elements to the native code.
		/// </summary>
		private unsafe t_planSettings * m_pPlanCfg;
		private unsafe t_avgSettings * m_pAvgCfg;
		private unsafe t_burstSettings * m_pBurstCfg;
		private unsafe t_burstHRSettings * m_pBurstHrCfg;
		private unsafe _EchoSettings * m_pEchoCfg;
		private unsafe t_bottonTrackSettings * m_pBTrackCfg;
		private unsafe t_alternateSettings * m_pAlternateCfg;
		/// <summary>
		/// The memory and power result blocks are written by the native calculations in Update.
		/// They are only read through the Get* accessors.
		/// </summary>
		private unsafe t_resultMemory * m_pMemResult;
		private unsafe t_resultPower * m_pPowerResult;
		private float m_fBatteryVoltage;
		private bool m_bAhrsInstalled;
		private bool m_bIceFirmware;
		/// <summary>
		/// Starts true and is set again by every setter, so the first getter and any getter after a
		/// change recompute. Only Update clears it.
		/// </summary>
		private bool m_dirty;

		public unsafe BBPShared()
		{
			// Six settings blocks hold two structs each. The alternate and result blocks hold one,
			// so the only valid idx values are 0 and 1, and only for the six paired blocks.
			m_pPlanCfg = (t_planSettings*)NewCleared(sizeof(t_planSettings) * 2);
			m_pAvgCfg = (t_avgSettings*)NewCleared(sizeof(t_avgSettings) * 2);
			m_pBurstCfg = (t_burstSettings*)NewCleared(sizeof(t_burstSettings) * 2);
			m_pBurstHrCfg = (t_burstHRSettings*)NewCleared(sizeof(t_burstHRSettings) * 2);
			m_pEchoCfg = (_EchoSettings*)NewCleared(sizeof(_EchoSettings) * 2);
			m_pBTrackCfg = (t_bottonTrackSettings*)NewCleared(sizeof(t_bottonTrackSettings) * 2);
			m_pAlternateCfg = (t_alternateSettings*)NewCleared(sizeof(t_alternateSettings));
			m_pMemResult = (t_resultMemory*)NewCleared(sizeof(t_resultMemory));
			m_pPowerResult = (t_resultPower*)NewCleared(sizeof(t_resultPower));
			m_dirty = true;
		}

		/// <summary>
		/// Allocates through Module1.@new and zero-fills the bytes. Any field a setter never
		/// writes, such as padding after a one-byte bool or a second slot left unconfigured,
		/// reaches the native code as zero or false.
		/// </summary>
		private static unsafe void* NewCleared(int size)
		{
			void* block = Module1.@new((uint)size);
			new System.Span<byte>(block, size).Clear();
			return block;
		}

		/// <summary>
		/// Releases all nine blocks allocated in the constructor, using the same Module1 allocator
		/// pair. The release order differs from the allocation order, and none of the steps depends
		/// on another.
		/// </summary>
		private unsafe void Disposenative()
		{
			Module1.delete((void*)m_pPlanCfg);
			Module1.delete((void*)m_pAvgCfg);
			Module1.delete((void*)m_pBurstCfg);
			Module1.delete((void*)m_pBTrackCfg);
			Module1.delete((void*)m_pBurstHrCfg);
			Module1.delete((void*)m_pEchoCfg);
			Module1.delete((void*)m_pAlternateCfg);
			Module1.delete((void*)m_pMemResult);
			Module1.delete((void*)m_pPowerResult);
		}

		public unsafe void SetPlanCfg(int idx, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool avgEnabled, int avgMeasurementInterval, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burstEnabled, int burstMeasurementInterval, int frequency)
		{
			// Slot idx starts idx * 20 bytes into the block. The bools are one-byte writes, so
			// bytes 1 to 3 and 9 to 11 keep their cleared zeros.
			byte* cfg = (byte*)m_pPlanCfg + idx * 20;
			*(bool*)cfg = avgEnabled;
			*(int*)(cfg + 4) = avgMeasurementInterval;
			*(bool*)(cfg + 8) = burstEnabled;
			*(int*)(cfg + 12) = burstMeasurementInterval;
			*(int*)(cfg + 16) = frequency;
			m_dirty = true;
		}

		public unsafe void SetAvgCfg(int idx, int nBeams, int nCells, float cellSize, float blankingDistance, int nPings, int averageInterval, int bandWidth, float velocityRange, float powerLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool muxEnabled, int dataFormat, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeterEnabled, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool btrackEnabled, int rawAlti, float altiStart, float altiEnd)
		{
			// Slot stride is 60 bytes. The offsets are not written in ascending order: rawAlti
			// goes to 56 before altiStart and altiEnd go to 48 and 52. The targets are disjoint,
			// so the order has no effect.
			byte* cfg = (byte*)m_pAvgCfg + idx * 60;
			*(int*)cfg = nBeams;
			*(int*)(cfg + 4) = nCells;
			*(float*)(cfg + 8) = cellSize;
			*(float*)(cfg + 12) = blankingDistance;
			*(int*)(cfg + 16) = nPings;
			*(int*)(cfg + 20) = averageInterval;
			*(int*)(cfg + 24) = bandWidth;
			*(float*)(cfg + 28) = velocityRange;
			*(float*)(cfg + 32) = powerLevel;
			*(bool*)(cfg + 36) = muxEnabled;
			*(int*)(cfg + 40) = dataFormat;
			*(bool*)(cfg + 44) = altimeterEnabled;
			*(bool*)(cfg + 45) = btrackEnabled;
			*(int*)(cfg + 56) = rawAlti;
			*(float*)(cfg + 48) = altiStart;
			*(float*)(cfg + 52) = altiEnd;
			m_dirty = true;
		}

		public unsafe void SetBurstCfg(int idx, int nBeams, int nCells, int nSamples, float cellSize, float blankingDistance, int nPings, float sampleRate, float velocityRange, float velocityRangeBeam5, float powerLevel, uint channels, int dataFormat, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeterEnabled, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool btrackEnabled, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disv, int rawAlti, float altiStart, float altiEnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool echo, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr5)
		{
			// Slot stride is 76 bytes. echo is a one-byte bool at 64, while hr and hr5 are stored
			// as four-byte ints holding 1 or 0 at 68 and 72.
			byte* cfg = (byte*)m_pBurstCfg + idx * 76;
			*(int*)cfg = nBeams;
			*(int*)(cfg + 4) = nCells;
			*(int*)(cfg + 8) = nSamples;
			*(float*)(cfg + 12) = cellSize;
			*(float*)(cfg + 16) = blankingDistance;
			*(int*)(cfg + 20) = nPings;
			*(float*)(cfg + 24) = sampleRate;
			*(float*)(cfg + 28) = velocityRange;
			*(float*)(cfg + 32) = velocityRangeBeam5;
			*(float*)(cfg + 36) = powerLevel;
			*(uint*)(cfg + 40) = channels;
			*(int*)(cfg + 44) = dataFormat;
			*(bool*)(cfg + 48) = altimeterEnabled;
			*(bool*)(cfg + 49) = btrackEnabled;
			*(bool*)(cfg + 50) = disv;
			*(int*)(cfg + 52) = rawAlti;
			*(float*)(cfg + 56) = altiStart;
			*(float*)(cfg + 60) = altiEnd;
			*(bool*)(cfg + 64) = echo;
			*(int*)(cfg + 68) = hr ? 1 : 0;
			*(int*)(cfg + 72) = hr5 ? 1 : 0;
			m_dirty = true;
		}

		public unsafe void SetBurstHrCfg(int idx, int nCells, float cellSize, float blankingDistance, float powerLevel, float lag, float lag5, int proc, int sideCorrs)
		{
			// Slot stride is 32 bytes. proc, lag, lag5 and sideCorrs fill offsets 0 to 15, and the
			// cell geometry and power level fill 16 to 31, whatever order the parameters arrive
			// in.
			byte* cfg = (byte*)m_pBurstHrCfg + idx * 32;
			*(int*)(cfg + 16) = nCells;
			*(float*)(cfg + 20) = cellSize;
			*(float*)(cfg + 24) = blankingDistance;
			*(float*)(cfg + 28) = powerLevel;
			*(float*)(cfg + 4) = lag;
			*(float*)(cfg + 8) = lag5;
			*(int*)cfg = proc;
			*(int*)(cfg + 12) = sideCorrs;
			m_dirty = true;
		}

		public unsafe void SetEchoSounderCfg(int idx, int nCells, float cellSize, float blankingDistance, int dataFormat, int freq1, int nbinf1, float xmit1, float pl1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pulsecomp1, ushort raw1, int freq2, int nbinf2, float xmit2, float pl2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pulsecomp2, ushort raw2, int freq3, int nbinf3, float xmit3, float pl3, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pulsecomp3, ushort raw3)
		{
			// Slot stride is 68 bytes. nCells, dataFormat and each frequency and bin count are
			// narrowed to short, so values above 32767 wrap: 40000 is stored as -25536.
			byte* cfg = (byte*)m_pEchoCfg + idx * 68;
			*(float*)cfg = cellSize;
			*(short*)(cfg + 4) = (short)nCells;
			*(float*)(cfg + 44) = blankingDistance;
			*(short*)(cfg + 6) = (short)dataFormat;

			*(short*)(cfg + 8) = (short)freq1;
			*(short*)(cfg + 10) = (short)nbinf1;
			*(float*)(cfg + 12) = xmit1;
			*(float*)(cfg + 16) = pl1;
			*(short*)(cfg + 48) = (short)(pulsecomp1 ? 1 : 0);
			*(ushort*)(cfg + 60) = raw1;

			*(short*)(cfg + 20) = (short)freq2;
			*(short*)(cfg + 22) = (short)nbinf2;
			*(float*)(cfg + 24) = xmit2;
			*(float*)(cfg + 28) = pl2;
			*(short*)(cfg + 50) = (short)(pulsecomp2 ? 1 : 0);
			*(ushort*)(cfg + 62) = raw2;

			*(short*)(cfg + 32) = (short)freq3;
			*(short*)(cfg + 34) = (short)nbinf3;
			*(float*)(cfg + 36) = xmit3;
			*(float*)(cfg + 40) = pl3;
			*(short*)(cfg + 52) = (short)(pulsecomp3 ? 1 : 0);
			*(ushort*)(cfg + 64) = raw3;
			m_dirty = true;
		}

		public unsafe void SetBTrackCfg(int idx, float range, float powerLevel, float velocityRange, int nBeams, int dataFormat)
		{
			byte* cfg = (byte*)m_pBTrackCfg + idx * 20;
			*(float*)cfg = range;
			*(float*)(cfg + 4) = powerLevel;
			*(float*)(cfg + 8) = velocityRange;
			*(int*)(cfg + 12) = nBeams;
			*(int*)(cfg + 16) = dataFormat;
			m_dirty = true;
		}

		public unsafe void SetAlternateCfg([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool enable, float plan, float idle, float plan1, float idle1)
		{
			// Has no idx: one alternate setting is shared by both setups and passed once to each
			// native calculation.
			byte* cfg = (byte*)m_pAlternateCfg;
			*(bool*)cfg = enable;
			*(float*)(cfg + 4) = plan;
			*(float*)(cfg + 8) = idle;
			*(float*)(cfg + 12) = plan1;
			*(float*)(cfg + 16) = idle1;
			m_dirty = true;
		}

		public void SetBatteryVoltage(float batteryVoltage)
		{
			// Battery voltage feeds only getPower. Marking dirty still reruns both calculations on
			// the next read, because Update always runs them together.
			m_fBatteryVoltage = batteryVoltage;
			m_dirty = true;
		}

		public void SetAhrsInstalled([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool ahrsIinstalled)
		{
			// The AHRS flag is passed to both getMemory and getPower.
			m_bAhrsInstalled = ahrsIinstalled;
			m_dirty = true;
		}

		public void SetIceFirmware([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bIceFirmware)
		{
			// The ice-firmware flag is passed only to getPower.
			m_bIceFirmware = bIceFirmware;
			m_dirty = true;
		}

		public unsafe float GetMemoryAvg(int idx)
		{
			// The result block holds seven floats: plan, burst and average for setup 0 at 0, 4 and
			// 8, the same three for setup 1 at 12, 16 and 20, and the total at 24.
			Update();
			byte* result = (byte*)m_pMemResult;
			// Only idx 1 selects the second setup. Any other value, including 2 or -1, falls
			// through to the first.
			return idx == 1 ? *(float*)(result + 20) : *(float*)(result + 8);
		}

		public unsafe float GetMemoryBurst(int idx)
		{
			Update();
			byte* result = (byte*)m_pMemResult;
			return idx == 1 ? *(float*)(result + 16) : *(float*)(result + 4);
		}

		public unsafe float GetMemoryPlan(int idx)
		{
			Update();
			byte* result = (byte*)m_pMemResult;
			return idx == 1 ? *(float*)(result + 12) : *(float*)result;
		}

		public unsafe float GetMemoryTotal()
		{
			Update();
			return *(float*)((byte*)m_pMemResult + 24);
		}

		public unsafe float GetPowerAvg(int idx)
		{
			Update();
			byte* result = (byte*)m_pPowerResult;
			float value = idx == 1 ? *(float*)(result + 20) : *(float*)(result + 8);
			// Power values are scaled by 0.001 on the way out: a stored 2500 is returned as 2.5.
			// The memory getters return their value unscaled.
			return value * 0.001f;
		}

		public unsafe float GetPowerBurst(int idx)
		{
			Update();
			byte* result = (byte*)m_pPowerResult;
			float value = idx == 1 ? *(float*)(result + 16) : *(float*)(result + 4);
			return value * 0.001f;
		}

		public unsafe float GetPowerPlan(int idx)
		{
			Update();
			byte* result = (byte*)m_pPowerResult;
			float value = idx == 1 ? *(float*)(result + 12) : *(float*)result;
			return value * 0.001f;
		}

		public unsafe float GetPowerTotal()
		{
			Update();
			// The total sits at offset 24 and gets the same 0.001 scale as the per-setup power
			// values.
			return *(float*)((byte*)m_pPowerResult + 24) * 0.001f;
		}

		public static int CalcMinSinglePingDurationSec(float cellSize, int nCells, float blankingDistance)
		{
			return Module1.calcMinSinglePingDurationSec(cellSize, nCells, blankingDistance);
		}

		public static int CalcMinAI(int freq, float cellSize, int nCells, float blankingDistance, int mux, int nBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool ice, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burst, int nEchograms, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bPulseCompEnb)
		{
			return Module1.calcMinAI(freq, cellSize, nCells, blankingDistance, mux, nBeams, altimeter, ice, burst, nEchograms, bPulseCompEnb);
		}

		public static int CalcMaxPingsAI(int freq, int averageInterval, float cellSize, int nCells, float blankingDistance, int mux, int nBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool ice, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burst, int nEchograms, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bPulseCompEnb, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bUplooking)
		{
			return Module1.calcMaxPingsAI(freq, averageInterval, cellSize, nCells, blankingDistance, mux, nBeams, altimeter, ice, burst, nEchograms, bPulseCompEnb, bUplooking);
		}

		public static int CalcMaxNSburst(int MIBURST, float SR, int nSamples)
		{
			return Module1.calcMaxNSburst(MIBURST, SR, nSamples);
		}

		public static float CalcMaxSRburst(int freq, int nBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool average, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bottomtrack, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr5, int proc, int echofreq, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disv)
		{
			// The native routine takes proc as a flag, so any positive proc counts as enabled, and
			// zero or negative as disabled.
			return Module1.calcMaxSRburst(freq, nBeams, average, altimeter, bottomtrack, hr, hr5, proc > 0, echofreq, disv);
		}

		public static int CalcMaxPingsBurst(int freq, float samplerate, int nBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool average, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool altimeter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bottomtrack, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr5, int proc, int echofreq)
		{
			return Module1.calcMaxPingsBurst(freq, samplerate, nBeams, average, altimeter, bottomtrack, hr, hr5, proc > 0, echofreq);
		}

		public static int CalcMinPingsAI(int desiredAI)
		{
			return Module1.calcMinPingsAI(desiredAI);
		}

		public static float CalcVelocityPrecisionHorizontalFact(int freq, int Nbeams)
		{
			return Module1.VPhorzFact(freq, Nbeams);
		}

		public static float CalcVelocityPrecisionVerticalFact(int freq, int Nbeams)
		{
			return Module1.VPvertFact(freq, Nbeams);
		}

		public static float CalcNominalRange(int freq, float cellSize, float powerLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool broadBand)
		{
			// Narrowband uses a quarter of the broadband factor, 0.0625 against 0.25. CalcNpings
			// and CalcBeamVelocityPrecision use the same choice.
			double bandwidthFactor = broadBand ? 0.25 : 0.0625;
			return Module1.calcNominalRange(freq, cellSize, powerLevel, (float)bandwidthFactor);
		}

		public static int NPingsAvgMeasLoad(float avgMeasLoad, int planFreq, int avgAverageInterval, float avgCellSize, int avgNcells, float avgBlankingDistance, int avgMux, int avgNBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool avgAlti, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool avgIce, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burst, int nEchograms, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bPulseCompEnb, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bUplooking)
		{
			return Module1.nPingsAvgMeasLoad(avgMeasLoad, planFreq, avgAverageInterval, avgCellSize, avgNcells, avgBlankingDistance, avgMux, avgNBeams, avgAlti, avgIce, burst, nEchograms, bPulseCompEnb, bUplooking);
		}

		public static int NPingsBurstMeasLoad(float burstMeasLoad, int planFreq, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool planAvg, float burstSR, int burstNbeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool velch5, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burstAlti)
		{
			return Module1.nPingsBurstMeasLoad(burstMeasLoad, planFreq, planAvg, burstSR, burstNbeams, velch5, burstAlti);
		}

		public static int CalcActualAI(int freq, int desiredAI, int nPings, float cellSize, int nCells, float blankingDistance, int mux, int nBeams, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bAlti, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bIce, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool burst, int nEchograms, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bPulseCompEnb, int MIBURST)
		{
			return Module1.calcActualAI(freq, desiredAI, nPings, cellSize, nCells, blankingDistance, mux, nBeams, bAlti, bIce, burst, nEchograms, bPulseCompEnb, MIBURST);
		}

		public static float GetMaxProfRange(int freq, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hr = false)
		{
			return Module1.fGetMaxProfRange(freq, hr);
		}

		public static unsafe float GetVelRangeAverage(float velocityRange)
		{
			float average, burst4, burstVertical;
			// calculateVR always produces all three ranges. This wrapper and the next two each
			// make a full call and keep one output, so a caller needing all three runs the
			// calculation three times.
			Module1.calculateVR(velocityRange, &average, &burst4, &burstVertical);
			return average;
		}

		public static unsafe float GetVelRangeBurst4(float velocityRange)
		{
			float average, burst4, burstVertical;
			Module1.calculateVR(velocityRange, &average, &burst4, &burstVertical);
			return burst4;
		}

		public static unsafe float GetVelRangeBurstVertical(float velocityRange)
		{
			float average, burst4, burstVertical;
			Module1.calculateVR(velocityRange, &average, &burst4, &burstVertical);
			return burstVertical;
		}

		public static unsafe int CalcNpings(float cellSize, float velocityRange, float velocityPrecision, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool broadBand, float snr, float freq, float soundSpeed, int nBeams)
		{
			double bandwidthFactor = broadBand ? 0.25 : 0.0625;
			float singlePingStd;
			// freq is multiplied by 1000 before the call, so 1000 is passed as 1,000,000. The
			// single-ping standard deviation output is discarded, and the cast to int drops any
			// fractional part of the result.
			return (int)Module1.calcNpings(cellSize, velocityRange, velocityPrecision, (float)bandwidthFactor, snr, freq * 1000f, soundSpeed, nBeams, &singlePingStd);
		}

		public static unsafe float CalcBeamVelocityPrecision(float cellSize, float velocityRange, int nPings, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool broadBand, float snr, float freq, float soundSpeed, int nBeams)
		{
			double bandwidthFactor = broadBand ? 0.25 : 0.0625;
			float singlePingStd;
			// nPings is reinterpreted as unsigned, so a negative count reaches the native code as
			// a very large value. As in CalcNpings, freq is scaled by 1000 and singlePingStd is
			// discarded.
			return Module1.calcBeamVelocityPrecision(cellSize, velocityRange, (uint)nPings, (float)bandwidthFactor, snr, freq * 1000f, soundSpeed, nBeams, &singlePingStd);
		}

		// Burst intervals the 100 kHz instrument accepts: its echograms share the ping cycle with the average, so the
		// interval is a whole number of that cycle (avgInterval, the minimum average interval, 0 without average;
		// nEchograms seconds alone; at least 6 s with pulse compression, as calcMinAI), up to one hour.
		// Other frequencies have no such rule: the list is empty, which the callers read as "any interval".
		public static System.Collections.Generic.List<ushort> GetValidMiBurst(int freq, int avgInterval, int nEchograms, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bPulseCompEnb)
		{
			var valid = new System.Collections.Generic.List<ushort>();
			if (freq != 100)
				return valid;

			// The average interval is used when positive. Otherwise the step falls back to
			// nEchograms: with avgInterval 0, nEchograms 2 and pulse compression on, the step
			// rises to 6, giving 6, 12, ... 3600, which is 600 entries.
			int step = avgInterval > 0 ? avgInterval : nEchograms;
			if (bPulseCompEnb && step < 6)
				step = 6;
			// Guards the loop: with both inputs zero and no pulse compression, a zero step would
			// never advance. The step becomes 1 instead, yielding all 3600 values from 1 to 3600.
			if (step < 1)
				step = 1;

			for (int interval = step; interval <= 3600; interval += step)
				valid.Add((ushort)interval);
			return valid;
		}

		public static int GetBeamAngle(int freq)
		{
			// 55, 60, 75 and 250 give 20. Any other value, such as 1000 or an unknown frequency,
			// gives the default 25.
			switch (freq)
			{
				case 55:
				case 60:
				case 75:
				case 250:
					return 20;
				default:
					return 25;
			}
		}

		public static float GetLag(int freq, float velocityRange)
		{
			double carrier;
			double scale;
			// The split is inclusive: freq 1000 takes the first carrier and scale pair, and 1001
			// takes the second.
			if (freq <= 1000)
			{
				carrier = 1e+06;
				scale = 55555.555555555555;
			}
			else
			{
				carrier = 2e+06;
				scale = 111111.11111111111;
			}
			// The lag is inversely proportional to velocityRange, so doubling the range halves the
			// lag. A velocityRange of 0 divides by zero in double arithmetic and returns positive
			// infinity.
			return (float)(1500d / (carrier * 2d) * scale / (System.Math.Sin(0.4363323129985824) * (velocityRange * 2d)));
		}

		public static float GetBeamVelRangeHR(int freq, float fLag, int proc, int nSideCorr)
		{
			return Module1.fGetBeamVelRangeHR5(freq, fLag, proc, nSideCorr);
		}

		public static float GetBeamVelRangeHR5(int freq, float fLag, int proc, int nSideCorr)
		{
			return Module1.fGetBeamVelRangeHR5(freq, fLag, proc, nSideCorr);
		}

		public static float CalcLagHR5(int freq, float fVelRange, int proc, int nSideCorr)
		{
			return Module1.fCalcLagHR5(freq, fVelRange, proc, nSideCorr);
		}

		public static float GetMaxEchoRange(int freq)
		{
			return Module1.fGetMaxEchoRange(freq);
		}

		public static float GetMaxEchoXmit(int freq)
		{
			return Module1.fGetMaxEchoXmit(freq);
		}

		private unsafe void Update()
		{
			if (!m_dirty)
				return;

			// The native routines take their settings in different argument orders: getMemory
			// takes bottom track, burst HR, then echo, while getPower takes echo, bottom track,
			// then burst HR. Each list must match its own routine.
			Module1.getMemory(m_pPlanCfg, m_pAvgCfg, m_pBurstCfg, m_pBTrackCfg, m_pBurstHrCfg, m_pEchoCfg,
				m_pPlanCfg + 1, m_pAvgCfg + 1, m_pBurstCfg + 1, m_pBTrackCfg + 1, m_pBurstHrCfg + 1, m_pEchoCfg + 1,
				m_pAlternateCfg, m_bAhrsInstalled, m_pMemResult);

			Module1.getPower(m_pPlanCfg, m_pAvgCfg, m_pBurstCfg, m_pEchoCfg, m_pBTrackCfg, m_pBurstHrCfg,
				m_pPlanCfg + 1, m_pAvgCfg + 1, m_pBurstCfg + 1, m_pEchoCfg + 1, m_pBTrackCfg + 1, m_pBurstHrCfg + 1,
				m_pAlternateCfg, m_bAhrsInstalled, m_bIceFirmware, m_fBatteryVoltage, m_pPowerResult);

			// Cleared only after both calculations have run, so results are reused by later
			// getters until the next setter call.
			m_dirty = false;
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
		{
			// The native blocks are freed only on the disposing path (A_0 true). A call with false
			// frees nothing.
			if (A_0)
			{
				Disposenative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// The native blocks have already been released, so finalization is suppressed for this
			// object.
			System.GC.SuppressFinalize(this);
		}
	}
}
