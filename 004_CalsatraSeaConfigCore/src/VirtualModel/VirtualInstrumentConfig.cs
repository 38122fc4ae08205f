/*
 * Plain holder of the data one virtual instrument answers from. VirtualInstrument keeps this
 * object by reference, reads these public fields when asked and writes back into
 * SECConfiguration.HostName, Licenses and DefaultConfig.
 */
using System;
using System.Collections.Generic;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.SEC;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    public class VirtualInstrumentConfig
    {
        public BBPConfigLimits BBPConfigLimits;
        public BBPDvlConfigLimits BBPDvlConfigLimits;
        public DeploymentConfig DefaultConfig;
        public BBPDvlConfig DefaultDvlConfig;
        public BBPInfo HardwareInfo;
        public DeploymentConfig InstrumentConfig;
        public BoardInfo BoardInfo;
        public DateTime Time;
        public RecorderState RecorderState;
        public SECConfiguration SECConfiguration;
        public List<LicenseItem> Licenses;
        /// <summary>
        /// VirtualInstrument looks limits up here by key, so those lookups need this list to be
        /// non-null.
        /// </summary>
        public IList<InstrumentConfigLimit> InstrumentConfigLimits;
    }
}
