/*
 * Reads and writes deployment files and sends them to an instrument. The file format has a first
 * line holding the version and an MD5 hash. After it come "#$Key,json" lines, one for each
 * JsonProperty-tagged property of the config type, with long JSON chunked over several lines. Then
 * come SETDEFAULT,ALL, the SET commands built by DeploymentConfigParser, an optional
 * custom-command block and SAVE,ALL. Loading joins commands that an earlier upload split, checks
 * the hash unless custom commands are allowed, and restores the properties by reflection.
 * Uploading serializes and hashes first, then splits long multiplexor commands and sends each line
 * through the driver's Cmd.AddLine. The isCustomCommand flag is shared between IsCustomCommand and
 * every method that scans lines, so each scan resets it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.SeaConfig.Core.DeployWizardModel;

namespace Calsatra.SeaConfig.Core.Service
{
    public class DeployFileService : IDeployFileService
    {
        private CoreContext coreContext;
        private static readonly ILog log = LogManager.GetLogger(typeof(DeployFileService));
        /// <summary>
        /// Set true in factory mode, but DeserializeFromText overwrites it on every load, so the
        /// constructor's value only lasts until the first load.
        /// </summary>
        private bool allowCustomCommands;
        /// <summary>
        /// Carries the "inside custom block" state from one line to the next for IsCustomCommand,
        /// so every scan must reset it before starting.
        /// </summary>
        private bool isCustomCommand;

        /// <summary>
        /// Lines with this prefix are kept out of the device commands, but ConfigPrefix also starts
        /// with "#", so config lines must be tested first.
        /// </summary>
        public const string CommentPrefix = "#";
        public const string ConfigPrefix = "#$";
        /// <summary>
        /// Ends a config chunk whose JSON continues on the next "#$" line.
        /// </summary>
        public const string ConfigSplitter = "$C";
        /// <summary>
        /// SplitCommand looks for the first comma at or after this index and splits the line there.
        /// </summary>
        public static int CommandMaxLength = 110;
        /// <summary>
        /// Chunk size of "Key,json" text, so a written config line can reach 129 characters with
        /// "#$" and "$C" added.
        /// </summary>
        public static int LineMaxLength = 125;
        public static string DeployFileVersionId = "DeployFileVersion";
        public bool FactoryMode { get; set; }

        /// <summary>
        /// Marker lines return false and only flip the flag, so they are not themselves custom
        /// commands; lines between the markers return true. Contains is used, so
        /// "#StartCustomCommands" matches.
        /// </summary>
        private bool IsCustomCommand(string line)
        {
            if (line.Contains("StartCustomCommands"))
            {
                isCustomCommand = true;
                return false;
            }

            if (line.Contains("EndCustomCommands"))
            {
                isCustomCommand = false;
                return false;
            }

            return isCustomCommand;
        }

        /// <summary>
        /// Constructor for Deployment file I/O services.
        /// </summary>
        /// <param name="coreContext">Core context to work with.</param>
        public DeployFileService(CoreContext coreContext)
        {
            this.coreContext = coreContext;
            FactoryMode = coreContext.FactoryMode;
            if (FactoryMode)
            {
                allowCustomCommands = true;
            }
        }

        /// <summary>
        /// Returns content parameter text from file.
        /// </summary>
        /// <param name="filePath">Full path to the file.</param>
        /// <param name="tag">tag to look for.</param>
        public string FindInFile(string filePath, string tag)
        {
            // Only the first line containing the tag is examined.
            var tagLine = File.ReadAllLines(filePath).FirstOrDefault(s => s.Contains(tag));

            if (tagLine != null)
            {
                // Assumes the tag is followed by two characters, such as the quote and colon of
                // JSON. For {"Frequency":500,"X":1} with tag Frequency: 2 + 9 + 2 = 13, the next
                // comma is at 16, and "500" is returned. String values keep their quotes.
                var startOfValue = tagLine.IndexOf(tag, StringComparison.Ordinal) + tag.Length + 2;
                var stringToSplit = tagLine.Substring(startOfValue);
                var endOfValue = tagLine.IndexOfAny(new[] { ',', '}' }, startOfValue);
                if ((startOfValue > -1) && (endOfValue > startOfValue))
                {
                    return tagLine.Substring(startOfValue, endOfValue - startOfValue);
                }
            }

            // Returned when no line contains the tag or no ',' or '}' follows the value.
            return "";
        }

        /// <summary>
        /// Takes CRLF-separated command text and returns the value of parameter= on the first line
        /// starting with command, (case-insensitive), or null. The comma in the prefix means
        /// SETPLAN does not match SETPLAN1 lines. For SETPLAN,MIAVG=600,FN="a.ad2cp" with SETPLAN
        /// and FN, the result is "a.ad2cp" with its quotes. A value containing '=' yields only the
        /// part before it.
        /// </summary>
        public string FindConfigSetting(string config, string command, string parameter)
        {
            var commandPrefix = command + ",";
            var parameterPrefix = parameter + "=";

            var lines = config.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var cmdline in lines)
            {
                if (cmdline.StartsWith(commandPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    string[] parameters = cmdline.Split(new[] { ",", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var cmdParam in parameters)
                    {
                        if (cmdParam.StartsWith(parameterPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            var nameAndValue = cmdParam.Split(new[] { "=", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            if (nameAndValue.Count() > 1)
                            {
                                return nameAndValue[1];
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads file from disk.
        /// </summary>
        /// <typeparam name="T">Deployment file type.</typeparam>
        /// <param name="filePath">Full path to the file.</param>
        /// <exception cref="UnrecognizedContentException">If unrecognized deployment content found.</exception>
        public T LoadFromFile<T>(string filePath) where T : IAppDeploymentConfig
        {
            // Content goes through DeserializeFromText, so the same hash and version checks apply
            // as for instrument downloads.
            return DeserializeFromText<T>(File.ReadAllLines(filePath));
        }

        /// <summary>
        /// Saves configuration to file.
        /// </summary>
        /// <param name="appDeployConfig">Deployment details.</param>
        /// <param name="filePath">Full path to the file where deployment will be saved.</param>
        public void SaveToFile<T>(T appDeployConfig, string filePath, bool customize = false) where T : IAppDeploymentConfig
        {
            // Each element from SerializeToText becomes one line, with the version and hash line
            // first.
            File.WriteAllLines(filePath, SerializeToText(appDeployConfig, customize));
        }

        /// <summary>
        /// Prepare deploy commands for writing to instrument.
        /// Splits multiplexor commands if they are longer than CommandMaxLength.
        /// </summary>
        private string[] SplitCommands(string[] content)
        {
            // Applied once per multiplexor command name. "SETAVG," is not a substring of
            // "SETAVG1,", so the plain and "1" variants are matched separately.
            var lines = content.ToList();
            
            SplitCommand(lines, "SETAVG");
            SplitCommand(lines, "SETAVG1");
            SplitCommand(lines, "SETBURST");
            SplitCommand(lines, "SETBURST1");
            SplitCommand(lines, "SETECHO");
            SplitCommand(lines, "SETECHO1");

            return lines.ToArray();
        }

        private void SplitCommand(List<string> lines, string cmd)
        {
            // Case-insensitive, and only the first matching line is split, once. A remainder still
            // longer than CommandMaxLength is not split again.
            var matchingLine = lines.FirstOrDefault(s => s.ToUpper().Contains(cmd + ","));
            var index = -1;

            if (matchingLine != null && (matchingLine.Length > CommandMaxLength))
            {
                // The comma position is found in the tail and then shifted back to a full-line
                // index. Example: a 130-character SETAVG line with its first comma from index 110
                // at 115 gives "chars 0–114" and "SETAVG" + ",…rest", so both parts are valid
                // commands.
                index = matchingLine.Substring(CommandMaxLength).IndexOf(',');
                if (index != -1)
                {
                    index += CommandMaxLength;
                    var newLine1 = matchingLine.Substring(0, index);
                    var newLine2 = cmd + matchingLine.Substring(index);

                    var oldLineIndex = lines.IndexOf(matchingLine);
                    // A match at index 0 is left unsplit. Inserting the second part before the
                    // first at the same index leaves the first part above it.
                    if (oldLineIndex > 0)
                    {
                        lines.RemoveAt(oldLineIndex);
                        lines.Insert(oldLineIndex, newLine2);
                        lines.Insert(oldLineIndex, newLine1);
                    }
                }
            }
        }

        /// <summary>
        /// Prepare deploy commands for writing to instrument.
        /// Joins multiplexor commands if they where left over in one file.
        /// </summary>
        private string[] JoinCommands(string[] content)
        {
            var lines = content.ToList();

            JoinCommand(lines, "SETAVG");
            JoinCommand(lines, "SETAVG1");
            JoinCommand(lines, "SETBURST");
            JoinCommand(lines, "SETBURST1");
            JoinCommand(lines, "SETECHO");
            JoinCommand(lines, "SETECHO1");

            return lines.ToArray();
        }
        
        /// <summary>
        /// Reverses SplitCommand. It collects the first consecutive run of lines containing cmd+","
        /// and joins them only when the run has exactly two lines. Example: "SETAVG,A=1" and
        /// "SETAVG,B=2" become "SETAVG,A=1,B=2".
        /// </summary>
        private void JoinCommand(List<string> lines, string cmd)
        {
            var matchingLine = new List<string>();
            var addLines = false;
            foreach (var line in lines)
            {
                if (line.ToUpper().Contains(cmd + ","))
                {
                    matchingLine.Add(line);
                    addLines = true;
                }
                else if(addLines)
                {
                    break;
                }
            }

            if (matchingLine.Count == 2)
            {
                var newLine = matchingLine[0] + matchingLine[1].Replace(cmd, "");
                // After the first line is removed, the second moves down into its slot, so the
                // joined line takes the original position.
                var index = lines.IndexOf(matchingLine[0]);
                lines.RemoveAt(index);
                index = lines.IndexOf(matchingLine[1]);
                lines.RemoveAt(index);
                lines.Insert(index, newLine);
            }
        }
        
        /// <summary>
        /// Create hash from inferred file
        /// </summary>
        private string CreateHash(string[] content)
        {
            var hashedLines = new List<string>();
            var deploymentConfig = new DeploymentConfig();
            // Reset so that state left over from an earlier scan does not put the whole file
            // inside a custom block.
            isCustomCommand = false;

            foreach (var line in content)
            {
                if (!(line.ToUpper().StartsWith("SETDEFAULT") || IsCustomCommand(line)))
                {
                    if (line.StartsWith(ConfigPrefix))
                    {
                        var lineItms = line.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        // The version line carries the hash itself, so it must be excluded for
                        // CheckHash to recompute the same value.
                        if (lineItms[0] != (ConfigPrefix + DeployFileVersionId))
                        {
                            hashedLines.Add(line);
                        }
                    }
                    else if (line.ToUpper().StartsWith("SET"))
                    {
                        // A line the parser rejects or throws on is left out of the hash instead
                        // of stopping the check. deploymentConfig is passed by ref and builds up
                        // across lines.
                        try
                        {
                            if (DeploymentConfigParser.PopulateDeploymentConfigByCommand(line, ref deploymentConfig))
                            {
                                hashedLines.Add(line);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return MD5.MD5String(string.Join(String.Empty, hashedLines));
        }
        
        /// <summary>
        /// Check hash of inferred file
        /// </summary>
        private bool CheckHash(string[] content)
        {
            var hash = "";
            foreach (var line in content)
            {
                if (line.StartsWith(ConfigPrefix))
                {
                    var lineItms = line.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (lineItms[0] == (ConfigPrefix + DeployFileVersionId))
                    {
                        if (lineItms.Length < 2)
                        {
                            return false;
                        }

                        // Version 1 with no hash field passes without hashing. int.Parse throws on
                        // a non-numeric version.
                        if ((int.Parse(lineItms[1]) == 1) && (lineItms.Length == 2))
                        {
                            return true;
                        }

                        if (lineItms.Length < 3)
                        {
                            return false;
                        }

                        hash = lineItms[2];
                    }
                }
            }
            // Hashes the same content that holds the stored hash; CreateHash skips that line.
            return hash == CreateHash(content);
        }

        /// <summary>
        /// Deserializes content to be T type deployment.
        /// </summary>
        /// <param name="content">Deserialized deployment file content format.</param>
        private T DeserializeFromText<T>(string[] content) where T : IAppDeploymentConfig
        {
            // T needs a public parameterless constructor.
            var deployDetails = (T)Activator.CreateInstance(typeof(T));

            //join commands - if they were splitted in a previous session
            content = JoinCommands(content);

            if ((content == null) || (content.Length == 0))
            {
                throw new UnrecognizedContentException("Unable to read configuration file.\r\nEmpty file or invalid content.");
            }

            allowCustomCommands = false;
            int lineIdx = 0;
            // Only an exact first line enables custom commands; it also bypasses the hash check
            // below and allows the version line to be missing.
            if (content[lineIdx] == "#%AllowCustomCommands")
            {
                allowCustomCommands = true;
                lineIdx++;
                if (content.Length <= 1)
                {
                    throw new UnrecognizedContentException("Unable to read configuration file.\r\nEmpty file or invalid content.");
                }
            }

            // A hash mismatch is fatal only when custom commands are not allowed.
            if (!CheckHash(content) && !allowCustomCommands)
            {
                throw new UnrecognizedContentException("Unable to read configuration file.\r\nConsistency check failed.");
            }

            if (content[lineIdx].StartsWith(ConfigPrefix))
            {
                var lineItms = content[lineIdx].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (lineItms.Length >= 2)
                {
                    if (lineItms[0] == (ConfigPrefix + DeployFileVersionId))
                    {
                        deployDetails.Version = int.Parse(lineItms[1]);
                    }
                    else
                    {
                        throw new UnrecognizedContentException("Unable to read configuration file.\r\nVersion info is missing");
                    }
                }
                else
                {
                    throw new UnrecognizedContentException("Unable to read configuration file.\r\nVersion info is missing");
                }
            }
            else if (!allowCustomCommands)
            {
                throw new UnrecognizedContentException("Unable to read configuration file.\r\nVersion info is missing");
            }
            else
            {
                // Reached only when the marker line was present, so lineIdx goes from 1 to 0. The
                // loop then starts at index 1, which treats the line that would hold the version
                // as ordinary content.
                lineIdx--;
            }

            // Maps JSON property names to properties; two properties with the same name would make
            // Add throw.
            Dictionary<string, PropertyInfo> propDictionary = new Dictionary<string, PropertyInfo>();

            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                JsonPropertyAttribute jsonPropertyAttribute = (JsonPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(JsonPropertyAttribute), false);

                if (jsonPropertyAttribute != null)
                {
                    propDictionary.Add(jsonPropertyAttribute.PropertyName, prop);
                }
            }

            List<string> deviceCommands = new List<String>();
            List<string> customDeviceCommands = new List<String>();
            isCustomCommand = false;

            for (int i = lineIdx + 1; i < content.Length; i++)
            {
                var line = content[i];
                if (line.StartsWith(ConfigPrefix))
                {
                    // Splits only at the first comma, so commas inside the JSON stay in
                    // configJson. The key is the text after "#$".
                    var lineItms = line.Split(new char[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    var keyName = lineItms[0].Substring(2);
                    var configJson = lineItms[1];
                    var json = "";
                    // Follows "$C" continuations: each chunk loses its splitter, and the next line
                    // loses its leading "#$". Example: "#$K,{\"a\":$C" and then "#$1}" give json
                    // {"a":1}. The outer loop index advances past the consumed lines.
                    while (true)
                    {
                        if (configJson.EndsWith(ConfigSplitter))
                        {
                            json += configJson.Substring(0, configJson.Length - ConfigSplitter.Length);
                        }
                        else
                        {
                            json += configJson;
                            break;
                        }
                        i++;
                        configJson = content[i].Substring(2);
                    }

                    if (propDictionary.ContainsKey(keyName))
                    {
                        PropertyInfo prop = propDictionary[keyName];
                        // Deserialization errors are logged at debug level and marked handled, so
                        // a bad value results in a partial or default object, not an exception.
                        var objValue = JsonConvert.DeserializeObject(json, prop.PropertyType, new JsonSerializerSettings()
                        {
                            Error = (sender, args) =>
                            {
                                log.Debug(args.ErrorContext.Error.Message);
                                args.ErrorContext.Handled = true;
                            }
                        });

                        prop.SetValue(deployDetails, objValue);
                    }
                    else
                    {
                        // Unknown keys are skipped with only a warning, so files with extra keys
                        // still load.
                        log.Warn(String.Format("Configuration includes unknown key {0}.", keyName));
                    }
                }
                else
                {
                    // Custom-block lines go to ExtDeploymentConfig. The marker lines themselves
                    // start with "#" and are dropped as comments. Everything else, including
                    // SETDEFAULT,ALL and SAVE,ALL, goes to the parser.
                    if (IsCustomCommand(line))
                    {
                        customDeviceCommands.Add(line);
                    }
                    else if (!line.StartsWith(CommentPrefix))
                    {
                        deviceCommands.Add(line);
                    }
                }
            }

            if (deployDetails.InstrumentId != null)
            {
                // Set before ConvertFromCommands runs, so any code that reads
                // Helper.FirmwareVersion during conversion sees the loaded file's value.
                Helper.FirmwareVersion = deployDetails.InstrumentId.FWVersion;
            }

            deployDetails.ExtDeploymentConfig = customDeviceCommands.ToArray();
            try
            {
                List<string> comments = new List<String>();
                deployDetails.DeploymentConfig = DeploymentConfigParser.ConvertFromCommands(deviceCommands.ToArray(),ref comments, allowCustomCommands);
            }
            catch (Exception e)
            {
                var message = "Unable to read file.\r\n" + e.Message;
                log.Debug(message);
                throw new AppDeploymentConfigParseException(message, e);
            }

            return deployDetails;
        }

        /// <summary>
        /// Serializes deployment into text format.
        /// </summary>
        /// <param name="deployDetails">Deployment information object.</param>
        /// <param name="customize">should the save reflect a custom file</param>
        private string[] SerializeToText<T>(T deployDetails, bool customize = false) where T : IAppDeploymentConfig
        {
            var textContent = new List<string>();

            string serializedObj;

            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                JsonPropertyAttribute jsonPropertyAttribute = (JsonPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(JsonPropertyAttribute), false);

                if (jsonPropertyAttribute != null)
                {
                    serializedObj = null;

                    JsonConverterAttribute jsonConverterAttribute = (JsonConverterAttribute)Attribute.GetCustomAttribute(prop, typeof(JsonConverterAttribute), false);
                    if (jsonConverterAttribute != null)
                    {
                        // A converter named on the property is created explicitly, because
                        // serializing the bare value would not apply the property's attribute.
                        var converter = (JsonConverter)Activator.CreateInstance(jsonConverterAttribute.ConverterType);
                        serializedObj = JsonConvert.SerializeObject(prop.GetValue(deployDetails), new JsonConverter[] { converter });
                    }
                    else
                    {
                        serializedObj = JsonConvert.SerializeObject(prop.GetValue(deployDetails));
                    }

                    var carry = jsonPropertyAttribute.PropertyName + "," + serializedObj;
                    var jsonStack = string.Empty;

                    // Cuts "Key,json" into LineMaxLength pieces. Every piece except the last gets
                    // "$C". Example: 300 characters give 125+$C, 125+$C and 50. Exactly 250
                    // characters give 125+$C and 125.
                    while (true)
                    {
                        var stackLength = Math.Min(LineMaxLength, carry.Length);
                        jsonStack = carry.Substring(0, stackLength);
                        carry = carry.Remove(0, stackLength);
                        if (carry.Length == 0)
                        {
                            break;
                        }
                        textContent.Add(ConfigPrefix + jsonStack + ConfigSplitter);
                    }

                    textContent.Add(ConfigPrefix + jsonStack);
                }
            }

            textContent.Add("SETDEFAULT,ALL");

            var deploymentConfig = DeploymentConfigParser.ConvertToSetCommand(deployDetails.DeploymentConfig);

            foreach (var line in deploymentConfig)
            {
                textContent.Add(line);
            }

            // When customize is set, the markers are written even if there are no custom commands,
            // so the loaded file starts with an empty custom block.
            if (customize || (deployDetails.ExtDeploymentConfig != null && deployDetails.ExtDeploymentConfig.Any()))
            {
                textContent.Add("#StartCustomCommands");
                if (deployDetails.ExtDeploymentConfig != null)
                {
                    foreach (string customConfigLine in deployDetails.ExtDeploymentConfig)
                    {
                        textContent.Add(customConfigLine);
                    }
                }
                textContent.Add("#EndCustomCommands");
            }
            textContent.Add("SAVE,ALL");

            // Hashed before the version line exists. CreateHash skips that line anyway, so
            // CheckHash on the finished file computes the same value.
            var hash = CreateHash(textContent.ToArray());

            textContent.Insert(0, ConfigPrefix + DeployFileVersionId + "," + deployDetails.Version + "," + hash);

            return textContent.ToArray();
        }

        public string GetDefaultFileName(AD2CPConfiguration ad2CPConfiguration)
        {
            // Example: frequency 1000 and serial 123 give "AD2CP_1000kHz_123", with no extension.
            return $"AD2CP_{ad2CPConfiguration.BBPInfo.Sensors.Frequency}kHz_{ad2CPConfiguration.BBPInfo.Id.SerialNumber}";
        }

        public T LoadFromInstrument<T>(IInstrument instrument, string fileName) where T : IAppDeploymentConfig
        {
            // GetTempFileName creates an empty file, which DownloadFile then fills.
            var tempFileName = Path.GetTempFileName();


            if (instrument.DownloadFile(tempFileName, fileName))
            {
                return DeserializeFromText<T>(File.ReadAllLines(tempFileName));
            }

            // A failed download gives default(T), which is null for reference types, not an
            // exception.
            return default(T);
        }

        public void SaveToInstrument<T>(IInstrument instrument, T deployConfig, string[] extDeploymentConfig) where T : IAppDeploymentConfig
        {
            // Uses the first plan's Filename, so PlanConfig must have at least one entry. The name
            // keeps its base and gets the "deploy" extension.
            var fileName = Path.ChangeExtension(deployConfig.DeploymentConfig.PlanConfig[0].Filename, "deploy");
            var deploymentConfig = SerializeToText(deployConfig);
            
            // Splitting happens after SerializeToText has hashed the lines, which is why
            // DeserializeFromText joins them back before checking.
            var splittedCommands = SplitCommands(deploymentConfig);
            foreach (var line in splittedCommands)
            {
                // The custom block from extDeploymentConfig is sent just before any line
                // containing save,all (case-insensitive), so the instrument receives it ahead of
                // the save.
                if (line.ToLower().Contains("save,all") && extDeploymentConfig != null && extDeploymentConfig.Length>0)
                {
                    //save custom commands before save,all
                    instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, "#StartCustomCommands" + Environment.NewLine);
                    foreach (var line2 in extDeploymentConfig)
                    {
                        instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, line2 + Environment.NewLine);
                    }
                    instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, "#EndCustomCommands" + Environment.NewLine);
                }
                instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName,line + Environment.NewLine);
            }
        }


        /// <summary>
        /// Same upload as SaveToInstrument, run on the thread pool. In addition, it rewrites
        /// SETPLAN1 file names in the custom commands, splits the custom commands too, and reports
        /// progress.
        /// </summary>
        public Task<bool> SaveToInstrumentAsync<T>(IInstrument instrument, T deployConfig, string[] extDeploymentConfig, IProgress<DeploymentProgress> progress) where T : IAppDeploymentConfig
        {
            return Task.Run(() =>
            {
                var fileName = Path.ChangeExtension(deployConfig.DeploymentConfig.PlanConfig[0].Filename, "deploy");
                var deploymentConfig = SerializeToText(deployConfig);
                
                var splittedCommands = SplitCommands(deploymentConfig);
                var commandProgress = 0.0;
                var configStatusText = "Configuring...";

                // Changes extDeploymentConfig in place, so the caller's array sees the rewritten
                // file names.
                SetAlternateFilename(extDeploymentConfig, deployConfig.DeploymentConfig.PlanConfig[0].Filename);

                foreach (var line in splittedCommands)
                {
                    if (line.ToLower().Contains("save,all") && extDeploymentConfig != null && extDeploymentConfig.Length > 0)
                    {
                        //save custom commands before save,all
                        var customConfig = SplitCommands(extDeploymentConfig);
                        instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, "#StartCustomCommands" + Environment.NewLine);
                        if (progress != null)
                        {
                            progress.Report(new DeploymentProgress(configStatusText, "#StartCustomCommands", commandProgress));
                        }
                        foreach (var line2 in customConfig)
                        {
                            instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, line2 + Environment.NewLine);
                            if (progress != null)
                            {
                                progress.Report(new DeploymentProgress(configStatusText, line2, commandProgress));
                            }
                        }
                        instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, "#EndCustomCommands" + Environment.NewLine);
                        if (progress != null)
                        {
                            progress.Report(new DeploymentProgress(configStatusText, "#EndCustomCommands", commandProgress));
                        }
                    }
                    instrument.GetBaseDriver<IBBPDriver>().Cmd.AddLine(fileName, line + Environment.NewLine);

                    // Only main lines advance the percentage, by 100/N each. Custom lines are
                    // reported at the current value.
                    commandProgress += (100.0 / splittedCommands.Length);
                    if (progress != null)
                    {
                        progress.Report(new DeploymentProgress(configStatusText, line, commandProgress));
                    }
                }

                if (progress != null)
                {
                    progress.Report(new DeploymentProgress(configStatusText, null, 100));
                }

                // Completion of the task is delayed by one second after the last line.
                Thread.Sleep(1000);

                // Returns true whenever the loop finishes; an exception from AddLine faults the
                // task instead.
                return true;
            });
            
        }

        /// <summary>
        /// Acts only when some custom command has SETALTERNATE with EN=1. Then every SETPLAN1 FN
        /// value in the custom commands is replaced, by the FN of the last custom SETPLAN, or by
        /// the quoted main plan name. Example: main "dep.ad2cp" and custom FN="alt.ad2cp" give
        /// FN="dep.ad2cp".
        /// </summary>
        private void SetAlternateFilename(string[] customCommands, string filename)
        {
            if (customCommands == null)
            {
                return;
            }
            var newPlanFileName = "\"" + filename + "\"";

            var enabledAlternate = customCommands.Select(command => FindConfigSetting(command, "SETALTERNATE", "EN")).Any(value => value != null && value.Equals("1"));
            if (enabledAlternate)
            {
                for (int i = 0; i < customCommands.Length; i++)
                {
                    var customPlanFileName = FindConfigSetting(customCommands[i], "SETPLAN", "FN");
                    if (customPlanFileName != null)
                    {
                        newPlanFileName = customPlanFileName;
                    }
                }
                for (int i = 0; i < customCommands.Length; i++)
                {
                    var plan1FileName = FindConfigSetting(customCommands[i], "SETPLAN1", "FN");
                    if (plan1FileName != null)
                    {
                        // Replace changes every occurrence of the old name text in that element.
                        // Because FindConfigSetting splits on CRLF, one element may hold several
                        // lines.
                        customCommands[i] = customCommands[i].Replace(plan1FileName, newPlanFileName);
                    }
                }
            }
        }

        public void SaveHeaderToFile<T>(IInstrument instrument, T deployConfig) where T : IAppDeploymentConfig
        {
            // Header file name: the first plan's Filename with the "header" extension, written
            // under coreContext.HeaderDataPath.
            var fileName = Path.ChangeExtension(deployConfig.DeploymentConfig.PlanConfig[0].Filename, "header");

            var id = 16;
            // Record ID 17 is used when telemetry is enabled for this config, otherwise 16.
            if (instrument.IsTelemetryEnabled(deployConfig.DeploymentConfig))
            {
                id = 17;
            }

            var serializedConfig = AD2CPDataPacket.Serialize(new StringDataRecord {ID = id, Content = instrument.ConfigStr});

            File.WriteAllBytes(Path.Combine(coreContext.HeaderDataPath, fileName), serializedConfig);
        }
    }
    
    /// <summary>
    /// Exception class represents exception while deployment content is being parsed.
    /// </summary>
    public class AppDeploymentConfigParseException : Exception
    {
        /// <summary>
        /// Basic exception constructor with message only.
        /// </summary>
        /// <param name="message">More details about what is wrong </param>
        public AppDeploymentConfigParseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor with exception inner handling.
        /// </summary>
        /// <param name="message">More details about what is wrong </param>
        /// <param name="exception">Inner exception that triggered this problem.</param>
        public AppDeploymentConfigParseException(string message, Exception exception) : base(message, exception)
        {
        }
    }

    /// <summary>
    /// Exception class represents exception while file saved in application cannot be read from file.
    /// </summary>
    public class UnrecognizedContentException : Exception
    {
        /// <summary>
        /// Basic exception constructor with message only.
        /// </summary>
        public UnrecognizedContentException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor with exception inner handling.
        /// </summary>
        /// <param name="message">More details about what is wrong </param>
        /// <param name="exception">Inner exception that triggered this problem.</param>
        public UnrecognizedContentException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
