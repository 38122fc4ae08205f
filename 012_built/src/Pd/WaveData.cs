/*
 * Holds one record of summary wave estimates such as Hm0, Tp and DirMean, together with mean
 * pressure, current and distance values, detection counts, spectrum type, processing method, error
 * and checksum. Every estimate is a nullable field behind a property, so a value the record lacks
 * stays null rather than reading as zero. XmlSerializer writes the record under the pd_wavedata
 * type name and sees only the public properties, since the backing fields are private.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    [XmlType(TypeName = "pd_wavedata")]
    public class WaveData
    {
        /// <summary>
        /// A constant 80, as the record has no arrays. Records that carry arrays declare MinSize
        /// instead.
        /// </summary>
        public static readonly int FixedSize = 80;
        private DateTime timeStamp;

        private PdSpectrumType? spectrumType;

        private PdWaveProcessingMethod? processingMethod;

        private double? hm0;

        private double? h3;

        private double? h10;

        private double? hMax;

        private double? tm02;

        private double? tp;

        private double? tz;

        private double? dirTp;

        private double? sprTp;

        private double? dirMean;

        private double? uI;

        private double? pressureMean;

        /// <summary>
        /// The two detection counts are the only int fields; every other estimate is a double.
        /// </summary>
        private int? numNoDet;

        private int? numBadDet;

        private double? curSpeedMean;

        private double? curDirMean;

        private double? aSTDistanceMean;

        private double? iCEDistanceMean;

        private double? freqDirAmbLimit;

        private PdWaveErrors? error;
        private ushort checksum;

        /// <summary>
        /// Timestamp and Checksum are plain values, defaulting to DateTime.MinValue and 0 when
        /// nothing sets them.
        /// </summary>
        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }
        public PdSpectrumType? SpectrumType { get => spectrumType; set => spectrumType = value; }
        public PdWaveProcessingMethod? ProcessingMethod { get => processingMethod; set => processingMethod = value; }
        public double? Hm0 { get => hm0; set => hm0 = value; }
        public double? H3 { get => h3; set => h3 = value; }
        public double? H10 { get => h10; set => h10 = value; }
        public double? HMax { get => hMax; set => hMax = value; }
        public double? Tm02 { get => tm02; set => tm02 = value; }
        public double? Tp { get => tp; set => tp = value; }
        public double? Tz { get => tz; set => tz = value; }
        public double? DirTp { get => dirTp; set => dirTp = value; }
        public double? SprTp { get => sprTp; set => sprTp = value; }
        public double? DirMean { get => dirMean; set => dirMean = value; }
        public double? UI { get => uI; set => uI = value; }
        public double? PressureMean { get => pressureMean; set => pressureMean = value; }
        public int? NumNoDet { get => numNoDet; set => numNoDet = value; }
        public int? NumBadDet { get => numBadDet; set => numBadDet = value; }
        public double? CurSpeedMean { get => curSpeedMean; set => curSpeedMean = value; }
        public double? CurDirMean { get => curDirMean; set => curDirMean = value; }
        public double? ASTDistanceMean { get => aSTDistanceMean; set => aSTDistanceMean = value; }
        public double? ICEDistanceMean { get => iCEDistanceMean; set => iCEDistanceMean = value; }
        public double? FreqDirAmbLimit { get => freqDirAmbLimit; set => freqDirAmbLimit = value; }
        /// <summary>
        /// Nullable, so null means no error value was recorded, which differs from an error value
        /// of zero.
        /// </summary>
        public PdWaveErrors? Error { get => error; set => error = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
