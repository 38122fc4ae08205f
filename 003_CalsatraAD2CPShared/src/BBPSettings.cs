// The C structs of the BBP calculator. Module1 and BBPShared read and write them by byte offset only,
// so each one is an opaque block of the size its setter's offsets imply (BBPShared steps plan 1 with "+ 1").
using System.Runtime.InteropServices;

/// <summary>
/// Size 20 covers SetPlanCfg's last int at offset 16. It is also the step of "m_pPlanCfg + 1", so
/// it must equal the native struct size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct t_planSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct t_avgSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct t_burstSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct t_burstHRSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 68)]
internal struct _EchoSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct t_bottonTrackSettings
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct t_alternateSettings
{
}

/// <summary>
/// Seven floats read at offsets 0 to 24. t_resultPower has the same layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct t_resultMemory
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct t_resultPower
{
}

internal enum te_Bw
{
    te_Bw_wide,
    te_Bw_med,
    te_Bw_narrow
}
