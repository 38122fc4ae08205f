using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
#if CRT_MODULE_INIT // namespace of the C runtime start-up helpers, not in the tree
using b;
#endif

internal static partial class Module1
{
#if CRT_MODULE_INIT // non-generic Progress of the C runtime is not in the tree
    [FixedAddressValueType] internal static Progress initProgress1;
#endif
    [FixedAddressValueType] internal static int uninitializeStarted;
#if CRT_MODULE_INIT // non-generic Progress of the C runtime is not in the tree
    [FixedAddressValueType] internal static Progress initProgress2;
#endif
    [FixedAddressValueType] internal static int domainInitialized;
#if CRT_MODULE_INIT // non-generic Progress of the C runtime is not in the tree
    [FixedAddressValueType] internal static Progress initProgress3;
#endif
    [FixedAddressValueType] internal static bool startupFlag;
#if CRT_MODULE_INIT // non-generic Progress of the C runtime is not in the tree
    [FixedAddressValueType] internal static Progress initProgress4;
#endif
    [FixedAddressValueType] internal static unsafe delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType] internal static unsafe void* lockHandle;
    [FixedAddressValueType] internal static int lockRefCount;
    [FixedAddressValueType] internal static uint __exit_list_size_app_domain;
    [FixedAddressValueType] internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")][SuppressUnmanagedCodeSecurity][SecurityCritical][ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)] public static extern unsafe void* DecodePointer(void* _Ptr);
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")][SuppressUnmanagedCodeSecurity][SecurityCritical][ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)] public static extern unsafe void* EncodePointer(void* _Ptr);
    internal static float fminf(float p0, float p1) => MathF.Min(p0, p1);
    internal static double ldexp(double p0, int p1) => Math.ScaleB(p0, p1);
    internal static double fmax(double p0, double p1) => Math.Max(p0, p1);
    internal static unsafe void* newArray(uint p0) => Marshal.AllocHGlobal((nint)p0).ToPointer();
    internal static unsafe void delete(void* p0) => Marshal.FreeHGlobal((nint)p0);
    internal static unsafe void* @new(uint p0) => Marshal.AllocHGlobal((nint)p0).ToPointer();
#if CRT_MODULE_INIT // C runtime imports with no library or no body (the type would not load); the math uses none of them
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity] internal static extern unsafe void* _getFiberPtrId();
    [MethodImpl(MethodImplOptions.Unmanaged)][DllImport("", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)][SuppressUnmanagedCodeSecurity] internal static extern void _cexit();
    [MethodImpl(MethodImplOptions.Unmanaged)][DllImport("", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)][SuppressUnmanagedCodeSecurity] internal static extern void Sleep(uint p0);
    [MethodImpl(MethodImplOptions.Unmanaged)][DllImport("", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)][SuppressUnmanagedCodeSecurity] internal static extern void abort();
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity] internal static extern void __security_init_cookie();
    [MethodImpl(MethodImplOptions.Unmanaged)][DllImport("", EntryPoint = "" + "__" + ("__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "__" + "F" + "ra" + "me" + "" + "Unwi" + "" + "n" + "" + "dFilt" + "er" + ""), SetLastError = true, CallingConvention = CallingConvention.Cdecl)][SuppressUnmanagedCodeSecurity] internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
#endif

    internal static float ceilf(float _X) => (float)Math.Ceiling(_X);

    internal static float floorf(float _X) => (float)Math.Floor(_X);

    internal static float ldexpf(float _X, int _Y) => (float)ldexp(_X, _Y);

    internal static float logf(float _X) => (float)Math.Log(_X);

    internal static float powf(float _X, float _Y) => (float)Math.Pow(_X, _Y);

    internal static float calcExactXmitTime(float CS, float VR, float BW, int Fc, float slantCorrection)
    {
        CS = (float)(CS * (double)slantCorrection);
        float fs;
        switch (Fc)
        {
            case 55:
                fs = 55555.555f;
                if (BW > 0.24)
                {
                    fs = 62500f;
                }
                break;
            case 75:
                fs = 76923.08f;
                break;
            default:
                fs = (float)(Fc * 1000d);
                if (fs < 56000f && BW > 0.24)
                {
                    fs = 62500f;
                }
                break;
        }

        var num5 = 1500.0 / (VR * 4.0);
        var num1 = num5 > 0.0 ? num5 + 0.5 : num5 - 0.5;
        var num2 = (int)(uint)num1;
        num2 -= num2 % 4;
        var num = CS / 1500.0 * 2.0 * fs;
        var num3 = num > 0.0 ? num + 0.5 : num - 0.5;
        var ratio = (float)(uint)num3 / (double)(float)num2;
        var rounded = ratio > 0.0 ? ratio + 0.5 : ratio - 0.5;
        var nChirps = (uint)rounded;
        nChirps = nChirps >= 2U ? nChirps : 2U;
        return (float)((float)(uint)((int)nChirps * num2) / (double)fs);
    }

    internal static int calcMinSinglePingDurationSec(float cellSize, int nCells, float blankingDistance)
    {
        return (float)(((float)(nCells + 1) * (double)cellSize + blankingDistance) * 1.0642 + 25.0) > 750f ? 2 : 1;
    }

    internal static int calcMinAI(int freq, float cellSize, int nCells, float blankingDistance, int mux, int nBeams, bool bAlti, bool bIce, bool bBurst, int nEchograms, bool bPulseCompEnb)
    {
        var num = calcMinSinglePingDurationSec(cellSize, nCells, blankingDistance);
        var num3 = num;

        if (mux != 0 && (freq == 55 || freq == 75))
        {
            num3 = num * nBeams;
        }

        if (freq == 250)
        {
            if (bBurst)
            {
                if (mux != 0)
                {
                    num3 = nBeams / 2 * num3;
                }

                if (bAlti)
                {
                    num3 += 1;
                }

                if (bIce)
                {
                    num3 += 1;
                }
            }
        }
        else if (freq == 100)
        {
            if (mux != 0)
            {
                num3 = nBeams / 2 * num;
            }

            if (bBurst && nEchograms != 0)
            {
                num3 = nEchograms + num3;
                if (bPulseCompEnb)
                {
                    num3 = num3 <= 6 ? 6 : num3;
                }
            }
        }

        if (cellSize > 21f && mux == 0)
        {
            num3 = num3 != 1 ? num3 : 2;
        }

        return num3;
    }

    internal static int calcMaxPingsAI(
        int freq,
        int averageInterval,
        float cellSize,
        int nCells,
        float blankingDistance,
        int mux,
        int nBeams,
        bool bAlti,
        bool bIce,
        bool bBurst,
        int nEchograms,
        bool bPulseCompEnb,
        bool bUplooking)
    {
        var num = 1;
        if (freq == 1000)
        {
            if (mux == 0)
            {
                num = 4;
            }
        }
        else if (freq == 500 && mux == 0)
        {
            num = bAlti ? 3 : 4;
            if (bIce)
            {
                --num;
            }
        }

        var num1 = bUplooking ? 1 : num;
        return (int)((float)(num1 * averageInterval) /
                     (double)(float)calcMinAI(freq, cellSize, nCells, blankingDistance, mux, nBeams, bAlti, bIce, bBurst, nEchograms, bPulseCompEnb));
    }

    internal static int calcActualAI(
        int freq,
        int desiredAI,
        int nPings,
        float cellSize,
        int nCells,
        float blankingDistance,
        int mux,
        int nBeams,
        bool bAlti,
        bool bIce,
        bool bBurst,
        int nEchograms,
        bool bPulseCompEnb,
        int MIBURST)
    {
        var num2 = calcMinAI(freq, cellSize, nCells, blankingDistance, mux, nBeams, bAlti, bIce, bBurst, nEchograms, bPulseCompEnb);

        if (nPings <= desiredAI)
        {
            if (nPings == 1)
            {
                return num2;
            }

            var num3 = desiredAI / nPings;
            if (freq == 100 && bBurst && num3 > MIBURST)
            {
                num3 = num3 / MIBURST * MIBURST;
            }

            return num3 * nPings;
        }

        return num2 * nPings / (int)(float)Math.Ceiling((float)((float)nPings / (double)(float)desiredAI));
    }

    internal static int calcMaxNSburst(int MIBURST, float SR, int nSamples)
    {
        return MIBURST != 0 ? (int)((float)MIBURST * (double)SR) : 2000000;
    }

    internal static float calcMaxSRburst(
        int planFreq,
        int NB,
        bool bAvg,
        bool bAltimeter,
        bool bBottomTrack,
        bool bHR,
        bool bHR5,
        bool bHRevr,
        int nEchoFreq,
        bool bDisv)
    {
        float num;
        switch (planFreq)
        {
            case 100:
            {
                return 1f;
            }

            case 250:
            case 333:
            {
                num = 3f;
                if (bAvg || bAltimeter || bBottomTrack || NB == 5)
                {
                    num = 1f;
                }

                break;
            }

            case 500:
            case 1000:
            {
                num = planFreq == 500 ? 8f : 16f;
                num = bAvg ? (float)(num * 0.5) : num;
                short num3 = 0;
                if (!bDisv)
                {
                    num3 = NB != 5 ? (short)1 : (short)2;
                }

                num3 = bAltimeter ? (short)(num3 + 1) : num3;
                var num4 = bBottomTrack ? num3 + 1 : num3;
                num = (float)ldexp(1.0, (int)(float)Math.Floor((float)((float)Math.Log((float)(num / (double)(short)((short)num4 + nEchoFreq))) / (double)(float)Math.Log(2.0))));
                break;
            }

            default:
            {
                return 0f;
            }
        }

        if (planFreq == 1000 && bHRevr)
        {
            if (bHR || bHR5)
            {
                var b = num;
                if (bHR5)
                {
                    b = 16f;
                }

                if (bHR)
                {
                    b = 4f;
                }

                num = fminf(num, b);
            }
        }

        if (nEchoFreq != 0)
        {
            num = fminf(num, 4f);
        }

        return (float)Math.Floor(num);
    }

    internal static int calcMaxPingsBurst(
        int planFreq,
        float SR,
        int NB,
        bool bAvg,
        bool bAltimeter,
        bool bBottomTrack,
        bool bHR,
        bool bHR5,
        bool bHRevr,
        int nEchoFreq)
    {
        int num;
        switch (planFreq)
        {
            case 100:
                return 1;
            case 250:
            case 333:
                num = 3;
                break;
            case 400:
                num = 6;
                break;
            case 500:
            case 600:
                num = 8;
                break;
            case 1000:
                num = 16;
                break;
            default:
                return 0;
        }

        if (planFreq == 250 || planFreq == 333)
        {
            num = bAvg ? num - 1 : num;
        }
        else
        {
            num = bAvg ? num / 2 : num;
        }

        var num1 = (int)((float)num / (double)SR);
        if (NB != 5)
        {
            if (bAltimeter)
            {
                --num1;
            }

            if (bBottomTrack)
            {
                --num1;
            }

            num1 -= nEchoFreq;
        }
        else
        {
            if (bAltimeter || bBottomTrack)
            {
                --num1;
            }

            num1 -= nEchoFreq;
            num1 /= 2;
        }

        if (num1 > 1 && bHRevr && (bHR || bHR5))
        {
            return 1;
        }

        return num1 < 0 ? 0 : num1;
    }

    internal static float calcMemoryUsagePerMICP(
        int NC,
        int NB,
        int nPing,
        int AI,
        int dataFormat,
        bool bAltimeter,
        bool bBottomTrack,
        int dfBottomTrack,
        bool bAHRSinstalled)
    {
        const bool bl = true;
        var num2 = nPing <= AI ? nPing : AI;

        float num1;
        switch (dataFormat)
        {
            case 0:
                num1 = 50f;
                break;
            case 2:
                num1 = 80f;
                break;
            case 3:
                num1 = 86f;
                break;
            case 7:
                num1 = 168f;
                break;
            default:
                return -1f;
        }

        var num = (float)((float)(NC * NB << 2) + (double)num1);
        if (dataFormat == 7)
        {
            num = (float)((float)(NC * 3) + (double)num);
        }

        if (bAltimeter == bl && dataFormat == 3)
        {
            num += 28f;
        }

        if (bAHRSinstalled == bl && dataFormat == 3)
        {
            num += 64f;
        }

        if (bBottomTrack)
        {
            if (dfBottomTrack is not (20 or 199))
            {
                return -1f;
            }

            num = (float)(calcMemoryUsageBottomTrackSample(NB, dfBottomTrack) + (double)num);
        }

        if (AI > 1 && nPing != 1 && dataFormat != 7)
        {
            return (float)((float)(uint)num2 * (double)num + num + (float)NC + 32.0);
        }

        return (float)((float)(uint)num2 * (double)num);
    }

    internal static unsafe float calcMemoryUsagePerMIBURST(
        int NC,
        int Nbeams,
        int nSamples,
        int dataFormat,
        bool bAltimeter,
        bool bBottomTrack,
        int dfBottomTrack,
        bool bDisv,
        bool bEcho,
        _EchoSettings* pEcho,
        bool bAHRSinstalled)
    {
        bool bl1 = true;
        int num7 = Nbeams != 5 ? Nbeams : 4;

        float num2;

        switch (dataFormat)
        {
            case 0:
                num2 = 50f;
                break;
            case 2:
                num2 = 80f;
                break;
            case 3:
                num2 = 86f;
                break;
            default:
                return -1f;
        }

        if (!bDisv)
        {
            if (Nbeams == 5)
            {
                num2 *= 2f;
                num2 = (float)((float)(NC << 2) + (double)num2);
            }

            num2 = (float)((float)(num7 * NC << 2) + (double)num2);
        }

        if (bAltimeter == bl1 && dataFormat == 3)
        {
            num2 += 28f;
        }

        if (bAHRSinstalled == bl1 && dataFormat == 3)
        {
            num2 += 64f;
        }

        if (bBottomTrack)
        {
            if (dfBottomTrack is not (20 or 199))
            {
                return -1f;
            }

            num2 = (float)(calcMemoryUsageBottomTrackSample(num7, dfBottomTrack) + (double)num2);
        }

        if (bEcho)
        {
            int num6 = bAHRSinstalled ? 64 : 0;
            var nBins = *(ushort*)((nint)pEcho + 4);
            float num12 = nBins * 2 + num6 + 86;
            var num13 = *(ushort*)((nint)pEcho + 10);
            num2 = (float)((uint)num13 * (double)num12 + num2);
            var num = (float)((uint)nBins * (double)*(float*)pEcho / 750.0);
            if (*(ushort*)((nint)pEcho + 60) > 0u)
            {
                double num8 = (float)calcEchogramBytes(num, *(float*)((nint)pEcho + 44), *(float*)((nint)pEcho + 12), *(ushort*)((nint)pEcho + 8), *(ushort*)((nint)pEcho + 48), num13);
                num2 = (float)(num8 / *(ushort*)((nint)pEcho + 60) + num2);
            }

            var num9 = *(ushort*)((nint)pEcho + 20);
            if (num9 != 0)
            {
                var num10 = *(ushort*)((nint)pEcho + 22);
                num2 = (float)((uint)num10 * (double)num12 + num2);
                if (*(ushort*)((nint)pEcho + 62) > 0u)
                {
                    double num8 = (float)calcEchogramBytes(num, *(float*)((nint)pEcho + 44), *(float*)((nint)pEcho + 24), num9, *(ushort*)((nint)pEcho + 50), num10);
                    num2 = (float)(num8 / *(ushort*)((nint)pEcho + 62) + num2);
                }
            }

            var num11 = *(ushort*)((nint)pEcho + 32);
            if (num11 != 0)
            {
                var num10 = *(ushort*)((nint)pEcho + 34);
                num2 = (float)((uint)num10 * (double)num12 + num2);
                if (*(ushort*)((nint)pEcho + 64) > 0u)
                {
                    double num8 = (float)calcEchogramBytes(num, *(float*)((nint)pEcho + 44), *(float*)((nint)pEcho + 36), num11, *(ushort*)((nint)pEcho + 52), num10);
                    num2 = (float)(num8 / *(ushort*)((nint)pEcho + 64) + num2);
                }
            }
        }

        return (float)((float)nSamples * (double)num2);
    }

    internal static uint calcEchogramBytes(float fDuration, float fBlankDist, float fXmit, ushort freq, ushort pulsecomp, ushort nbinf)
    {
        float fBw;
        if (freq < 200u)
        {
            switch (freq)
            {
                case 90:
                    fBw = (float)((pulsecomp == 0 ? 0.0625 : 0.5) * 1000000.0 / 11.0);
                    break;
                case 120:
                    fBw = 31250f;
                    break;
                default:
                    fBw = 4464.2856f;
                    break;
            }
        }
        else
        {
            var fPulseComp = pulsecomp == 0 && freq != 500 && freq != 1000 ? 0.0625 : 0.25;
            fBw = (float)(freq * 1000.0 * fPulseComp);
        }

        float fMinBlank;
        switch (freq)
        {
            case 333:
            case 500:
                fMinBlank = 0.5f;
                break;
            case 1000:
                fMinBlank = 0.1f;
                break;
            default:
                fMinBlank = 2f;
                break;
        }

        if (fBlankDist < fMinBlank * 5.0)
            fDuration = (float)(fXmit * 0.001 + fBlankDist / 750.0 + fDuration);
        else if (nbinf > 1U)
            fDuration = (float)((float)((fBw * (double)fXmit * 0.0010000000474974513 / nbinf + 97.0) * 0.5) / (double)fBw + fDuration);

        return (uint)((float)(fDuration * 8.0 * fBw) + 252.0);
    }

    internal static float calcMemoryUsageBottomTrackSample(int NB, int dataFormat)
    {
        float num;
        if (dataFormat == 199)
        {
            float num2 = NB << 1;
            float num3 = NB << 2;
            float num4 = NB;
            num = (float)((float)((float)((float)((float)((float)((float)(num2 + 86.0) + (double)num3) + (double)num3) + (double)(float)(NB * 24)) + (double)num4) + (double)num4) + (double)num2);
        }
        else
        {
            float num3 = NB << 2;
            num = (float)((float)((float)(num3 + 86.0) + (double)num3) + (double)(float)(NB << 1));
        }

        return num;
    }

    internal static float calcMemoryUsageRawAltiPrMI(
        int freq,
        float altiStart,
        float altiEnd,
        int MIBURST,
        int nSamples,
        bool bAverage,
        bool bAHRSinstalled)
    {
        float num2 = bAHRSinstalled ? 178f : 114f;

        float num1 = freq == 1000 ? 62500f : 31250f;

        var num3 = (float)((altiEnd - (double)altiStart) / 750.0 * num1 - 1.0);
        if (num3 > 14583.333f)
        {
            num3 = 14583.333f;
        }

        num2 += 6f;
        num2 = (float)(num3 * 2.0 + num2);
        if (bAverage)
        {
            return num2;
        }

        if (MIBURST != 0 && (MIBURST != 1 || nSamples != 1))
        {
            return num2 * 2f;
        }

        return num2;
    }

    internal static float calcMemoryUsagePerSample(
        int NC,
        int NB,
        int dataFormat,
        bool bAltimeter,
        bool bDisv)
    {
        const bool bl = true;
        float num;
        switch (dataFormat)
        {
            case 0:
                num = 50f;
                break;
            case 2:
                num = 80f;
                break;
            case 3:
                num = 86f;
                break;
            default:
                return -1f;
        }

        if (!bDisv)
        {
            num = (float)((float)(NC * NB << 2) + (double)num);
        }

        if (bAltimeter == bl && dataFormat == 3)
        {
            num += 28f;
        }

        return num;
    }

    internal static float altiPowerLevel(int freq, bool bIceFirmware)
    {
        return bIceFirmware ? 0f : (float)(freq <= 250 ? -6.0 : -8.0);
    }

    internal static float calcPowerUsageCP(
        int freq,
        float BW,
        float BD,
        float CS,
        int NC,
        int NB,
        float PL,
        int nPing,
        int mux,
        bool alti,
        int AI,
        int MICP,
        float velRange,
        float slantCorrection,
        float nomBatteryVoltage,
        float altiStart,
        float altiEnd,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        float num7 = 0f, num6 = 0f, num5 = 0f, num4 = 0f, num3 = 0f, num2 = 0f, num1 = 0f;

        if (freq < 60 && BW > 0.24)
        {
            freq = 60;
        }

        switch (freq)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                num7 = 400f;
                num6 = 120f;
                num5 = 0.055f;
                num4 = 0.552f;
                num3 = 0.036f;
                num2 = 6.12f;
                num1 = -20f;
                break;
            case 333:
            case 400:
            case 500:
            case 600:
                num7 = 30f;
                num6 = 30f;
                num5 = 0.05f;
                num4 = 0.745f;
                num3 = 0.01f;
                num2 = 0.96f;
                num1 = -20f;
                break;
            case 1000:
                num7 = 30f;
                num6 = 30f;
                num5 = 0.05f;
                num4 = 0.805f;
                num3 = 0.01f;
                num2 = 0.96f;
                num1 = -20f;
                break;
        }

        num7 = (float)((double)num7 - num2);
        float num14 = AI;
        float f6 = MICP;
        var f1 = (float)(num14 * (double)num5 / f6);
        var num19 = calcExactXmitTime(CS, velRange, BW, freq, slantCorrection);

        if (PL > -100f && PL < (double)num1)
        {
            PL = num1;
        }

        var num15 = PL / 10f;
        var num17 = (float)(((float)Math.Pow(10.0, num15) * (double)num7 + num2) * num19 + 0.005693);
        float num13 = NC;
        var num12 = (float)(num13 * (double)CS * slantCorrection / 750.0);
        float num24 = NB;
        float num22;
        if (mux != 0)
        {
            num22 = (float)(((double)num3 + num4) * num12 * num24);
        }
        else
        {
            num22 = (float)((num24 * (double)num3 + num4) * num12);
        }

        float num18 = nPing;
        var f4 = (float)((float)((float)(num24 * (double)num17) * (double)num18 / num14) * (double)num14 / f6);
        double dFreq = freq;
        var num23 = (float)((float)(((float)(num12 * 9.360000063907137E-08 * num24 * 1000000.0 * dFreq * BW / 250.0) + (double)num22 + (float)(num24 * 0.28999999165534973 * num13 * 2.8E-05)) * num18 / num14) * (double)num14 / f6);

        var num20 = nPing <= AI ? nPing : AI;

        var num16 = bAHRSinstalled ? 0f : (float)((float)num20 * 0.003648000070825219 / f6);

        float v10;
        if (alti)
        {
            var num27 = altiEnd / 750f;
            var num28 = 0.1f;
            if (freq == 1000)
            {
                num28 = 0.05f;
            }

            var num29 = altiPowerLevel(freq, bIceFirmware);
            var num30 = num29 / 10f;

            v10 = (float)(((float)((float)Math.Pow(10.0, num30) * (double)num6 * num28 / 750.0 + 0.005693) +
                           (double)(float)(num27 * 0.5879999995231628) +
                           (float)(num27 * 9.360000063907137E-08 * 1000000.0 * dFreq * 0.0625 / 250.0) +
                           (float)(num27 * 0.3 * 0.0015 * dFreq / 40.0)) * (float)num20 / f6);
        }
        else
        {
            v10 = 0f;
        }

        var v = (float)((double)num23 + (double)f4 + v10 + f1 + num16);
        if (MICP > AI)
        {
            float num31 = MICP - AI;
            if (bAHRSinstalled)
            {
                num31 = (float)(num31 > 60f ? num31 : 60.0);
                v = (float)(v + (num31 >= 60f ? 1.0 / MICP : (double)num31 * num5 / f6));
            }
            else
            {
                v = (float)(v + (num31 >= 10f ? 1.0 / MICP : (double)num31 * num5 / f6));
            }
        }

        return (float)(v * 1.15);
    }

    internal static float calcPowerUsagePlan(
        int cpEN,
        int MICP,
        int AI,
        float P_cp,
        int burstEN,
        int MIBURST,
        float SR,
        uint NS,
        float P_burst,
        float nomBatteryVoltage,
        bool bAHRSinstalled)
    {
        if (cpEN != 0)
        {
            if (burstEN != 0)
            {
                if (MIBURST == 0)
                {
                    var ahrs = bAHRSinstalled ? 0.23804999887943268 : 0.0;
                    return (float)((double)P_cp + P_burst + ahrs + nomBatteryVoltage * 0.0001 - (float)AI / (double)(float)MICP * 0.05);
                }

                var num1 = (float)NS;
                float num4 = MIBURST;
                float num2 = MICP;
                var num3 = (float)((double)P_cp + P_burst + nomBatteryVoltage * 0.0001 - num1 / ((double)num4 * SR) * 0.05 * ((float)AI / (double)num2));
                if (bAHRSinstalled)
                {
                    var num5 = (double)num1 / SR;
                    if (!(num4 - num5 <= 60.0) && !(MICP - AI <= 60.0))
                    {
                        var num6 = (float)(AI + 60.0);
                        var num7 = (float)(num5 + 60.0);
                        var num8 = num6 / (double)num2;
                        var num9 = num7 / (double)num4;
                        num3 = (float)((float)((float)((num9 + num8) * 0.23804999887943268) - num9 * 0.23804999887943268 * num8) + (double)num3);
                    }
                    else
                    {
                        num3 = num3 + 0.23805f;
                    }
                }

                return num3;
            }

            var num = (float)(nomBatteryVoltage * 0.00011499999999999999 + P_cp);
            if (bAHRSinstalled)
            {
                if (MICP != AI && MICP - AI > 60)
                {
                    num = (float)((AI + 60.0) / (float)MICP * 0.23804999887943268 + num);
                }
                else
                {
                    num = num + 0.23805f;
                }
            }

            return num;
        }

        if (burstEN != 0)
        {
            var num = (float)(nomBatteryVoltage * 0.00011499999999999999 + P_burst);
            if (bAHRSinstalled)
            {
                if (MIBURST != 0)
                {
                    float num4 = MIBURST;
                    var num3 = (double)(float)NS / SR;
                    if (!(num4 - num3 <= 60.0))
                    {
                        return (float)((num3 + 60.0) / num4 * 0.23804999887943268 + num);
                    }
                }

                num = num + 0.23805f;
            }

            return num;
        }

        return 0.0f;
    }

    internal static float chirpStd(float fSoundSpeed, uint chirplength, uint Nchirps, float M, float BW, float SNR)
    {
        double length = chirplength;
        var num1 = (float)(1500.0 / (length * 4.0));
        var num7 = (float)Nchirps;
        var num2 = num7 * (double)M;
        double num3 = (float)((float)(1.0 - Math.Exp(-SNR / 2.9097132682800293)) * (double)(float)((num2 - M - num7 + 1.0) / num2));
        var num5 = (float)Math.Sqrt(1.0 / (num3 * num3) - 1.0);
        var num4 = (float)((1.0 - Math.Exp(-num5 / 0.6617103815078735)) *
                           (float)(num1 * -0.004005718976259232 - num1 * 0.007303981110453606 * num1) +
                           (double)(float)(num1 * 0.008954944089055061 * num1 + num1 * 0.015155957080423832) * num5);
        num4 = (float)(num4 * 0.76152247805698 - num4 * 0.12499659825021 * num4 - 0.00213577104738);

        if (BW > 0.49)
        {
            num4 = (float)(Math.Sqrt(0.25 / BW) * num4);
        }

        if (BW < 0.125f)
        {
            var num8 = (float)chirplength;
            num4 = (float)(Math.Sqrt(
                               0.25 /
                               (float)((float)((Math.Exp(-(num8 - 116.22581481933594) / 122.93844604492188) + 1.0) *
                                               0.06363129615783691 * Math.Sin(length * 0.09667680082823464 + 2.2806107997894287) +
                                               1.075595498085022 +
                                               Math.Exp(-(num8 / 48.098697662353516)) * 0.8464879393577576) * (double)BW)) * num4);
        }

        return (float)(num4 * (double)fSoundSpeed / 1500.0);
    }

    internal static float VPhorzFact(int iFc, int Nbeams)
    {
        var indicator = 25;
        var num = 1f;
        switch (iFc)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                indicator = 20;
                break;
        }

        if (Nbeams == 3)
        {
            switch (indicator)
            {
                case 20:
                    num = 2.3873f;
                    break;
                case 25:
                    num = 1.932f;
                    break;
            }
        }
        else if (Nbeams == 4)
        {
            switch (indicator)
            {
                case 20:
                    num = 2.0674f;
                    break;
                case 25:
                    num = 1.6732f;
                    break;
            }
        }

        return num;
    }

    internal static float VPvertFact(int iFc, int Nbeams)
    {
        var indicator = 25;
        var num = 1f;
        switch (iFc)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                indicator = 20;
                break;
        }

        if (Nbeams == 3)
        {
            switch (indicator)
            {
                case 20:
                    num = 0.6144f;
                    break;
                case 25:
                    num = 0.637f;
                    break;
            }
        }
        else if (Nbeams == 4)
        {
            switch (indicator)
            {
                case 20:
                    num = 0.5321f;
                    break;
                case 25:
                    num = 0.5517f;
                    break;
            }
        }

        return num;
    }

    internal static float CosOfBeamAngle(int beamAngle, int Nbeams) =>
        Nbeams > 1 ? (float)Math.Cos(beamAngle * 3.141592653589793 / 180.0) : 1f;

    internal static float SinOfBeamAngle(int beamAngle) =>
        (float)Math.Sin(beamAngle * 3.141592653589793 / 180.0);

    internal static float singlePingStd(float CS, float VR, float BW, float SNR, float Fs, float c, int Nbeams)
    {
        var indicator = 25;
        var num1 = (int)(Fs / 1000.0);
        switch (num1)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                indicator = 20;
                break;
        }

        var cosAngle = Nbeams > 1 ? (float)Math.Cos(indicator * 3.141592653589793 / 180.0) : 1f;
        CS = (float)((double)CS / cosAngle);

        float num3;
        switch (num1)
        {
            case 55:
                num3 = 55555.555f;
                if (BW > 0.24)
                {
                    num3 = 62500f;
                }
                break;
            case 75:
                num3 = 76923.08f;
                break;
            default:
                num3 = (float)(num1 * 1000d);
                if (num3 < 56000f && BW > 0.24)
                {
                    num3 = 62500f;
                }
                break;
        }

        var num6 = c / (VR * 4.0);
        var num7 = num6 > 0.0 ? num6 + 0.5 : num6 - 0.5;

        var num2 = (uint)num7;
        num2 -= num2 & 3U;

        var num8 = (double)CS / c * 2.0 * num3;
        var num9 = num8 > 0.0 ? num8 + 0.5 : num8 - 0.5;

        var num4 = (uint)num9;

        var num5 = (float)num2;

        var num10 = (float)num4 / (double)num5;

        var num11 = num10 > 0.0 ? num10 + 0.5 : num10 - 0.5;

        var num12 = (uint)num11;
        if (num12 < 2U)
            num12 = 2U;
        return chirpStd(c, num2, num12, (float)(CS * 2.0 * num3 / c / num5 + 1.0), BW, SNR);
    }

    internal static unsafe uint calcNpings(
        float CS,
        float VR,
        float VP,
        float BW,
        float SNR,
        float Fs,
        float c,
        int Nbeams,
        float* fSinglePingSTD)
    {
        VP = (float)(VP / (double)VPhorzFact((int)(Fs / 1000.0), Nbeams));
        var num = singlePingStd(CS, VR, BW, SNR, Fs, c, Nbeams);
        *fSinglePingSTD = num;
        var num1 = (float)(num / (double)VP);
        return (uint)Math.Ceiling(num1 * (double)num1);
    }

    internal static unsafe float calcBeamVelocityPrecision(
        float CS,
        float VR,
        uint NPings,
        float BW,
        float SNR,
        float Fs,
        float c,
        int Nbeams,
        float* fSinglePingSTD)
    {
        var num = singlePingStd(CS, VR, BW, SNR, Fs, c, Nbeams);
        *fSinglePingSTD = num;
        return (float)(num / (double)(float)Math.Sqrt((float)NPings));
    }

    internal static double Depth(double dPressure, double dLatitude)
    {
        var num1 = Math.Sin(Math.Abs(dLatitude) * 3.141592653589793 / 180.0);
        var num2 = num1 * num1;
        return (((2.279E-10 - dPressure * 1.82E-15) * dPressure - 2.2512E-05) * dPressure + 9.72659) *
               dPressure / (((num2 * 2.36E-05 + 0.0052788) * num2 + 1.0) * 9.780318 + dPressure * 1.092E-06);
    }

    internal static float calcAbsorption(float freq)
    {
        var num = (float)Math.Pow(freq, 2.0);
        return (float)((num * 0.11 / (num + 1.0) + 0.0033 + num * 43.0 / (num + 4100.0) + num * 0.000298) / 1000.0);
    }

    internal static float calcNominalRange(int Fc, float cellSize, float powerLevel, float BW)
    {
        var num1 = 0f;
        float num4;
        var num3 = 1f;
        float f1 = Fc;

        if (Fc < 56 && BW > 0.24)
        {
            f1 = 62.5f;
        }

        if (f1 < 80f)
        {
            if (powerLevel > -2f)
                powerLevel = -2f;

            num4 = calcAbsorption(62.5f);

            num1 = (float)((float)((float)(Math.Log10(f1 / 55.5) * 20.0) + (Math.Log10(1600.0) * 20.0 + num4 * 1600.0 + 9.0)) - Math.Log10(20.0 / cellSize) * 10.0) - 1f;
        }
        else
        {
            num4 = calcAbsorption(f1);
            switch ((int)f1)
            {
                case 100:
                    num1 = (float)((float)(Math.Log10(800.0) * 20.0 + num4 * 800.0 + 3.0) - Math.Log10(4.0 / cellSize) * 10.0);
                    break;
                case 250:
                    num1 = (float)((float)(Math.Log10(360.0) * 20.0 + num4 * 360.0 + 3.0) - Math.Log10(2.5 / cellSize) * 10.0);
                    break;
                case 400:
                    num1 = (float)((float)(Math.Log10(200.0) * 20.0 + num4 * 200.0 + 3.0) - Math.Log10(4.0 / cellSize) * 10.0);
                    break;
                case 500:
                    num1 = (float)((float)(Math.Log10(90.0) * 20.0 + num4 * 90.0 + 3.0) - Math.Log10(0.5 / cellSize) * 10.0);
                    break;
                case 600:
                    num1 = (float)((float)(Math.Log10(100.0) * 20.0 + num4 * 100.0 + 3.0) - Math.Log10(2.5 / cellSize) * 10.0);
                    break;
                case 1000:
                    num1 = (float)((float)(Math.Log10(40.0) * 20.0 + num4 * 40.0 + 6.0) - Math.Log10(0.5 / cellSize) * 10.0);
                    break;
            }
        }

        num1 = (float)(num1 - (BW > 0.24 ? 5.0 : 0.0));
        num1 = (float)(num1 - (BW > 0.375f ? 3.0 : 0.0));

        num4 = calcAbsorption(f1);
        var num7 = 0;

        var log10 = Math.Log(10.0);
        var num12 = num4 * 2.0;

        do
        {
            var num6 = num3 * 2.0;
            var num5 = (double)num3;

            var next = (float)(num5 -
                               (double)(float)(Math.Log10(num6) * 20.0 + num4 * num6 - powerLevel - num1) /
                               (double)(float)(20.0 / (log10 * num5) + num12));
            if (Math.Abs((double)next - num3) < 0.009999999776482582)
                return next;

            num3 = next;
            num7++;
        }
        while (num7 < 100);

        return -1f;
    }

    internal static int nPingsAvgMeasLoad(
        float avgMeasLoad,
        int planFreq,
        int avgAverageInterval,
        float avgCellSize,
        int avgNcells,
        float avgBlankingDistance,
        int avgMux,
        int avgNBeams,
        bool avgAlti,
        bool avgIce,
        bool bBurst,
        int nEchograms,
        bool bPulseCompEnb,
        bool bUplooking)
    {
        var num2 = 1;
        if (planFreq == 1000)
        {
            if (avgMux == 0)
            {
                num2 = 4;
            }
        }
        else if (planFreq == 500 && avgMux == 0)
        {
            num2 = avgAlti ? 3 : 4;
            if (avgIce)
            {
                --num2;
            }
        }

        var num = bUplooking ? 1 : num2;

        var num4 = (int)((float)(num * avgAverageInterval) / (double)(float)calcMinAI(planFreq, avgCellSize, avgNcells, avgBlankingDistance, avgMux, avgNBeams, avgAlti, avgIce, bBurst, nEchograms, bPulseCompEnb));

        var num5 = (int)(float)Math.Floor((float)(num4 * (avgMeasLoad / 100.0)));

        var num6 = num5 <= 0 ? 1 : num5;

        return num6;
    }

    internal static int nPingsBurstMeasLoad(float burstMeasLoad, int planFreq, bool planAvg, float burstSR, int burstNbeams, bool velch5, bool burstAlti)
    {
        int num1;

        switch (planFreq)
        {
            case 250:
            {
                num1 = 3;
                break;
            }

            case 500:
            {
                num1 = 8;
                break;
            }

            case 1000:
            {
                num1 = 16;
                break;
            }

            default:
            {
                num1 = 1;
                break;
            }
        }

        if (planAvg)
        {
            num1 /= 2;
        }

        if (velch5 && burstNbeams > 1)
        {
            num1 /= 2;
        }

        if (burstAlti)
        {
            --num1;
        }

        var num2 = (int)(float)Math.Floor((float)(burstMeasLoad / 100.0 * num1 / burstSR));

        var num3 = num2 <= 0 ? 1 : num2;

        return num3;
    }

    internal static float calcPowerUsageCPBT(int freq, float BW, float BD, float CS, int NC, int NB, float PL, int nPing, int mux, bool alti, int AI, int MICP,
        float velRange, float slantCorrection, float nomBatteryVoltage, bool BottomTrack, float RangeBT, float PLBT, float VRBT, int NB_BT, float altiStart, float altiEnd,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        float num9 = 0f, num8 = 0f, num7 = 0f, num6 = 0f, num5 = 0f, num4 = 0f, num3 = 0f, num2 = 0f, num1 = 0f;
        if (freq < 60 && BW > 0.24)
        {
            freq = 60;
        }

        switch (freq)
        {
            case 55:
            case 60:
            case 75:
                num9 = 400f;
                num8 = 120f;
                num7 = 0.055f;
                num6 = 0.552f;
                num5 = 0.036f;
                num4 = 10f;
                num3 = 100f;
                num2 = 6.12f;
                num1 = -20f;
                break;
            case 100:
            case 250:
                num9 = 400f;
                num8 = 120f;
                num7 = 0.055f;
                num6 = 0.552f;
                num5 = 0.036f;
                num4 = 4f;
                num3 = 15f;
                num2 = 6.12f;
                num1 = -20f;
                break;
            case 333:
            case 400:
            case 500:
            case 600:
                num9 = 30f;
                num8 = 30f;
                num7 = 0.05f;
                num6 = 0.745f;
                num5 = 0.01f;
                num4 = 2f;
                num3 = 10f;
                num2 = 0.96f;
                num1 = -20f;
                break;
            case 1000:
                num9 = 30f;
                num8 = 30f;
                num7 = 0.05f;
                num6 = 0.805f;
                num5 = 0.01f;
                num4 = 1f;
                num3 = 7.5f;
                num2 = 0.96f;
                num1 = -20f;
                break;
        }

        num9 = (float)((double)num9 - num2);
        var ahrsPower = bAHRSinstalled ? 0f : 0.003648f;

        float f1 = AI;
        float f6 = MICP;
        var num20 = (float)(f1 * (double)num7 / f6);
        var num12 = calcExactXmitTime(CS, velRange, BW, freq, slantCorrection);

        if (PL > -100f && PL < (double)num1)
        {
            PL = num1;
        }

        var num18 = PL / 10f;
        var num15 = (float)(((float)Math.Pow(10.0, num18) * (double)num9 + num2) * num12 + 0.005693);
        float num13 = NC;
        var num11 = (float)(num13 * (double)CS * slantCorrection / 750.0);
        float num25 = NB;
        float num14;
        if (mux != 0)
        {
            num14 = (float)(((double)num5 + num6) * num11 * num25);
        }
        else
        {
            num14 = (float)((num25 * (double)num5 + num6) * num11);
        }

        double dFreq = freq;
        var num24 = (float)(num11 * 9.360000063907137E-08 * num25 * 1000000.0 * dFreq * BW / 250.0);

        float num10 = nPing;
        var num22 = (float)((float)((float)(num25 * (double)num15) * (double)num10 / f1) * (double)f1 / f6);
        var num21 = (float)((float)(((float)(num25 * 0.28999999165534973 * num13 * 2.8E-05) + ((double)num24 + num14)) * num10 / f1) * (double)f1 / f6);
        float num17 = nPing <= AI ? nPing : AI;

        var num16 = (float)(num17 * (double)ahrsPower / f6);
        float num29;
        if (alti)
        {
            var num26 = altiEnd / 750f;
            var num27 = 0.1f;
            if (freq == 1000)
            {
                num27 = 0.05f;
            }

            var num28 = altiPowerLevel(freq, bIceFirmware) / 10f;
            num24 = (float)(num26 * 9.360000063907137E-08 * 1000000.0 * dFreq * 0.0625 / 250.0);
            num29 = (float)(((float)((float)Math.Pow(10.0, num28) * (double)num8 * num27 / 750.0 + 0.005693) +
                             (double)(float)(num26 * 0.5879999995231628) + num24 +
                             (float)(num26 * 0.3 * 0.0015 * dFreq / 40.0)) * num17 / f6);
        }
        else
        {
            num29 = 0.0f;
        }

        float num30;
        if (BottomTrack)
        {
            num12 = calcExactXmitTime((float)fmax(num4, fminf(num3, RangeBT * 0.5f)), VRBT, 0.25f, freq, slantCorrection);
            if (freq > 250)
            {
                var num32 = PLBT / 10f;
                num15 = (float)(((float)Math.Pow(10.0, num32) * (double)num9 + num2) * num12 + 0.005693);
            }
            else
            {
                var num32 = PLBT / 10f;
                num15 = (float)(((float)Math.Pow(10.0, (float)((PL - (double)PLBT) / 20.0)) * ((float)Math.Pow(10.0, num32) * 396.0) + 4.0) * num12 + 0.005693);
            }

            float num33 = NB_BT;
            num30 = (float)(((float)((float)(slantCorrection * (double)RangeBT / 750.0) * (num33 * (double)num5 + num6)) +
                             (double)(float)(num33 * (double)num15) + num24 +
                             (float)((1.07 - VRBT * 0.07) * (RangeBT / 30.0 * 0.04884) * (NB_BT * 0.25) * dFreq / 1000.0)) * num17 / f6);
        }
        else
        {
            num30 = 0f;
        }

        var num31 = (float)((double)num21 + num22 + num29 + num20 + num16 + num30);
        if (MICP > AI)
        {
            float num34 = MICP - AI;
            if (bAHRSinstalled)
            {
                num34 = (float)(num34 > 60f ? num34 : 60.0);
                num31 = (float)(num31 + (num34 >= 60f ? 1.0 / MICP : (double)num34 * num7 / f6));
            }
            else
            {
                num31 = (float)(num31 + (num34 >= 10f ? 1.0 / MICP : (double)num34 * num7 / f6));
            }
        }

        return (float)(num31 * 1.15);
    }

    internal static float getActiveCycles(short en, float singleDuration, int singleInterval, int alternateActive)
    {
        if (en == 0)
        {
            return 0.0f;
        }

        var num = (float)Math.Floor((float)(alternateActive / singleInterval));
        var num1 = (float)((float)alternateActive - (float)singleInterval * (double)num);

        if ((double)num1 > singleDuration)
        {
            num += 1.0f;
        }
        else
        {
            num = (float)((double)num1 / singleDuration + num);
        }

        return num;
    }

    internal static float getConcurrentPwrWaitMode(
        int alternateDuration,
        int planDuration,
        int idleDuration,
        float avgActiveDuration,
        int miavg,
        float burstActiveDuration,
        int miburst)
    {
        var num2 = 0.0f;

        if (avgActiveDuration == (double)(float)miavg)
        {
            var num3 = (int)(burstActiveDuration > 0f ? burstActiveDuration + 0.5 : burstActiveDuration - 0.5);
            if (num3 == miburst)
            {
                return (float)((float)(planDuration * 0.05 / alternateDuration) * 1.15);
            }
        }

        var flag1 = true;
        var flag2 = true;
        var num5 = Math.Min(planDuration, 172800);

        var num6 = 0;
        var num7 = 0;
        var num9 = 0;
        var avgStart = 0;
        var burstStart = 0;

        if (0 < num5)
        {
            do
            {
                avgStart = num6 < num7 ? avgStart : num7;
                burstStart = num6 < num9 ? burstStart : num9;
                if (flag1 && flag2)
                {
                    num2 = (float)((int)((double)fminf((float)((float)avgStart + (double)avgActiveDuration), (float)((float)burstStart + (double)burstActiveDuration)) - (float)num6) * 0.05 / alternateDuration + num2);
                }

                if (num7 == num9)
                {
                    num7 = miavg + num7;
                    num9 = miburst + num9;
                }
                else if (num7 < num9)
                {
                    num7 = miavg + num7;
                }
                else
                {
                    num9 = miburst + num9;
                }

                num6 = (int)fminf(num7, num9);

                if (num7 == num9)
                {
                    flag1 = true;
                    flag2 = true;
                }
                else if (num7 < num9)
                {
                    flag1 = true;
                    flag2 = !((float)burstStart + (double)burstActiveDuration <= num6);
                }
                else
                {
                    flag2 = true;
                    flag1 = !((float)avgStart + (double)avgActiveDuration <= num6);
                }
            }
            while (num6 < num5);
        }

        return num2;
    }

    internal static unsafe int getMemory(
        t_planSettings* pPlanCfg,
        t_avgSettings* pAvgCfg,
        t_burstSettings* pBurstCfg,
        t_bottonTrackSettings* pBTrackCfg,
        t_burstHRSettings* pBrtHR,
        _EchoSettings* pEchoCfg,
        t_planSettings* pPlan1Cfg,
        t_avgSettings* pAvg1Cfg,
        t_burstSettings* pBurst1Cfg,
        t_bottonTrackSettings* pBTrack1Cfg,
        t_burstHRSettings* pBrtHR1,
        _EchoSettings* pEcho1Cfg,
        t_alternateSettings* pAlternateCfg,
        bool bAHRSinstalled,
        t_resultMemory* pResult)
    {
        if (pPlanCfg == null)
        {
            return -1;
        }

        if (pAvgCfg == null)
        {
            return -1;
        }

        if (pBurstCfg == null)
        {
            return -1;
        }

        var echoEnb = *(byte*)((nint)pBurstCfg + 64);
        if (echoEnb != 0 && pEchoCfg == null)
        {
            return -1;
        }

        var hrEnb = *(int*)((nint)pBurstCfg + 68);
        if (hrEnb != 0 && pBrtHR == null)
        {
            return -1;
        }

        if (pAlternateCfg == null)
        {
            return -1;
        }

        var alternateEnb = *(byte*)pAlternateCfg;
        if (alternateEnb != 0)
        {
            if (pPlan1Cfg == null)
            {
                return -1;
            }

            if (pAvg1Cfg == null)
            {
                return -1;
            }

            if (pBurst1Cfg == null)
            {
                return -1;
            }

            if (*(byte*)((nint)pBurst1Cfg + 64) != 0 && pEcho1Cfg == null)
            {
                return -1;
            }

            if (hrEnb != 0 && pBrtHR1 == null)
            {
                return -1;
            }
        }

        if (pResult == null)
        {
            return -1;
        }

        if ((*(byte*)pPlanCfg != 0 && *(byte*)((nint)pAvgCfg + 45) != 0 || *(byte*)((nint)pPlanCfg + 8) != 0 && *(byte*)((nint)pBurstCfg + 49) != 0) && pBTrackCfg == null)
        {
            return -1;
        }

        if (alternateEnb != 0 &&
            (*(byte*)pPlan1Cfg != 0 && *(byte*)((nint)pAvg1Cfg + 45) != 0 || *(byte*)((nint)pPlan1Cfg + 8) != 0 && *(byte*)((nint)pBurst1Cfg + 49) != 0) &&
            pBTrack1Cfg == null)
        {
            return -1;
        }

        if (pBrtHR == null)
        {
            return -1;
        }

        if (pBrtHR1 == null)
        {
            return -1;
        }

        var total1MB = 0f;
        var avg1MB = 0f;
        var burst1MB = 0f;
        float totalMB, burstMB, avgMB, grandTotalMB;
        var dfBTrack = pBTrackCfg == null ? 0 : *(int*)((nint)pBTrackCfg + 16);
        var dfBTrack1 = pBTrack1Cfg == null ? 0 : *(int*)((nint)pBTrack1Cfg + 16);

        float perMIBurst;
        if (*(byte*)((nint)pPlanCfg + 8) != 0)
        {
            var hrMode = *(int*)((nint)pBurstCfg + 72);
            if (hrEnb == 0 && hrMode == 0 || hrMode == 1 && *(int*)pBurstCfg == 1)
            {
                var nCells = hrMode == 0 ? *(int*)((nint)pBurstCfg + 4) : *(int*)((nint)pBrtHR + 16);
                perMIBurst = calcMemoryUsagePerMIBURST(nCells, *(int*)pBurstCfg, *(int*)((nint)pBurstCfg + 8), *(int*)((nint)pBurstCfg + 44), *(byte*)((nint)pBurstCfg + 48) != 0, *(byte*)((nint)pBurstCfg + 49) != 0, dfBTrack, *(byte*)((nint)pBurstCfg + 50) != 0, echoEnb != 0, pEchoCfg, bAHRSinstalled);
            }
            else
            {
                var nBeams = *(int*)pBurstCfg;
                var nCells = hrEnb == 0 ? *(int*)((nint)pBurstCfg + 4) : *(int*)((nint)pBrtHR + 16);
                if (nBeams != 5)
                {
                    perMIBurst = calcMemoryUsagePerMIBURST(nCells, nBeams, *(int*)((nint)pBurstCfg + 8), *(int*)((nint)pBurstCfg + 44), *(byte*)((nint)pBurstCfg + 48) != 0, *(byte*)((nint)pBurstCfg + 49) != 0, dfBTrack, *(byte*)((nint)pBurstCfg + 50) != 0, echoEnb != 0, pEchoCfg, bAHRSinstalled);
                }
                else
                {
                    var nCellsVertical = hrMode == 0 ? *(int*)((nint)pBurstCfg + 4) : *(int*)((nint)pBrtHR + 16);
                    double slantedBeams = calcMemoryUsagePerMIBURST(nCells, 4, *(int*)((nint)pBurstCfg + 8), *(int*)((nint)pBurstCfg + 44), *(byte*)((nint)pBurstCfg + 48) != 0, *(byte*)((nint)pBurstCfg + 49) != 0, dfBTrack, *(byte*)((nint)pBurstCfg + 50) != 0, false, pEchoCfg, bAHRSinstalled);
                    perMIBurst = (float)(calcMemoryUsagePerMIBURST(nCellsVertical, 1, *(int*)((nint)pBurstCfg + 8), *(int*)((nint)pBurstCfg + 44), false, false, dfBTrack, *(byte*)((nint)pBurstCfg + 50) != 0, *(byte*)((nint)pBurstCfg + 64) != 0, pEchoCfg, bAHRSinstalled) + slantedBeams);
                }
            }
        }
        else
        {
            perMIBurst = 0f;
        }

        var rawAltiBurst = *(byte*)((nint)pBurstCfg + 48) == 0
            ? 0f
            : calcMemoryUsageRawAltiPrMI(*(int*)((nint)pPlanCfg + 16), *(float*)((nint)pBurstCfg + 56), *(float*)((nint)pBurstCfg + 60), *(int*)((nint)pPlanCfg + 12), *(int*)((nint)pBurstCfg + 8), false, bAHRSinstalled);

        var perMICP = *(byte*)pPlanCfg == 0
            ? 0f
            : calcMemoryUsagePerMICP(*(int*)((nint)pAvgCfg + 4), *(int*)pAvgCfg, *(int*)((nint)pAvgCfg + 16), *(int*)((nint)pAvgCfg + 20), *(int*)((nint)pAvgCfg + 40), *(byte*)((nint)pAvgCfg + 44) != 0, *(byte*)((nint)pAvgCfg + 45) != 0, dfBTrack, bAHRSinstalled);

        var rawAltiAvg = *(byte*)((nint)pAvgCfg + 44) == 0
            ? 0f
            : calcMemoryUsageRawAltiPrMI(*(int*)((nint)pPlanCfg + 16), *(float*)((nint)pAvgCfg + 48), *(float*)((nint)pAvgCfg + 52), 0, 0, true, bAHRSinstalled);

        if (*(byte*)pAlternateCfg == 0)
        {
            var burstAltiRaw = *(int*)((nint)pBurstCfg + 52);
            rawAltiBurst = burstAltiRaw == 0 ? 0f : (float)((double)rawAltiBurst / (float)burstAltiRaw);
            var burstInterval = *(int*)((nint)pPlanCfg + 12);
            var burstDivisor = burstInterval != 0 ? burstInterval : 1;
            burstMB = (float)((float)(((double)rawAltiBurst + perMIBurst) / (float)burstDivisor) * 3600.0 * 9.5367431640625E-07);
            var avgInterval = *(int*)((nint)pPlanCfg + 4);
            var avgDivisor = avgInterval != 0 ? avgInterval : 1;
            var avgAltiRaw = *(int*)((nint)pAvgCfg + 56);
            var rawAltiPerAvg = avgAltiRaw == 0 ? 0.0 : (double)rawAltiAvg / (float)avgAltiRaw;
            avgMB = (float)((float)(((double)(float)rawAltiPerAvg + perMICP) / (float)avgDivisor) * 3600.0 * 9.5367431640625E-07);
            totalMB = (float)((double)burstMB + avgMB);
            grandTotalMB = totalMB;
        }
        else
        {
            var activeTime = *(float*)((nint)pAlternateCfg + 4);
            var cycleTime = (float)((double)*(float*)((nint)pAlternateCfg + 8) + activeTime + *(float*)((nint)pAlternateCfg + 12) + *(float*)((nint)pAlternateCfg + 16));
            var avgCycles = getActiveCycles(*(byte*)pPlanCfg, *(int*)((nint)pAvgCfg + 20), *(int*)((nint)pPlanCfg + 4), (int)(double)activeTime);
            avgMB = (float)((double)avgCycles * perMICP);
            var avgAltiCycles = *(int*)((nint)pAvgCfg + 56) <= 0 ? 0f : (float)Math.Floor(avgCycles + 0.5);
            avgMB = (float)((float)((double)(float)((double)avgAltiCycles * rawAltiAvg + avgMB) / cycleTime) * 3600.0 * 9.5367431640625E-07);
            var burstCycles = getActiveCycles(*(byte*)((nint)pPlanCfg + 8), (float)((float)*(int*)((nint)pBurstCfg + 8) / (double)*(float*)((nint)pBurstCfg + 24)), *(int*)((nint)pPlanCfg + 12), (int)(double)*(float*)((nint)pAlternateCfg + 4));
            burstMB = (float)((float)((double)(float)((double)calcNumAlternateAltiRawBurst(burstCycles, *(int*)((nint)pBurstCfg + 52)) * rawAltiBurst + (float)((double)burstCycles * perMIBurst)) / cycleTime) * 3600.0 * 9.5367431640625E-07);
            totalMB = (float)((double)burstMB + avgMB);

            double perMICP1 = *(byte*)pPlan1Cfg == 0
                ? 0.0
                : calcMemoryUsagePerMICP(*(int*)((nint)pAvg1Cfg + 4), *(int*)pAvg1Cfg, *(int*)((nint)pAvg1Cfg + 16), *(int*)((nint)pAvg1Cfg + 20), *(int*)((nint)pAvg1Cfg + 40), *(byte*)((nint)pAvg1Cfg + 44) != 0, *(byte*)((nint)pAvg1Cfg + 45) != 0, dfBTrack1, bAHRSinstalled);
            avgCycles = getActiveCycles(*(byte*)pPlan1Cfg, *(int*)((nint)pAvg1Cfg + 20), *(int*)((nint)pPlan1Cfg + 4), (int)(double)*(float*)((nint)pAlternateCfg + 12));
            avg1MB = (float)((double)(float)perMICP1 * avgCycles);
            rawAltiAvg = *(byte*)((nint)pAvg1Cfg + 44) == 0
                ? 0f
                : calcMemoryUsageRawAltiPrMI(*(int*)((nint)pPlan1Cfg + 16), *(float*)((nint)pAvg1Cfg + 48), *(float*)((nint)pAvg1Cfg + 52), 0, 0, true, bAHRSinstalled);
            var avg1AltiCycles = *(int*)((nint)pAvg1Cfg + 56) <= 0 ? 0f : (float)Math.Floor(avgCycles + 0.5);
            avg1MB = (float)((float)((double)(float)((double)avg1AltiCycles * rawAltiAvg + avg1MB) / cycleTime) * 3600.0 * 9.5367431640625E-07);

            if (*(byte*)((nint)pPlan1Cfg + 8) != 0)
            {
                var hr1Enb = *(int*)((nint)pBurst1Cfg + 68);
                var hr1Mode = *(int*)((nint)pBurst1Cfg + 72);
                if (hr1Enb == 0 && hr1Mode == 0 || hr1Mode == 1 && *(int*)pBurst1Cfg == 1)
                {
                    var nCells = hr1Mode == 0 ? *(int*)((nint)pBurst1Cfg + 4) : *(int*)((nint)pBrtHR1 + 16);
                    perMIBurst = calcMemoryUsagePerMIBURST(nCells, *(int*)pBurst1Cfg, *(int*)((nint)pBurst1Cfg + 8), *(int*)((nint)pBurst1Cfg + 44), *(byte*)((nint)pBurst1Cfg + 48) != 0, *(byte*)((nint)pBurst1Cfg + 49) != 0, dfBTrack1, *(byte*)((nint)pBurst1Cfg + 50) != 0, *(byte*)((nint)pBurst1Cfg + 64) != 0, pEcho1Cfg, bAHRSinstalled);
                }
                else
                {
                    var nBeams = *(int*)pBurst1Cfg;
                    var nCells = hr1Enb == 0 ? *(int*)((nint)pBurst1Cfg + 4) : *(int*)((nint)pBrtHR1 + 16);
                    if (nBeams != 5)
                    {
                        perMIBurst = calcMemoryUsagePerMIBURST(nCells, nBeams, *(int*)((nint)pBurst1Cfg + 8), *(int*)((nint)pBurst1Cfg + 44), *(byte*)((nint)pBurst1Cfg + 48) != 0, *(byte*)((nint)pBurst1Cfg + 49) != 0, dfBTrack1, *(byte*)((nint)pBurst1Cfg + 50) != 0, *(byte*)((nint)pBurst1Cfg + 64) != 0, pEcho1Cfg, bAHRSinstalled);
                    }
                    else
                    {
                        var nCellsVertical = hr1Mode == 0 ? *(int*)((nint)pBurst1Cfg + 4) : *(int*)((nint)pBrtHR1 + 16);
                        double slantedBeams = calcMemoryUsagePerMIBURST(nCells, 4, *(int*)((nint)pBurst1Cfg + 8), *(int*)((nint)pBurst1Cfg + 44), *(byte*)((nint)pBurst1Cfg + 48) != 0, *(byte*)((nint)pBurst1Cfg + 49) != 0, dfBTrack1, *(byte*)((nint)pBurst1Cfg + 50) != 0, false, pEcho1Cfg, bAHRSinstalled);
                        perMIBurst = (float)(calcMemoryUsagePerMIBURST(nCellsVertical, 1, *(int*)((nint)pBurst1Cfg + 8), *(int*)((nint)pBurst1Cfg + 44), false, false, dfBTrack1, *(byte*)((nint)pBurst1Cfg + 50) != 0, *(byte*)((nint)pBurst1Cfg + 64) != 0, pEcho1Cfg, bAHRSinstalled) + slantedBeams);
                    }
                }
            }
            else
            {
                perMIBurst = 0f;
            }

            double rawAltiBurst1 = *(byte*)((nint)pBurst1Cfg + 48) == 0
                ? 0.0
                : calcMemoryUsageRawAltiPrMI(*(int*)((nint)pPlan1Cfg + 16), *(float*)((nint)pBurst1Cfg + 56), *(float*)((nint)pBurst1Cfg + 60), *(int*)((nint)pPlan1Cfg + 12), *(int*)((nint)pBurst1Cfg + 8), false, bAHRSinstalled);
            burstCycles = getActiveCycles(*(byte*)((nint)pPlan1Cfg + 8), (float)((float)*(int*)((nint)pBurst1Cfg + 8) / (double)*(float*)((nint)pBurst1Cfg + 24)), *(int*)((nint)pPlan1Cfg + 12), (int)(double)*(float*)((nint)pAlternateCfg + 12));
            burst1MB = (float)((float)((double)(float)((double)calcNumAlternateAltiRawBurst(burstCycles, *(int*)((nint)pBurst1Cfg + 52)) * (double)(float)rawAltiBurst1 + (float)((double)burstCycles * perMIBurst)) / cycleTime) * 3600.0 * 9.5367431640625E-07);
            total1MB = (float)((double)burst1MB + avg1MB);
            grandTotalMB = (float)((double)total1MB + totalMB);
        }

        *(float*)pResult = totalMB;
        *(float*)((nint)pResult + 4) = burstMB;
        *(float*)((nint)pResult + 8) = avgMB;
        *(float*)((nint)pResult + 12) = total1MB;
        *(float*)((nint)pResult + 16) = burst1MB;
        *(float*)((nint)pResult + 20) = avg1MB;
        *(float*)((nint)pResult + 24) = grandTotalMB;
        return 0;
    }

    internal static float getSlantCorrection(int iFrequency)
    {
        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                return 1.0642f;
            default:
                return 1.1034f;
        }
    }

    internal static int getBeamAngle(int iFrequency)
    {
        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                return 20;
            default:
                return 25;
        }
    }

    internal static float fGetBandwidth(te_Bw eBW)
    {
        switch (eBW)
        {
            case te_Bw.te_Bw_wide:
            {
                return 0.0625f;
            }
            case te_Bw.te_Bw_med:
            {
                return 0.25f;
            }
            case te_Bw.te_Bw_narrow:
            {
                return 0.5f;
            }
            default:
            {
                return 0.25f;
            }
        }
    }

    internal static unsafe float calcPowerUsageAverage(
        t_planSettings* pPlan,
        t_avgSettings* pAvg,
        bool bPowerOverMeasureInterval,
        float fBattery,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        float num2;
        var num9 = *(int*)pAvg;
        if (num9 == 1)
        {
            num2 = 1f;
        }
        else
        {
            switch (*(int*)((nint)pPlan + 16))
            {
                case 55:
                case 60:
                case 75:
                case 100:
                case 250:
                    num2 = 1.0642f;
                    break;
                default:
                    num2 = 1.1034f;
                    break;
            }
        }

        int num7;
        if (bPowerOverMeasureInterval)
        {
            num7 = *(int*)((nint)pPlan + 4);
        }
        else
        {
            num7 = *(int*)((nint)pAvg + 20);
        }

        float bandwidth;
        switch (*(int*)((nint)pAvg + 24))
        {
            case 0:
                bandwidth = 0.0625f;
                break;
            case 2:
                bandwidth = 0.5f;
                break;
            default:
                bandwidth = 0.25f;
                break;
        }

        return calcPowerUsageCP(
            *(int*)((nint)pPlan + 16),
            bandwidth,
            *(float*)((nint)pAvg + 12),
            *(float*)((nint)pAvg + 8),
            *(int*)((nint)pAvg + 4),
            num9,
            *(float*)((nint)pAvg + 32),
            *(int*)((nint)pAvg + 16),
            *(byte*)((nint)pAvg + 36),
            *(byte*)((nint)pAvg + 44) != 0,
            *(int*)((nint)pAvg + 20),
            num7,
            *(float*)((nint)pAvg + 28),
            num2,
            fBattery,
            *(float*)((nint)pAvg + 48),
            *(float*)((nint)pAvg + 52),
            bIceFirmware,
            bAHRSinstalled);
    }

    internal static unsafe float calcPowerUsageAverageBT(
        t_planSettings* pPlan,
        t_avgSettings* pAvg,
        t_bottonTrackSettings* pBTrack,
        bool bPowerOverMeasureInterval,
        float fBattery,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        float num2;
        var num9 = *(int*)pAvg;
        if (num9 == 1)
        {
            num2 = 1f;
        }
        else
        {
            switch (*(int*)((nint)pPlan + 16))
            {
                case 55:
                case 60:
                case 75:
                case 100:
                case 250:
                    num2 = 1.0642f;
                    break;
                default:
                    num2 = 1.1034f;
                    break;
            }
        }

        int num7;
        if (bPowerOverMeasureInterval)
        {
            num7 = *(int*)((nint)pPlan + 4);
        }
        else
        {
            num7 = *(int*)((nint)pAvg + 20);
        }

        float bandwidth;
        switch (*(int*)((nint)pAvg + 24))
        {
            case 0:
                bandwidth = 0.0625f;
                break;
            case 2:
                bandwidth = 0.5f;
                break;
            default:
                bandwidth = 0.25f;
                break;
        }

        return calcPowerUsageCPBT(*(int*)((nint)pPlan + 16), bandwidth,
            *(float*)((nint)pAvg + 12), *(float*)((nint)pAvg + 8), *(int*)((nint)pAvg + 4), num9,
            *(float*)((nint)pAvg + 32), *(int*)((nint)pAvg + 16),
            *(byte*)((nint)pAvg + 36), *(byte*)((nint)pAvg + 44) != 0, *(int*)((nint)pAvg + 20),
            num7, *(float*)((nint)pAvg + 28), num2, fBattery, *(byte*)((nint)pAvg + 45) != 0,
            *(float*)pBTrack, *(float*)((nint)pBTrack + 4), *(float*)((nint)pBTrack + 8),
            *(int*)((nint)pBTrack + 12), *(float*)((nint)pAvg + 48), *(float*)((nint)pAvg + 52),
            bIceFirmware, bAHRSinstalled);
    }

    internal static unsafe float calcPowerUsageBurstSettings(
        t_planSettings* pPlan,
        t_burstSettings* pBrt,
        bool bPowerOverMeasureInterval,
        float fBattery,
        _EchoSettings* pEchoCfg,
        t_burstHRSettings* pBrtHR,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        double num4;
        var num2 = hasBeam5((short)*(int*)pBrt, (ushort)*(int*)((nint)pBrt + 40));
        var num8 = *(int*)pBrt;
        if (num8 == 1)
        {
            num4 = 1.0;
        }
        else
        {
            switch (*(int*)((nint)pPlan + 16))
            {
                case 55:
                case 60:
                case 75:
                case 100:
                case 250:
                    num4 = 1.0642f;
                    break;
                default:
                    num4 = 1.1034f;
                    break;
            }
        }

        float num5;
        if (bPowerOverMeasureInterval)
        {
            num5 = *(int*)((nint)pPlan + 12);
        }
        else
        {
            num5 = (float)((float)*(int*)((nint)pBrt + 8) / (double)*(float*)((nint)pBrt + 24));
        }

        return calcPowerUsageBurst(*(int*)((nint)pPlan + 16), *(float*)((nint)pBrt + 16),
            *(float*)((nint)pBrt + 12), *(int*)((nint)pBrt + 4), num8,
            *(float*)((nint)pBrt + 36), *(float*)((nint)pBrt + 24), *(int*)((nint)pBrt + 20),
            *(int*)((nint)pBrt + 8), (int)num5, *(byte*)((nint)pBrt + 48) != 0, num2,
            *(float*)((nint)pBrt + 28), *(float*)((nint)pBrt + 32), (float)num4, fBattery,
            *(byte*)((nint)pBrt + 50) != 0, *(float*)((nint)pBrt + 56), *(float*)((nint)pBrt + 60),
            *(byte*)((nint)pBrt + 64) != 0, pEchoCfg, *(int*)((nint)pBrt + 68), *(int*)((nint)pBrt + 72),
            pBrtHR, bIceFirmware, bAHRSinstalled);
    }

    internal static unsafe float calcPowerUsageBurstSettingsBT(
        t_planSettings* pPlan,
        t_burstSettings* pBrt,
        t_bottonTrackSettings* pBTrack,
        bool bPowerOverMeasureInterval,
        float fBattery,
        _EchoSettings* pEchoCfg,
        t_burstHRSettings* pBrtHR,
        bool bIceFirmware,
        bool bAHRSinstalled)
    {
        double num4;
        var num2 = hasBeam5((short)*(int*)pBrt, (ushort)*(int*)((nint)pBrt + 40));
        var num8 = *(int*)pBrt;
        if (num8 == 1)
        {
            num4 = 1.0;
        }
        else
        {
            switch (*(int*)((nint)pPlan + 16))
            {
                case 55:
                case 60:
                case 75:
                case 100:
                case 250:
                    num4 = 1.0642f;
                    break;
                default:
                    num4 = 1.1034f;
                    break;
            }
        }

        float num5;
        if (bPowerOverMeasureInterval)
        {
            num5 = *(int*)((nint)pPlan + 12);
        }
        else
        {
            num5 = (float)((float)*(int*)((nint)pBrt + 8) / (double)*(float*)((nint)pBrt + 24));
        }

        return calcPowerUsageBurstBT(*(int*)((nint)pPlan + 16), *(float*)((nint)pBrt + 16),
            *(float*)((nint)pBrt + 12), *(int*)((nint)pBrt + 4), num8,
            *(float*)((nint)pBrt + 36), *(float*)((nint)pBrt + 24), *(int*)((nint)pBrt + 20),
            *(int*)((nint)pBrt + 8), (int)num5, *(byte*)((nint)pBrt + 48) != 0, num2,
            *(float*)((nint)pBrt + 28), *(float*)((nint)pBrt + 32), (float)num4, fBattery,
            *(byte*)((nint)pBrt + 49) != 0, *(float*)pBTrack, *(float*)((nint)pBTrack + 4),
            *(float*)((nint)pBTrack + 8), *(int*)((nint)pBTrack + 12), *(byte*)((nint)pBrt + 50) != 0,
            *(float*)((nint)pBrt + 56), *(float*)((nint)pBrt + 60), *(byte*)((nint)pBrt + 64) != 0, pEchoCfg,
            *(int*)((nint)pBrt + 68), *(int*)((nint)pBrt + 72), pBrtHR, bIceFirmware, bAHRSinstalled);
    }

    internal static float calcStoragePower(float fMBperHour) => (float)(fMBperHour * 1024.0 * 1024.0 / 3600.0) * 3.0517578E-05f * 20f;

    internal static float fGetMaxProfRange(int iFrequency, bool bHR)
    {
        float num;
        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                num = 1.0642f;
                break;
            default:
                num = 1.1034f;
                break;
        }

        if (bHR)
        {
            return (float)(9.0 / num);
        }

        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
                return (float)(1400.0 / num);
            case 100:
                return (float)(660.0 / num);
            case 250:
                return (float)(234.0 / num);
            case 333:
                return (float)(175.0 / num);
            case 500:
                return (float)(77.84 / num);
            case 1000:
                return (float)(34.0 / num);
            default:
                return 0f;
        }
    }

    internal static float fGetMaxEchoRange(int iFrequency)
    {
        float num;
        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
            case 100:
            case 250:
                num = 1.0642f;
                break;
            default:
                num = 1.1034f;
                break;
        }

        switch (iFrequency)
        {
            case 55:
            case 60:
            case 75:
                return (float)(1400.0 / num);
            case 100:
                return 450f;
            case 250:
                return (float)(234.0 / num);
            case 333:
                return (float)(175.0 / num);
            case 500:
                return (float)(77.84 / num);
            case 1000:
                return (float)(34.0 / num);
            default:
                return 0f;
        }
    }

    internal static float calcNumAlternateAltiRawBurst(float nCycles, int altiraw)
    {
        if (altiraw <= 0)
        {
            return 0f;
        }

        float num = altiraw;
        return (float)((float)(Math.Floor((fminf(nCycles, 1f) * 0.5 + 0.5) * 2.0) * 0.5) +
                       (Math.Floor(((nCycles - 1.0 - num) / num * 0.5 + 0.5) * 2.0) * 0.5 +
                        Math.Floor(((nCycles - (double)num) / num * 0.5 + 0.5) * 2.0) * 0.5));
    }

    internal static float calcNumAlternateAltiRawAverage(float nCycles, int altiraw) =>
        altiraw <= 0 ? 0f :
        (float)Math.Floor(nCycles + 0.5);

    internal static float getSamplingFrequency(int Fc, float BW)
    {
        float num;
        switch (Fc)
        {
            case 55:
            {
                num = 55555.555f;
                if (BW > 0.24)
                {
                    num = 62500f;
                }

                break;
            }

            case 75:
            {
                num = 76923.08f;
                break;
            }

            default:
            {
                num = (float)(Fc * 1000.0);
                if (num < 56000f && BW > 0.24)
                {
                    num = 62500f;
                }

                break;
            }
        }

        return num;
    }

    internal static unsafe void calcHREnergy(int freq, int nb, int hr5, t_burstHRSettings* pBrtHR, float* EpingHR, float* ErecvHR, float* Eensavg)
    {
        var num15 = 0f;
        var num13 = 0f;
        var num14 = (float)(hr5 != 0 ? 0.35 : 0.7);
        if (freq != 500)
        {
            if (freq == 1000)
            {
                num13 = (float)(hr5 != 0 ? 0.588 : 0.805);
                num15 = (float)(hr5 != 0 ? 0.0 : 0.01);
            }
        }
        else
        {
            num13 = (float)(hr5 != 0 ? 0.588 : 0.745);
            num15 = (float)(hr5 != 0 ? 0.0 : 0.01);
        }

        var num2 = (float)(*(float*)((nint)pBrtHR + 20) * 2.0 / 1500.0);
        var f = *(float*)((nint)pBrtHR + 28);
        if (f > -100f && f < -20f)
        {
            f = -20f;
        }

        var num3 = f / 10f;

        float num5 = nb;
        *EpingHR = (float)((float)(((float)Math.Pow(10.0, num3) * 29.040000915527344 + 0.9599999785423279) * (num2 * 1.1033999919891357) + 0.005693 + num14 * 1.1033999919891357 * *(float*)((nint)pBrtHR + 4) / 750.0) * (double)num5);
        var num4 = (float)((float)*(int*)((nint)pBrtHR + 16) * (double)*(float*)((nint)pBrtHR + 20));

        var num9 = (float)((float)(((double)*(float*)((nint)pBrtHR + 24) + num4 + *(float*)((nint)pBrtHR + 4)) * 1.1033999919891357 / 750.0) * ((double)num5 * num15 + num13));
        *ErecvHR = num9;

        float num11;
        float num12;
        if (*(int*)pBrtHR != 0)
        {
            var num16 = *(int*)((nint)pBrtHR + 12);
            double c = nb;
            num11 = (float)(num16 / 6 * (c * 0.03) * (num4 / 5.17));
            var num17 = *(int*)((nint)pBrtHR + 16);
            num12 = (float)((num17 * num16 / 1536 * 0.006 + num17 * 0.006 * 0.00390625) * c);
        }
        else
        {
            double c = nb;
            num11 = (float)(num4 / 5.17 * c * 0.006);
            num12 = (float)(c * 2.734375E-05 * *(int*)((nint)pBrtHR + 16));
        }

        *ErecvHR = (float)(num11 * 0.3400000035762787 + num9);
        *Eensavg = num12 * 0.3f;
    }

    internal static float fGetBeamVelRangeHR5(int freq, float fLag, int proc, int nSideCorr)
    {
        var num = (float)(2250000.0 / ((freq << 2) * 1000.0 * fLag));
        return (float)(proc == 0 ? num * 0.5 : (float)nSideCorr * (double)num + num * 0.5);
    }

    internal static float fCalcLagHR5(int freq, float fVelRange, int proc, int nSideCorr)
    {
        var num = (float)(2250000.0 / ((freq << 2) * 1000.0 * fVelRange));
        return (float)(proc == 0 ? num * 0.5 : (nSideCorr + 0.5) * num);
    }

    internal static int hasBeam5(short nBeams, ushort ch)
    {
        if (nBeams >= 5)
        {
            return 1;
        }

        if (nBeams <= 4 && ch == 0)
        {
            return 0;
        }

        var result = 0;
        ushort digits = 5;
        var value = ch;
        while (digits > 0)
        {
            result = value % 10 == 5 ? 1 : 0;
            value = (ushort)(value / 10);
            digits--;
            if (result != 0)
            {
                break;
            }
        }

        return result;
    }

    internal static unsafe float calcEchoPingEnergy(_EchoSettings* pEchoCfg, ushort echogram, float* pTpulseComp)
    {
        *pTpulseComp = 0.0f;
        ushort num8;
        float num7;
        ushort num4;
        ushort num1;
        switch (echogram)
        {
            case 2:
                num8 = *(ushort*)((nint)pEchoCfg + 20);
                num7 = *(float*)((nint)pEchoCfg + 24);
                num4 = *(ushort*)((nint)pEchoCfg + 50);
                num1 = *(ushort*)((nint)pEchoCfg + 22);
                break;
            case 3:
                num8 = *(ushort*)((nint)pEchoCfg + 32);
                num7 = *(float*)((nint)pEchoCfg + 36);
                num4 = *(ushort*)((nint)pEchoCfg + 52);
                num1 = *(ushort*)((nint)pEchoCfg + 34);
                break;
            default:
                num8 = *(ushort*)((nint)pEchoCfg + 8);
                num7 = *(float*)((nint)pEchoCfg + 12);
                num4 = *(ushort*)((nint)pEchoCfg + 48);
                num1 = *(ushort*)((nint)pEchoCfg + 10);
                break;
        }

        var num3 = (float)(num8 / 1000.0);
        var nBins = *(ushort*)((nint)pEchoCfg + 4);
        var cellSize = *(float*)pEchoCfg;
        float num5;
        if (num4 == 0)
        {
            double num10 = nBins;
            num5 = (float)((float)(num10 * 0.33 * cellSize * num3 + (num10 * 0.0008 + 2.7)) * 0.246 * 0.001);
        }
        else
        {
            float num9;
            if (num8 != 90)
            {
                num9 = (float)((float)Math.Pow(num3, 2.0) * (nBins * 2.6 * cellSize * num7));
            }
            else
            {
                var num11 = num1 != 1 ? 3.0 : 1.0;
                num9 = (float)(nBins * 0.448 * cellSize * (num7 + num11));
                if (num1 != 1)
                {
                    num9 = (float)(num1 * 0.35 * num9);
                }
            }

            *pTpulseComp = num9 / 1000f;
            num5 = (float)(num9 * 0.3499999940395355 * 0.001);
            double num14 = nBins;
            num9 = (float)(num14 * 0.085 * cellSize * num3 + 2.7 + num14 * 0.0021);
            *pTpulseComp = (float)(num9 / 1000.0 + *pTpulseComp);
            num5 = (float)(num1 * 0.3100000023841858 * num9 * 0.001 + num5);
        }

        var num6 = (float)(0.04 - (double)nBins * cellSize / 750.0);
        if (num6 > 0f)
        {
            num5 = (float)(num6 * 0.13 + num5);
        }

        return num5;
    }

    internal static int calcMinPingsAI(int desiredAI) =>
        (int)Math.Ceiling((float)desiredAI / 60.0);

    internal static float fGetMaxEchoXmit(int iFrequency)
    {
        switch (iFrequency)
        {
            case 70:
            case 90:
                return 6f;
            case 120:
                return 4f;
            case 250:
                return 2f;
            case 333:
            case 500:
                return 1f;
            case 1000:
                return 0.5f;
            default:
                return 0f;
        }
    }

    internal static float minEchoBlankingDistance(int iFrequency)
    {
        switch (iFrequency)
        {
            case 333:
            case 500:
                return 0.5f;
            case 1000:
                return 0.1f;
            default:
                return 2f;
        }
    }

    internal static unsafe void calculateVR(float VR_original, float* VR_average, float* VR_burst4, float* VR_burst_vertical)
    {
        if (VR_original == 1f)
        {
            *VR_average = 1.2f;
            *VR_burst4 = 1f;
            *VR_burst_vertical = 1.1f;
        }
        else if (VR_original == 2.5f)
        {
            *VR_average = 2.7f;
            *VR_burst4 = 2.3f;
            *VR_burst_vertical = 2.5f;
        }
        else if (VR_original == 5f)
        {
            *VR_average = 5f;
            *VR_burst4 = 4.5f;
            *VR_burst_vertical = 4.75f;
        }
        else
        {
            *VR_average = 0.0f;
            *VR_burst4 = 0.0f;
            *VR_burst_vertical = 0.0f;
        }
    }

#if CRT_MODULE_INIT // C runtime load errors: use the undefined ModuleLoadException, ModuleUninitializer, _GUID
    internal static void ThrowNestedModuleLoadException(
        Exception innerException,
        Exception nestedException) =>
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);

    internal static void ThrowModuleLoadException(string errorMessage) => throw new ModuleLoadException(errorMessage);

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException) => throw new ModuleLoadException(errorMessage, innerException);

    internal static void AddUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        return new Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }

    [return: MarshalAs(UnmanagedType.I1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        var reason = __scrt_native_dllmain_reason;
        return reason != 0 && reason != 1;
    }
#endif

    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

#if CRT_MODULE_INIT // C runtime state: uses the undefined CRT members da, db, bg, bn, be
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.I1)]
    internal static bool NeedsUnload() => da() && !bg || db() && !bn && __scrt_current_native_startup_state == default;

    [return: MarshalAs(UnmanagedType.I1)]
    internal static bool IsInitialized()
    {
        return be;
    }
#endif

    internal static void ResetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void ResetUninitializeStarted()
    {
        uninitializeStarted = 0;
    }

    internal static void ResetStartupFlag()
    {
        startupFlag = false;
    }

#if CRT_MODULE_INIT // C runtime module start-up: uses the undefined types Progress, LanguageSupport, w and the CRT members bh, bk, dt, dw
    internal static void ResetInitProgress4()
    {
        initProgress4 = default;
    }

    internal static void ResetInitProgress3()
    {
        initProgress3 = default;
    }

    internal static void ResetInitProgress1()
    {
        initProgress1 = default;
    }

    internal static void ResetInitProgress2()
    {
        initProgress2 = default;
    }

    [SecuritySafeCritical]
    internal static unsafe void PrepareDefaultDomain(LanguageSupport* c)
    {
        SetErrorMessage((w*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");

        de();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void RegisterUnloadEvents(LanguageSupport* c)
    {
        SetErrorMessage((w*)c, "The C++ module failed to load during registration for the unload events.\n");
        AddUnloadHandler(OnDomainUnload);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int DomainExitCallback(void* cookie)
    {
        _exit_callback();
        bg = false;

        if (bk)
        {
            _cexit();
            __scrt_current_native_startup_state = default;
            bk = false;
        }

        bn = false;
        return 0;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object A_0, EventArgs A_1)
    {
        if (domainInitialized != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
        {
            var doClose = Interlocked.Decrement(ref bh) == 0;

            RunAppExitCallback();

            if (doClose)
            {
                dw();
            }
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void Cleanup(LanguageSupport* c, Exception innerException)
    {
        try
        {
            var cond = Interlocked.Decrement(ref bh) == 0;

            RunAppExitCallback();
            if (cond)
            {
                dw();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* CreateLanguageSupport(LanguageSupport* c)
    {
        AllocHandle((w*)c);
        return c;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(LanguageSupport* c)
    {
        FreeHandle((w*)c);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeModule(LanguageSupport* c)
    {
        var incremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetErrorMessage((w*)c, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref bh);
                incremented = true;
            }

            dt(c);
        }
        catch (Exception innerException)
        {
            if (incremented)
            {
                Cleanup(c, innerException);
            }

            ThrowModuleLoadException(GetErrorMessage((w*)c), innerException);
        }
        catch
        {
            if (incremented)
            {
                Cleanup(c, null);
            }

            ThrowModuleLoadException(GetErrorMessage((w*)c), null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(w* c)
    {
        var gcHandle = (GCHandle)new IntPtr(*(int*)c);
        return (string)gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe w* SetErrorMessage(w* c, string s)
    {
        var gcHandle = (GCHandle)new IntPtr(*(int*)c);
        gcHandle.Target = s;
        return c;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeHandle(w* c)
    {
        var gcHandle = (GCHandle)new IntPtr(*(int*)c);
        gcHandle.Free();
        *(int*)c = 0;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe w* AllocHandle(w* c)
    {
        var h = (IntPtr)GCHandle.Alloc(null);
        *(int*)c = (int)h;
        return c;
    }
#endif

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            var handle = new IntPtr(lockHandle);
            return GCHandle.FromIntPtr(handle);
        }

        return null;
    }

#if CRT_MODULE_INIT // C runtime lock and atexit lists: use the undefined CRT members ei, ej, ek, bx, cc, bz and ThisModule
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        ei(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.I1)]
    internal static bool IsLockAvailable()
    {
        return ej() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        if (!IsLockAvailable())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }

        lockRefCount++;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockRef()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            ek();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(ej());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(ej());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.I1)]
    internal static bool TryEnterLock()
    {
        var flag = false;
        if (IsLockAvailable())
        {
            EnterLock();
            flag = true;
        }
        return flag;
    }

    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.I1)]
    [DebuggerStepThrough]
    internal static bool TryExitLock()
    {
        var flag = false;
        if (IsLockAvailable())
        {
            ExitLock();
            flag = true;
        }
        return flag;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.I1)]
    [SecurityCritical]
    internal static bool AcquireLock()
    {
        AddLockRef();
        return IsLockAvailable();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        ReleaseLockRef();
    }

    [SecurityCritical]
    internal static unsafe int _atexit_helper(
        delegate*<void> func,
        uint* __pexit_list_size,
        delegate*<void>** __ponexitend_e,
        delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }

        if (TryEnterLock())
        {
            try
            {
                try
                {
                    var begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    var end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    var usedBytes = (int)((nint)end - (nint)begin);
                    if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            var oldBytes = *__pexit_list_size * 4;
                            var growBytes = oldBytes >= 2048U ? 2048U : oldBytes;
                            var newBlock = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(oldBytes + growBytes)));
                            end = (delegate*<void>*)((nint)newBlock.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newBlock.ToPointer();
                            var size = *__pexit_list_size;
                            var growEntries = 512U >= size ? size : 512U;
                            *__pexit_list_size = size + growEntries;
                        }
                        catch (OutOfMemoryException)
                        {
                            var newBlock = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 8)));
                            end = (delegate*<void>*)((nint)newBlock.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)newBlock.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }

                    *end = func;
                    end++;
                    registered = func;

                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitLock();
            }

            if (registered != null)
            {
                return 0;
            }
        }

        return -1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        var num = 0;
        if (AcquireLock())
        {
            var block = Marshal.AllocHGlobal(128);
            bx = (delegate*<void>*)EncodePointer(block.ToPointer());
            cc = bx;
            bz = 32U;
            num = 1;
        }

        return num;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (AcquireLock())
        {
            var block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32U;
        }

        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandle() => typeof(ThisModule).Module.ModuleHandle;

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        var methodHandle = GetModuleHandle().ResolveMethodHandle((int)(void*)methodToken);
        var functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
#endif
}
