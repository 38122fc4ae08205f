namespace Calsatra.DataModels.Pd
{
    using System;

    /// <summary>
    /// Waves processing methods.
    /// </summary>
    public enum PdWaveProcessingMethod : byte
    {
        /// <summary>
        /// My processing.
        /// </summary>
        MyProcType = 0,

        /// <summary>
        /// My second processing.
        /// </summary>
        MySecondProcType
    }

    /// <summary>
    /// Spectrum types.
    /// </summary>
    public enum PdSpectrumType : byte
    {
        /// <summary>
        /// My Spectrum Type.
        /// </summary>
        MySpectrumType = 0,

        /// <summary>
        /// My Sceond Spectrum Type.
        /// </summary>
        MySecondSpectrumType
    }

    /// <summary>
    /// Status bits.
    /// </summary>
    [Flags]
    public enum PdStatusBits : int
    {
        /// <summary>
        /// No bits.
        /// </summary>
        None = 0,
        /// <summary>
        /// Orientation up.
        /// </summary>
        OrientationUp = 1,
        /// <summary>
        /// Fine scaled profile speed.
        /// </summary>
        FineScaledProfileSpeed = 2,
        /// <summary>
        /// Pitch out of range.
        /// </summary>
        PitchOutOfRange = 4,
        /// <summary>
        /// Roll out of range.
        /// </summary>
        RollOutOfRange = 8,
        /// <summary>
        /// Wakeup mask.
        /// </summary>
        WakeupMask = 48,
        /// <summary>
        /// Power level mask.
        /// </summary>
        PowerLevelMask = 192,
    }

    /// <summary>
    /// Possible PD errors.
    /// </summary>
    [Flags]
    public enum PdErrors : ushort
    {
         /// <summary>
        /// No errors.
        /// </summary>
        None = 0,
        /// <summary>
        /// No compass.
        /// </summary>
        NoCompass = 1,
        /// <summary>
        /// Invalid profile data.
        /// </summary>
        InvalidProfileData = 2,
        /// <summary>
        /// Invalid sensor data.
        /// </summary>
        InvalidSensorData = 4,
        /// <summary>
        /// Tag bit.
        /// </summary>
        TagBit = 8,
        /// <summary>
        /// Flash error.
        /// </summary>
        FlashError = 16,
        /// <summary>
        /// CTD sensor error.
        /// </summary>
        CTDSensorError = 64
    }
}
