/*
 * Produces one virtual instrument token for each configuration that VirtualModelHelper loads from
 * a folder.
 */
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.Driver.Instrument;
using System;
using System.Collections.Generic;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    public class VirtualInstrumentDiscovery : IInstrumentDiscovery
    {
        string virtualConfigFolderPath;

        public VirtualInstrumentDiscovery(string virtualConfigFolderPath)
        {
            this.virtualConfigFolderPath = virtualConfigFolderPath;
        }

        public List<IInstrumentToken> Discover()
        {
            List<IInstrumentToken> tokens = new List<IInstrumentToken>();

            // Each call reloads the folder and wraps every entry in a fresh token, and that token
            // constructs a new VirtualInstrument. Dictionary keys are ignored, and instances from
            // earlier calls are not reused.
            Dictionary<VirtualInstrumentConfigKey, VirtualInstrumentConfig> vInstrumentConfigs = VirtualModelHelper.GetVInstrumentConfig(virtualConfigFolderPath);
            foreach (var vinstrumentConfig in vInstrumentConfigs)
            {
                tokens.Add(new VirualInstrumentToken(vinstrumentConfig.Value));        
            }

            return tokens;
        }

        public List<IInstrumentToken> Discover(Predicate<IInstrumentToken> match)
        {
            throw new NotImplementedException();
        }
    }
}
