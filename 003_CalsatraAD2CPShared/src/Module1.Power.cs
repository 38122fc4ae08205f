// Module1 pieces that the decompiled Module1.Calculator.cs calls but does not hold: the burst power
// calculators and getPower. Rebuilt from calcPowerUsageCP/CPBT, calcHREnergy, calcEchoPingEnergy and getMemory;
// the vendor's exact formula is not in the tree. Powers are in W, getPower stores mW (BBPShared scales by 0.001).
using System;

internal static partial class Module1
{
    /// <summary>
    /// Average power of one burst configuration. It looks up per-frequency constants, builds the
    /// energy of one sample from velocity pings, altimeter, echo sounder and sensors, multiplies by
    /// the sample count, and divides by the burst interval. It then adds the sampling share of
    /// active power and an idle term, and finally scales by 1.15.
    /// </summary>
    internal static unsafe float calcPowerUsageBurst(
        int freq,
        float BD,
        float CS,
        int NC,
        int NB,
        float PL,
        float SR,
        int nPing,
        int NS,
        int MIBURST,
        bool alti,
        int beam5,
        float velRange,
        float velRange5,
        float slantCorrection,
        float nomBatteryVoltage,
        bool bDisv,
        float altiStart,
        float altiEnd,
        bool bEcho,
        _EchoSettings* pEchoCfg,
        int hr,
        int hr5,
        t_burstHRSettings* pBrtHR,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        float txGain = 0f, altiTxGain = 0f, activePower = 0f, rxBase = 0f, rxPerBeam = 0f, txOffset = 0f, minPowerLevel = 0f;
        // For a frequency not in burstConstants' table, the seven constants keep the 0 they were
        // initialised to here.
        burstConstants(freq, &txGain, &altiTxGain, &activePower, &rxBase, &rxPerBeam, &txOffset, &minPowerLevel);

        // txGain becomes the slope above txOffset, which txScale adds back. At 500 kHz this is 30
        // - 0.96 = 29.04, so PL 0 gives txScale 30.
        txGain = (float)((double)txGain - txOffset);

        // one burst lasts NS / SR seconds and repeats every MIBURST seconds (0: continuous)
        var duration = SR > 0f ? (float)(NS / (double)SR) : 0f;
        // The interval is never shorter than the burst. NS 2048 at SR 4 lasts 512 s, so MIBURST 0
        // or 300 gives 512 and MIBURST 3600 gives 3600.
        float burstInterval = MIBURST > duration ? MIBURST : duration;
        // With zero samples, or a zero rate and MIBURST 0, there is nothing to average, so the
        // power is 0.
        if (burstInterval <= 0f)
        {
            return 0f;
        }

        // Active power counts only the sampling share of the interval: 512 s of 3600 at 0.05 W
        // gives about 0.0071 W.
        var avgActivePower = (float)(duration * (double)activePower / burstInterval);

        // Levels at or below -100 pass unchanged. Others below the table minimum are raised to it,
        // so -30 becomes -20.
        if (PL > -100f && PL < (double)minPowerLevel)
        {
            PL = minPowerLevel;
        }

        // Converts dB to linear. PL -10 at 500 kHz gives 0.1 × 29.04 + 0.96 = 3.864.
        var txScale = (float)((float)Math.Pow(10.0, PL / 10f) * (double)txGain + txOffset);
        // A non-zero beam5 makes one of the NB beams vertical and the rest slanted. The slanted
        // count is floored at 0 so NB 0 with beam5 set stays non-negative.
        var nVertical = beam5 != 0 ? 1 : 0;
        var nSlanted = NB - nVertical;
        if (nSlanted < 0)
        {
            nSlanted = 0;
        }

        // energy of one velocity ping of all beams
        var ePing = 0f;
        // bDisv skips all velocity ping energy, while the altimeter, echo and sensor terms still
        // count.
        if (!bDisv)
        {
            float EpingHR, ErecvHR, Eensavg;
            if (nSlanted > 0)
            {
                // Slanted beams use the HR energy only when hr is set and an HR block is given.
                // Otherwise they use the broadband formula with velRange and slantCorrection.
                if (hr != 0 && pBrtHR != null)
                {
                    calcHREnergy(freq, nSlanted, 0, pBrtHR, &EpingHR, &ErecvHR, &Eensavg);
                    ePing += EpingHR + ErecvHR + Eensavg;
                }
                else
                {
                    ePing += burstPingEnergy(freq, nSlanted, CS, NC, velRange, slantCorrection, txScale, rxPerBeam, rxBase);
                }
            }

            if (nVertical > 0)
            {
                if (hr5 != 0 && pBrtHR != null)
                {
                    // The vertical beam is controlled by hr5, passes 1 where the slanted call
                    // passes 0, and falls back to velRange5 with a slant correction of 1.
                    calcHREnergy(freq, 1, 1, pBrtHR, &EpingHR, &ErecvHR, &Eensavg);
                    ePing += EpingHR + ErecvHR + Eensavg;
                }
                else
                {
                    ePing += burstPingEnergy(freq, 1, CS, NC, velRange5, 1f, txScale, rxPerBeam, rxBase);
                }
            }
        }

        double dFreq = freq;
        float eAlti = 0f;
        if (alti)
        {
            // The altimeter window comes from altiEnd alone: altiEnd 30 gives 0.04.
            var altiWindow = altiEnd / 750f;
            // 1000 kHz uses a 0.05 pulse length, and every other frequency 0.1.
            var altiPulseLength = freq == 1000 ? 0.05f : 0.1f;
            var altiPowerExponent = altiPowerLevel(freq, bIceFirmware) / 10f;
            // A transmit term from the altimeter power level and altiTxGain, plus three terms
            // proportional to the window, the last two also scaling with freq.
            eAlti = (float)((float)((float)Math.Pow(10.0, altiPowerExponent) * (double)altiTxGain * altiPulseLength / 750.0 + 0.005693) +
                            (double)(float)(altiWindow * 0.5879999995231628) +
                            (float)(altiWindow * 9.360000063907137E-08 * 1000000.0 * dFreq * 0.0625 / 250.0) +
                            (float)(altiWindow * 0.3 * 0.0015 * dFreq / 40.0));
        }

        float eEcho = 0f;
        if (bEcho && pEchoCfg != null)
        {
            float tPulseComp;
            // Up to three echograms, each with a 12-byte slot. Echogram n adds calcEchoPingEnergy
            // only if the ushort at offset 8 + 12(n-1) is non-zero, so echogram 2 is tested at 20
            // and echogram 3 at 32.
            for (ushort echogram = 1; echogram <= 3; echogram++)
            {
                if (*(ushort*)((nint)pEchoCfg + 8 + (echogram - 1) * 12) != 0)
                {
                    eEcho += calcEchoPingEnergy(pEchoCfg, echogram, &tPulseComp);
                }
            }
        }

        // one altimeter, echo-sounder and sensor sample per burst sample
        var eSensors = bAHRSinstalled ? 0f : (float)(NS * 0.003648000070825219);
        // Pings scale with NS × nPing, while altimeter and echo scale with NS only. ePing 0.01
        // with nPing 1 and NS 2048 gives 20.48 before the other terms.
        var energy = (double)ePing * NS * nPing + (double)eAlti * NS + (double)eEcho * NS + eSensors;
        var v = (float)(energy / burstInterval + avgActivePower);

        // An idle gap exists only when MIBURST exceeds the burst duration.
        if (burstInterval > duration)
        {
            var idle = burstInterval - duration;
            if (bAHRSinstalled)
            {
                // The gap is raised to at least 60 s, which makes the next test pass, so this
                // branch adds 1/burstInterval: about 0.00028 for a 3600 s interval.
                idle = idle > 60f ? idle : 60f;
                v = (float)(v + (idle >= 60f ? 1.0 / burstInterval : (double)idle * activePower / burstInterval));
            }
            else
            {
                // A gap of 10 s or more adds 1/burstInterval. A shorter gap adds its share of
                // active power, so 5 s in a 517 s interval at 0.05 W adds about 0.00048.
                v = (float)(v + (idle >= 10f ? 1.0 / burstInterval : (double)idle * activePower / burstInterval));
            }
        }

        // The 1.15 factor applies after the idle term, so 0.1 W becomes 0.115.
        return (float)(v * 1.15);
    }

    /// <summary>
    /// Burst power with bottom tracking. The burst part comes from calcPowerUsageBurst with the
    /// same arguments. When BottomTrack is set, one bottom-track ping's energy per sample is
    /// averaged over the same interval, scaled by its own 1.15, and added.
    /// </summary>
    internal static unsafe float calcPowerUsageBurstBT(
        int freq,
        float BD,
        float CS,
        int NC,
        int NB,
        float PL,
        float SR,
        int nPing,
        int NS,
        int MIBURST,
        bool alti,
        int beam5,
        float velRange,
        float velRange5,
        float slantCorrection,
        float nomBatteryVoltage,
        bool BottomTrack,
        float RangeBT,
        float PLBT,
        float VRBT,
        int NB_BT,
        bool bDisv,
        float altiStart,
        float altiEnd,
        bool bEcho,
        _EchoSettings* pEchoCfg,
        int hr,
        int hr5,
        t_burstHRSettings* pBrtHR,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        var v = calcPowerUsageBurst(freq, BD, CS, NC, NB, PL, SR, nPing, NS, MIBURST, alti, beam5, velRange, velRange5,
            slantCorrection, nomBatteryVoltage, bDisv, altiStart, altiEnd, bEcho, pEchoCfg, hr, hr5, pBrtHR, bIceFirmware, bAHRSinstalled);
        if (!BottomTrack)
        {
            return v;
        }

        // The constants and interval are recomputed here rather than returned by
        // calcPowerUsageBurst, so the two must use the same table and interval rule.
        float txGain = 0f, altiTxGain = 0f, activePower = 0f, rxBase = 0f, rxPerBeam = 0f, txOffset = 0f, minPowerLevel = 0f;
        float minPulseRange, maxPulseRange;
        burstConstants(freq, &txGain, &altiTxGain, &activePower, &rxBase, &rxPerBeam, &txOffset, &minPowerLevel);
        txGain = (float)((double)txGain - txOffset);
        // shortest and longest bottom-track pulse range, as calcPowerUsageCPBT
        switch (freq)
        {
            // Each frequency group has its own shortest and longest pulse range, and unlisted
            // frequencies take 2 and 10.
            case 55:
            case 60:
            case 75:
                minPulseRange = 10f;
                maxPulseRange = 100f;
                break;
            case 100:
            case 250:
                minPulseRange = 4f;
                maxPulseRange = 15f;
                break;
            case 1000:
                minPulseRange = 1f;
                maxPulseRange = 7.5f;
                break;
            default:
                minPulseRange = 2f;
                maxPulseRange = 10f;
                break;
        }

        var duration = SR > 0f ? (float)(NS / (double)SR) : 0f;
        float burstInterval = MIBURST > duration ? MIBURST : duration;
        if (burstInterval <= 0f)
        {
            // With no interval, calcPowerUsageBurst has returned 0, and that is returned
            // unchanged.
            return v;
        }

        // PL is clamped as in calcPowerUsageBurst, but here it only feeds the low-frequency
        // transmit formula.
        if (PL > -100f && PL < (double)minPowerLevel)
        {
            PL = minPowerLevel;
        }

        // The pulse range is half of RangeBT, held within the frequency's limits. At 500 kHz (the
        // default row), RangeBT 50 gives 25, which is clamped to 10, and RangeBT 3 gives 1.5,
        // which is raised to 2.
        var xmitTime = calcExactXmitTime((float)fmax(minPulseRange, fminf(maxPulseRange, RangeBT * 0.5f)), VRBT, 0.25f, freq, slantCorrection);
        float txEnergy;
        // Above 250 kHz, transmit uses PLBT with the table gain and offset. At or below 250 kHz,
        // the burst's PL also enters through 10^((PL-PLBT)/20), with 396 and 4 in place of the
        // table values.
        if (freq > 250)
        {
            txEnergy = (float)(((float)Math.Pow(10.0, PLBT / 10f) * (double)txGain + txOffset) * xmitTime + 0.005693);
        }
        else
        {
            txEnergy = (float)(((float)Math.Pow(10.0, (float)((PL - (double)PLBT) / 20.0)) * ((float)Math.Pow(10.0, PLBT / 10f) * 396.0) + 4.0) * xmitTime + 0.005693);
        }

        double dFreq = freq;
        float btBeams = NB_BT;
        // The window spans RangeBT scaled by slantCorrection. NB_BT multiplies the receive,
        // transmit and processing terms, and the last term falls as VRBT rises.
        var window = (float)(slantCorrection * (double)RangeBT / 750.0);
        var eBT = (float)((float)(window * (btBeams * (double)rxPerBeam + rxBase)) +
                          (double)(float)(btBeams * (double)txEnergy) +
                          (float)(window * 9.360000063907137E-08 * btBeams * 1000000.0 * dFreq * 0.25 / 250.0) +
                          (float)((1.07 - VRBT * 0.07) * (RangeBT / 30.0 * 0.04884) * (NB_BT * 0.25) * dFreq / 1000.0));

        // one bottom-track ping per burst sample
        return (float)(v + (double)eBT * NS / burstInterval * 1.15);
    }

    // transmit scale, altimeter transmit scale, active power, receive base and per beam, transmit offset,
    // lowest power level: the table of calcPowerUsageCP
    private static unsafe void burstConstants(int freq, float* txGain, float* altiTxGain, float* activePower, float* rxBase, float* rxPerBeam, float* txOffset, float* minPowerLevel)
    {
        // 55-250 share one row, 333-600 another, and 1000 has a third. Any other value returns
        // with the outputs untouched, so callers initialise them first.
        switch (freq)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                *txGain = 400f;
                *altiTxGain = 120f;
                *activePower = 0.055f;
                *rxBase = 0.552f;
                *rxPerBeam = 0.036f;
                *txOffset = 6.12f;
                *minPowerLevel = -20f;
                break;
            case 333:
            case 400:
            case 500:
            case 600:
                *txGain = 30f;
                *altiTxGain = 30f;
                *activePower = 0.05f;
                *rxBase = 0.745f;
                *rxPerBeam = 0.01f;
                *txOffset = 0.96f;
                *minPowerLevel = -20f;
                break;
            // Differs from the 333-600 row only in rxBase: 0.805 against 0.745.
            case 1000:
                *txGain = 30f;
                *altiTxGain = 30f;
                *activePower = 0.05f;
                *rxBase = 0.805f;
                *rxPerBeam = 0.01f;
                *txOffset = 0.96f;
                *minPowerLevel = -20f;
                break;
        }
    }

    // one broadband ping of nb parallel beams: transmit, receive and processing, as calcPowerUsageCP unmuxed
    private static float burstPingEnergy(int freq, int nb, float CS, int NC, float velRange, float slantCorrection, float txScale, float rxPerBeam, float rxBase)
    {
        // Transmit time comes from cell size and velocity range. Each of the nb beams pays txScale
        // over that time plus a fixed 0.005693.
        var xmitTime = calcExactXmitTime(CS, velRange, 0.25f, freq, slantCorrection);
        var txEnergy = (float)((double)txScale * xmitTime + 0.005693);
        float nCells = NC;
        // The window is NC cells of CS scaled by slantCorrection: 20 cells of 2 at correction 1
        // gives 40/750 ≈ 0.0533.
        var window = (float)(nCells * (double)CS * slantCorrection / 750.0);
        float nBeams = nb;
        // At 500 kHz, 4 beams give (0.04 + 0.745) × 0.0533 ≈ 0.0419.
        var rxEnergy = (float)((nBeams * (double)rxPerBeam + rxBase) * window);
        double dFreq = freq;
        // The last term grows with beams times cells and does not depend on frequency.
        return (float)((float)(nBeams * (double)txEnergy) + (double)rxEnergy +
                       (float)(window * 9.360000063907137E-08 * nBeams * 1000000.0 * dFreq * 0.25 / 250.0) +
                       (float)(nBeams * 0.28999999165534973 * nCells * 2.8E-05));
    }

    /// <summary>
    /// Fills seven floats in pResult: the first plan's plan, burst and avg power at 0-2, the second
    /// plan's at 3-5, and the total at 6. It returns -1 on a null result or a failed getMemory, and
    /// 0 otherwise.
    /// </summary>
    internal static unsafe int getPower(
        t_planSettings* pPlanCfg,
        t_avgSettings* pAvgCfg,
        t_burstSettings* pBurstCfg,
        _EchoSettings* pEchoCfg,
        t_bottonTrackSettings* pBTrackCfg,
        t_burstHRSettings* pBrtHR,
        t_planSettings* pPlan1Cfg,
        t_avgSettings* pAvg1Cfg,
        t_burstSettings* pBurst1Cfg,
        _EchoSettings* pEcho1Cfg,
        t_bottonTrackSettings* pBTrack1Cfg,
        t_burstHRSettings* pBrtHR1,
        t_alternateSettings* pAlternateCfg,
        bool bAHRSinstalled,
        bool bIceFirmware,
        float fBattery,
        t_resultPower* pResult)
    {
        if (pResult == null)
        {
            return -1;
        }

        t_resultMemory memory;
        // Memory is computed first because each part's storage rate adds to its power.
        if (getMemory(pPlanCfg, pAvgCfg, pBurstCfg, pBTrackCfg, pBrtHR, pEchoCfg, pPlan1Cfg, pAvg1Cfg, pBurst1Cfg, pBTrack1Cfg, pBrtHR1, pEcho1Cfg, pAlternateCfg, bAHRSinstalled, &memory) != 0)
        {
            return -1;
        }

        var mem = (float*)&memory;
        var result = (float*)pResult;
        // A zero first byte in the alternate block means a single plan. That plan is computed with
        // runTime and cycleTime 0, and the second plan's slots are zeroed.
        if (*(byte*)pAlternateCfg == 0)
        {
            getPlanPower(pPlanCfg, pAvgCfg, pBurstCfg, pEchoCfg, pBTrackCfg, pBrtHR, 0f, 0f, fBattery, bIceFirmware, bAHRSinstalled, mem, result);
            result[3] = 0f;
            result[4] = 0f;
            result[5] = 0f;
            result[6] = result[0];
            return 0;
        }

        // The cycle is the sum of the floats at offsets 4, 8, 12 and 16, and the run times are the
        // floats at 4 and 12. Values of 3600, 600, 1800 and 600 give a 6600 s cycle.
        var run = *(float*)((nint)pAlternateCfg + 4);
        var run1 = *(float*)((nint)pAlternateCfg + 12);
        var cycleTime = (float)((double)*(float*)((nint)pAlternateCfg + 8) + run + run1 + *(float*)((nint)pAlternateCfg + 16));
        getPlanPower(pPlanCfg, pAvgCfg, pBurstCfg, pEchoCfg, pBTrackCfg, pBrtHR, run, cycleTime, fBattery, bIceFirmware, bAHRSinstalled, mem, result);
        // The second plan reads and writes the upper halves, mem + 3 and result + 3, with run1.
        getPlanPower(pPlan1Cfg, pAvg1Cfg, pBurst1Cfg, pEcho1Cfg, pBTrack1Cfg, pBrtHR1, run1, cycleTime, fBattery, bIceFirmware, bAHRSinstalled, mem + 3, result + 3);
        // Only the alternate total adds fBattery × 0.115. For example, 10 mW and 20 mW with
        // fBattery 14 give 31.61.
        result[6] = (float)(result[0] + (double)result[3] + fBattery * 0.11499999999999999);
        return 0;
    }

    // Fills plan, burst and avg power (mW) of one plan. runTime 0: the plan runs alone, powers are averaged over its
    // measurement intervals by calcPowerUsagePlan; otherwise the plan runs runTime seconds of an alternate cycle of
    // cycleTime seconds and its active measurements (getActiveCycles) are averaged over the cycle.
    private static unsafe void getPlanPower(
        t_planSettings* pPlan,
        t_avgSettings* pAvg,
        t_burstSettings* pBrt,
        _EchoSettings* pEchoCfg,
        t_bottonTrackSettings* pBTrack,
        t_burstHRSettings* pBrtHR,
        float runTime,
        float cycleTime,
        float fBattery,
        bool bIceFirmware,
        bool bAHRSinstalled,
        float* pMemory,
        float* pResult)
    {
        // A non-zero cycleTime selects alternate mode, and each calculator gets !alternate as its
        // fourth argument.
        var alternate = cycleTime > 0f;
        // Plan block layout: enable bytes at offsets 0 and 8, and the int intervals MICP and
        // MIBURST at 4 and 12. AI is the int at avg offset 20, and NS and SR are at burst offsets
        // 8 and 24.
        var avgEn = *(byte*)pPlan;
        var burstEn = *(byte*)((nint)pPlan + 8);
        var MICP = *(int*)((nint)pPlan + 4);
        var MIBURST = *(int*)((nint)pPlan + 12);
        var AI = *(int*)((nint)pAvg + 20);
        var NS = *(int*)((nint)pBrt + 8);
        var SR = *(float*)((nint)pBrt + 24);

        var P_avg = 0f;
        if (avgEn != 0)
        {
            // The bottom-track calculator is used only when the flag byte (avg offset 45, burst
            // offset 49) is set and a bottom-track block is given.
            P_avg = *(byte*)((nint)pAvg + 45) != 0 && pBTrack != null
                ? calcPowerUsageAverageBT(pPlan, pAvg, pBTrack, !alternate, fBattery, bIceFirmware, bAHRSinstalled)
                : calcPowerUsageAverage(pPlan, pAvg, !alternate, fBattery, bIceFirmware, bAHRSinstalled);
        }

        var P_burst = 0f;
        if (burstEn != 0)
        {
            P_burst = *(byte*)((nint)pBrt + 49) != 0 && pBTrack != null
                ? calcPowerUsageBurstSettingsBT(pPlan, pBrt, pBTrack, !alternate, fBattery, pEchoCfg, pBrtHR, bIceFirmware, bAHRSinstalled)
                : calcPowerUsageBurstSettings(pPlan, pBrt, !alternate, fBattery, pEchoCfg, pBrtHR, bIceFirmware, bAHRSinstalled);
        }

        float P_plan;
        if (!alternate)
        {
            P_plan = calcPowerUsagePlan(avgEn, MICP, AI, P_avg, burstEn, MIBURST, SR, (uint)NS, P_burst, fBattery, bAHRSinstalled);
        }
        else
        {
            // P_avg and P_burst are the powers while measuring: energy of the measurements in the run, over the cycle
            var burstDuration = SR > 0f ? (float)(NS / (double)SR) : 0f;
            // getActiveCycles' count times P_avg × AI, over the cycle. For example, 10 × 0.5 W ×
            // 60 s / 6600 ≈ 0.0455 W.
            P_avg = (float)(getActiveCycles(avgEn, AI, MICP, (int)runTime) * (double)P_avg * AI / cycleTime);
            // The same as for avg, with the burst duration in place of AI.
            P_burst = (float)(getActiveCycles(burstEn, burstDuration, MIBURST, (int)runTime) * (double)P_burst * burstDuration / cycleTime);
            P_plan = P_avg + P_burst;
            if (avgEn != 0 && burstEn != 0)
            {
                // When both modes are enabled, getConcurrentPwrWaitMode's value is subtracted from
                // their sum.
                P_plan -= getConcurrentPwrWaitMode((int)cycleTime, (int)runTime, (int)(cycleTime - runTime), AI, MICP, burstDuration, MIBURST);
            }

            if (bAHRSinstalled)
            {
                // With AHRS, 0.23805 W is added for the run's share of the cycle: runTime 3600 of
                // 6600 adds about 0.130.
                P_plan = (float)(P_plan + runTime * 0.23804999887943268 / cycleTime);
            }
        }

        // memory result: plan, burst, avg in MB per hour, the same order as the power result
        pResult[0] = (float)(P_plan * 1000.0 + calcStoragePower(pMemory[0]));
        // Each slot is the part's power converted from W to mW, plus calcStoragePower of its
        // memory rate. P_burst 0.05 gives 50 plus storage.
        pResult[1] = (float)(P_burst * 1000.0 + calcStoragePower(pMemory[1]));
        // Same conversion as slot 1, using the avg memory rate in pMemory[2].
        pResult[2] = (float)(P_avg * 1000.0 + calcStoragePower(pMemory[2]));
    }
}
