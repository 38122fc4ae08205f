/*
 * Converts a DeploymentConfig to a list of instrument set commands and back. A static table, built
 * once by reflection, links each command name to a DeploymentConfig property. The name comes from
 * a CommandDefinitionAttribute on the property's type, or on its element type for arrays.
 * ConvertToSetCommand walks the config in a fixed order and asks CommandBuilder for one command
 * per entry. The ConvertFromCommands overloads pass each line to
 * PopulateDeploymentConfigByCommand, which parses it with CommandLine and Helper and writes the
 * result into the matching property, growing arrays as the indexes require.
 */
namespace Calsatra.Driver.AD2CP.Parser
{
    using Command;
    using DataModel;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class DeploymentConfigParser
    {
        /// <summary>
        /// Cached reflection data for one property: the property to set, whether it holds an array,
        /// and, for arrays, the element type that Helper.Parse must produce.
        /// </summary>
        public class DeploymentConfigPropertyInfo
        {
            public PropertyInfo Info;
            public bool IsArray = false;
            public Type ElementType = null;
        }

        /// <summary>
        /// Keyed by command name. It is filled once in the static constructor and only read after
        /// that.
        /// </summary>
        private static readonly Dictionary<string, DeploymentConfigPropertyInfo> DeploymentConfigPropertyInfos;

        static DeploymentConfigParser()
        {
            DeploymentConfigPropertyInfos = new Dictionary<string, DeploymentConfigPropertyInfo>();
            // Every public property of DeploymentConfig gets an entry, so each property type, or
            // array element type, must carry CommandDefinitionAttribute. Without it, the as-cast
            // yields null and reading CommandName throws during type initialization.
            PropertyInfo[] infos = typeof(DeploymentConfig).GetProperties();
            foreach (PropertyInfo info in infos)
            {
                if (info.PropertyType.IsArray)
                {
                    Type elemType = info.PropertyType.GetElementType();
                    string cmdName = (Attribute.GetCustomAttribute(elemType, typeof(CommandDefinitionAttribute), false) as CommandDefinitionAttribute).CommandName;
                    // Dictionary.Add throws on a repeated key, so two properties whose types share
                    // a command name cannot both be registered.
                    DeploymentConfigPropertyInfos.Add(cmdName, new DeploymentConfigPropertyInfo { Info = info, IsArray = true, ElementType = elemType });
                }
                else
                {
                    string cmdName = (Attribute.GetCustomAttribute(info.PropertyType, typeof(CommandDefinitionAttribute), false) as CommandDefinitionAttribute).CommandName;
                    DeploymentConfigPropertyInfos.Add(cmdName, new DeploymentConfigPropertyInfo { Info = info });
                }
            }
        }

        /// <summary>
        /// 将DeploymentConfig转换为一系列命令，便于发送与应用
        /// </summary>
        public static string[] ConvertToSetCommand(DeploymentConfig config)
        {
            // Commands are grouped by kind in the order below. Each array element i is passed to
            // CommandBuilder.Set with i as its index.
            List<string> cmds = new List<string>();
            if (config.PlanConfig != null)
                for (int i = 0; i < config.PlanConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.PlanConfig[i],i).ToString());
                }
            if (config.ProfileConfig != null)
                for (int i = 0; i < config.ProfileConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.ProfileConfig[i], i).ToString());
                }
            if (config.BurstConfig != null)
                for (int i = 0; i < config.BurstConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.BurstConfig[i], i).ToString());
                }
            if (config.BurstHrConfig != null)
                for (int i = 0; i < config.BurstHrConfig.Length; i++)
                {
                    // A high-resolution burst command is emitted only when the burst at the same
                    // index has HighResolution or HighResolution5 set, so BurstConfig must be at
                    // least as long as BurstHrConfig. When BurstConfig is null, none of these
                    // commands are emitted.
                    if (config.BurstConfig != null)
                        if (config.BurstConfig[i].HighResolution || config.BurstConfig[i].HighResolution5)
                        {
                            cmds.Add(CommandBuilder.Set(config.BurstHrConfig[i], i).ToString());
                        }
                }
            if (config.EchoSounderConfig != null)
                for (int i = 0; i < config.EchoSounderConfig.Length; i++)
                {
                    // Echo sounder entries follow the same rule, keyed on
                    // BurstConfig[i].EchoSounder.
                    if (config.BurstConfig != null)
                        if (config.BurstConfig[i].EchoSounder)
                        {
                            cmds.Add(CommandBuilder.Set(config.EchoSounderConfig[i], i).ToString());
                        }
                }
            if (config.BTConfig != null)
                for (int i = 0; i < config.BTConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.BTConfig[i], i).ToString());
                }
            if (config.TmAvgConfig != null)
                for (int i = 0; i < config.TmAvgConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.TmAvgConfig[i],i).ToString());
                }
            if (config.TmBottomTrackConfig != null)
                for (int i = 0; i < config.TmBottomTrackConfig.Length; i++)
                {
                    cmds.Add(CommandBuilder.Set(config.TmBottomTrackConfig[i], i).ToString());
                }
            if (config.WaveProcessingConfig != null)
                for (int i = 0; i < config.WaveProcessingConfig.Length; i++)
                {
                    // Null elements are skipped here and in TmWaveConfig, but the remaining ones
                    // keep their original index: elements 0 and 2 produce commands for indexes 0
                    // and 2.
                    if (config.WaveProcessingConfig[i] != null)
                        cmds.Add(CommandBuilder.Set(config.WaveProcessingConfig[i], i).ToString());
                }
            if (config.TmWaveConfig != null)
                for (int i = 0; i < config.TmWaveConfig.Length; i++)
                {
                    if (config.TmWaveConfig[i] != null)
                        cmds.Add(CommandBuilder.Set(config.TmWaveConfig[i], i).ToString());
                }
            // The single-valued configs use fixed indexes: 1 for SeasonConfig, and 0 for
            // AlternateConfig and LadcpConfig.
            if (config.SeasonConfig != null)
                cmds.Add(CommandBuilder.Set(config.SeasonConfig, 1).ToString());
            if (config.AlternateConfig != null)
                cmds.Add(CommandBuilder.Set(config.AlternateConfig, 0).ToString());
            if (config.LadcpConfig != null)
                cmds.Add(CommandBuilder.Set(config.LadcpConfig, 0).ToString());

            return cmds.ToArray();
        }

        /// <summary>
        /// 将一系列命令转换为DeploymentConfig，便于发送与应用
        /// </summary>
        /// <param name="unknownCommands">无法识别的指令</param>
        public static DeploymentConfig ConvertFromCommands(string[] commands, ref List<string> unknownCommands, bool ignoreUnknownCommand = false)
        {
            DeploymentConfig deploymentConfig = new DeploymentConfig();
            // The caller's list must already exist. It is emptied so that it holds only the
            // unknown lines from this call.
            unknownCommands.Clear();

            foreach (string s in commands)
            {
                // Lines containing setdefault or save,all in any letter case are skipped, and so
                // are blank lines.
                if (s.ToLower().Contains("setdefault"))
                    continue;
                if (s.ToLower().Contains("save,all"))
                    continue;
                if (string.IsNullOrWhiteSpace(s))
                    continue;
                var result = PopulateDeploymentConfigByCommand(s,ref deploymentConfig);
                // With ignoreUnknownCommand set, an unrecognised or unparsable line is collected
                // and processing continues. Otherwise the first such line aborts the whole
                // conversion.
                if (!result)
                {
                    if (ignoreUnknownCommand)
                    {
                        unknownCommands.Add(s);
                        continue;
                    }
                    throw new Exception("Unknown command.");
                }
            }

            return deploymentConfig;
        }

        /// <summary>
        /// Filters lines the same way as the overload above, but when ignoreUnknownCommand is set,
        /// failing lines are dropped without being recorded.
        /// </summary>
        public static DeploymentConfig ConvertFromCommands(string[] commands, bool ignoreUnknownCommand = false)
        {
            DeploymentConfig deploymentConfig = new DeploymentConfig();

            foreach (string s in commands)
            {
                if (s.ToLower().Contains("setdefault"))
                    continue;
                if (s.ToLower().Contains("save,all"))
                    continue;
                if (string.IsNullOrWhiteSpace(s))
                    continue;
                var result = PopulateDeploymentConfigByCommand(s, ref deploymentConfig);
                if (!result && !ignoreUnknownCommand)
                {
                    throw new Exception("Unknown command.");
                }
            }

            return deploymentConfig;
        }

        /// <summary>
        /// Returns true once the parsed value is stored. Returns false when the base command name
        /// has no table entry, when an array element fails to parse, or when the property setter
        /// throws.
        /// </summary>
        public static bool PopulateDeploymentConfigByCommand(string command, ref DeploymentConfig deploymentConfig)
        {
            // Called with the command text alone, unlike the key-value parsing used in
            // DataModelSerializer.
            CommandLine cmdLine = CommandLine.Parse(command);

            if (DeploymentConfigPropertyInfos.ContainsKey(cmdLine.BaseCommandName))
            {
                DeploymentConfigPropertyInfo info = DeploymentConfigPropertyInfos[cmdLine.BaseCommandName];
                object val = null;

                if (info.IsArray)
                {
                    object elemVal = null;
                    try
                    {
                        // Element parse errors become false, so the caller can treat the line as
                        // unknown.
                        elemVal = Helper.Parse(info.ElementType, cmdLine);
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    // The current array is reused when it is long enough, so values that earlier
                    // lines set at other indexes are kept.
                    val = info.Info.GetValue(deploymentConfig);

                    if (val != null)
                    {
                        // An index inside the array overwrites that slot in place, and the later
                        // SetValue writes the same array back.
                        if ((val as Array).Length >= cmdLine.Idx + 1)
                        {
                            (val as Array).SetValue(elemVal, cmdLine.Idx);
                        }
                        else
                        {
                            // Growth example: an existing array of length 2 and Idx 3 give a
                            // length-4 array with slots 0-1 copied, slot 2 at the element type's
                            // default value and slot 3 set.
                            Array arr = Array.CreateInstance(info.ElementType, cmdLine.Idx + 1);
                            Array.Copy(val as Array, arr, (val as Array).Length);
                            arr.SetValue(elemVal, cmdLine.Idx);
                            val = arr;
                        }
                    }
                    else
                    {
                        // When there is no array yet, one of length Idx + 1 is created, so Idx 2
                        // leaves slots 0 and 1 at their default values.
                        val = Array.CreateInstance(info.ElementType, cmdLine.Idx + 1);
                        (val as Array).SetValue(elemVal, cmdLine.Idx);
                    }
                }
                else
                {
                    // Unlike in the array branch, parse errors here are not caught; they reach the
                    // caller instead of producing false.
                    val = Helper.Parse(info.Info.PropertyType, cmdLine);
                }

                // Setting the value through reflection updates the object the caller passed; the
                // ref variable itself is never reassigned.
                try
                {
                    info.Info.SetValue(deploymentConfig, val);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
