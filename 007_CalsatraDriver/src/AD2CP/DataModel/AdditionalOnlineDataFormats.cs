/*
 * Maps the prefix-syntax "AODF" command onto twelve UInt16 settings. It is marked Serializable and
 * carries a single FwVersion value.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// The keys form a grid of four data kinds (BT, WT, CP, ALTI) by three sets, suffixed A, B and
    /// RS. The property names end in A, B and S to match.
    /// </summary>
    [Serializable]
    [CommandDefinition("AODF", CommandSyntaxType.Prefix)]
    [FwVersion("3056.4")]
    public class AdditionalOnlineDataFormats
    {
        #region Properties
        /// <summary>
        /// The A group spans DFBTA through DFALTIA. The B and RS groups below repeat the same four
        /// kinds in the same order.
        /// </summary>
        [CommandParameter("DFBTA")]
        public UInt16 AdditionalBottomTrackDataA { get; set; }
        [CommandParameter("DFWTA")]
        public UInt16 AdditionalWaterTrackDataA { get; set; }
        [CommandParameter("DFCPA")]
        public UInt16 AdditionalCurrentProfileDataA { get; set; }
        [CommandParameter("DFALTIA")]
        public UInt16 AdditionalAltimeterDataA { get; set; }
        [CommandParameter("DFBTB")]
        public UInt16 AdditionalBottomTrackDataB { get; set; }
        [CommandParameter("DFWTB")]
        public UInt16 AdditionalWaterTrackDataB { get; set; }
        [CommandParameter("DFCPB")]
        public UInt16 AdditionalCurrentProfileDataB { get; set; }
        [CommandParameter("DFALTIB")]
        public UInt16 AdditionalAltimeterDataB { get; set; }
        /// <summary>
        /// The property names use S, but the keys for this group end in RS, so the keys cannot be
        /// built from the property names.
        /// </summary>
        [CommandParameter("DFBTRS")]
        public UInt16 AdditionalBottomTrackDataS { get; set; }
        [CommandParameter("DFWTRS")]
        public UInt16 AdditionalWaterTrackDataS { get; set; }
        [CommandParameter("DFCPRS")]
        public UInt16 AdditionalCurrentProfileDataS { get; set; }
        [CommandParameter("DFALTIRS")]
        public UInt16 AdditionalAltimeterDataS { get; set; }
        #endregion
    }
}
