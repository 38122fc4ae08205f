/*
 * Saves a snapshot of a connected instrument's configuration as a JSON file in a folder, and reads
 * such files back keyed by frequency and bottom-track flag. The file name carries the key:
 * "vConfig_" plus the sensor frequency, with "_BT" appended for bottom-track firmware.
 * GetVInstrumentConfig parses the same pattern.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    public class VirtualModelHelper
    {
        /// <summary>
        /// Create a Virtual Instrument config file
        /// </summary>
        public static void CopyConfigToVInstrument(IInstrument inst, string virtualFolderPath)
        {
            // DefaultConfig and InstrumentConfig both come from separate GetDefaultConfig calls,
            // so the saved current configuration equals the instrument's defaults.
            var config = new VirtualInstrumentConfig()
            {
                BBPConfigLimits = inst.DeploymentLimits,
                DefaultConfig = inst.GetDefaultConfig(),
                HardwareInfo = inst.Configuration.BBPInfo,
                InstrumentConfig = inst.GetDefaultConfig(),
                BoardInfo = inst.Configuration.BoardInfo,
                Time = inst.GetTime(),
                SECConfiguration = inst.Configuration.SECConfiguration,
                RecorderState = inst.Configuration.RecorderState,
                Licenses = inst.Configuration.Licenses,
                InstrumentConfigLimits = inst.GetInstrumentConfigLimit()
            };

            // The major and minor firmware numbers are combined so the parser helper can decide
            // from the version whether the firmware supports bottom track.
            var firmwareVersion = new Version(config.HardwareInfo.Hardware.FWVersion, config.HardwareInfo.Hardware.FWVersionMinor);
            config.Licenses.RemoveAll(lic => lic.Feature == LicenseFeature.Power); // offically this doesn't exist, but it will crash BS2000 if present
            // The saved snapshot reports this host name instead of the one read from the
            // instrument.
            config.SECConfiguration.HostName = "Virtual instrument";
            // No extension is added. For example, frequency 1000 with bottom-track firmware gives
            // "vConfig_1000_BT", and File.WriteAllText overwrites any file of that name.
            var name = Path.Combine(virtualFolderPath, "vConfig_" + config.HardwareInfo.Sensors.Frequency);
            if (Calsatra.Driver.AD2CP.Parser.Command.Helper.IsBottomtrackFirmwareVersion(firmwareVersion))
            {
                name += "_BT";
            }
            File.WriteAllText(name, JsonConvert.SerializeObject(config));
        }

        /// <summary>
        /// Get Virtual Instrument configs from the files in a folder
        /// </summary>
        public static Dictionary<VirtualInstrumentConfigKey, VirtualInstrumentConfig> GetVInstrumentConfig(string virtualFolderPath)
        {
            var dic = new Dictionary<VirtualInstrumentConfigKey, VirtualInstrumentConfig> { };
            // GetFiles with no pattern lists only the folder's top-level files; subfolders are not
            // searched.
            foreach (var file in Directory.GetFiles(virtualFolderPath))
            {
                // "vConfig_1000_BT.json" splits into "vConfig", "1000" and "BT".
                // RemoveEmptyEntries makes a doubled underscore act like one. The "vConfig" test
                // below is case-sensitive.
                var nameParts = Path.GetFileNameWithoutExtension(file).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                if (nameParts.Length > 1 && nameParts[0] == "vConfig")
                {
                    int frequency = 0;
                    // Files whose second part is not an integer are skipped without being read.
                    if (int.TryParse(nameParts[1], out frequency))
                    {
                        // The error handler marks each error as handled, so members that fail to
                        // convert are skipped and the result may be only partly filled instead of
                        // an exception being thrown.
                        var instrumentConfig = JsonConvert.DeserializeObject<VirtualInstrumentConfig>(
                                File.ReadAllText(file),
                                new JsonSerializerSettings() { Error = (sender, args) => { args.ErrorContext.Handled = true; } }
                            );
                        bool isBT = false;
                        // A third part equal to "BT" in any letter case sets the flag; anything
                        // else, or no third part, means false. Parts after the third are ignored.
                        if (nameParts.Length > 2)
                        {
                            isBT = nameParts[2].Equals("BT", StringComparison.OrdinalIgnoreCase);
                        }
                        dic.Add(new VirtualInstrumentConfigKey() { Frequency = frequency, BottomTrack = isBT },
                                instrumentConfig);
                    }
                }
            }
            return dic;
        }
    }
}
