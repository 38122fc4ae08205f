/*
 * Reads and writes rule definitions as comma-separated lines, and builds rules from configuration
 * limit objects. Each line holds twelve fields: the six Key fields, rule name, level, default
 * value, command name with an optional index digit, parameter name and the parenthesised
 * conditions. Deserialize resolves each parameter's value type through BBPCommandHelper against a
 * default DeploymentConfig, then converts the default value and the conditions to that type.
 * RulesFromLimits walks a limits object by reflection and pairs each limit's text with the default
 * value taken from a deployment configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;
using System.Globalization;

namespace Calsatra.Driver.AD2CP.Validator
{
	public static class RulesSerializer
	{
		public static void Serialize(StreamWriter stream, List<Rule> rules)
		{
			foreach (var rule in rules)
			{
				var command = rule.CommandName;
				// Index 0 is written without a suffix, so "CMD" with index 1 becomes "CMD1".
				// Deserialize reads back a single trailing digit, so only indexes 0 to 9 survive
				// the round trip.
				if (rule.Index > 0)
				{
					command += rule.Index.ToString();
				}

				// Conditions are joined with ";" and wrapped in parentheses, the shape
				// ConditionsSerializer extracts. Invariant culture keeps decimal points as "."
				// rather than a culture's comma, which would add fields.
				stream.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},({11})",
					                rule.Key.Product,
					                rule.Key.HeadFrequency,
					                rule.Key.FWVersion,
					                rule.Key.Frequency,
									rule.Key.BandWidth,
					                rule.Key.Multiplexor,
					                rule.RuleName,
					                rule.Level,
					                rule.DefaultValue,
					                command,
					                rule.ParameterName,
					                String.Join(";", rule.Conditions)
				   ));
			}
		}

        /// <summary>
        /// Enums are parsed from their names; every other type goes through Convert.ChangeType with
        /// invariant culture, which throws if the text does not convert.
        /// </summary>
        public static object ConvertType(string value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            } else {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
        }

		public static List<Rule> Deserialize(StreamReader stream)
		{
			var result = new List<Rule>();

            // Default configuration used here only as a template for GetParameterType; each of its
            // arrays holds two entries.
            var cfg = new DeploymentConfig
            {
                PlanConfig = new PlanConfig[]{ new PlanConfig(), new PlanConfig() },
                ProfileConfig = new ProfileConfig[]{ new ProfileConfig(), new ProfileConfig() },
                BurstConfig = new BurstConfig[]{ new BurstConfig(), new BurstConfig() },
                BurstHrConfig = new BurstHrConfig[]{ new BurstHrConfig(), new BurstHrConfig() },
                EchoSounderConfig = new EchoSounderConfig[]{ new EchoSounderConfig(), new EchoSounderConfig() },
                TmAvgConfig = new TmAvgConfig[]{ new TmAvgConfig(), new TmAvgConfig() },
                BTConfig = new BTConfig[]{ new BTConfig(), new BTConfig() },
                TmBottomTrackConfig = new TmBottomTrackConfig[]{ new TmBottomTrackConfig(), new TmBottomTrackConfig() },
                WaveProcessingConfig = new WaveProcessingConfig[]{ new WaveProcessingConfig(), new WaveProcessingConfig() },
                TmWaveConfig = new TmWaveConfig[]{ new TmWaveConfig(), new TmWaveConfig() },
                SeasonConfig = new SeasonConfig(),
                AlternateConfig = new AlternateConfig(),
                LadcpConfig = new LadcpConfig()
            };

            // Lines are split on "\n" with any trailing "\r" trimmed, so LF and CRLF files both
            // work. A line with any field count other than twelve, such as a blank line, is
            // skipped.
            foreach (var line in stream.ReadToEnd().Split('\n'))
			{
                var items = line.Trim('\r').Split(',');
                if (items.Count() != 12) continue;

                var cmdName = items[9];

                int index = 0;
                // If the last character is a digit it is the index: "CMD1" gives command "CMD" and
                // index 1; otherwise the index stays 0.
                if (int.TryParse(cmdName.Last().ToString(), out index))
                {
                    cmdName = cmdName.Substring(0, cmdName.Length - 1);
                }

                string paramName = items[10];
                var type = BBPCommandHelper.GetParameterType(cfg, cmdName, paramName, index);
                // A rule whose command and parameter resolve to no type is dropped silently.
                if (type == null) continue;
                
                // From here on, fields are parsed without error handling: a malformed version,
                // frequency, bandwidth, multiplexer flag, level, default value or condition throws
                // and aborts the whole load instead of skipping the line.
                var series = items[2];
                // System.Version needs at least a major and a minor part, so "2104" is read as
                // 2104.0.
                if (!series.Contains('.')) series += ".0";
                var version = new Version(series);

                //Product, HeadFreq, FwVersion, Frequency, Bandwidth, Multiplexer
				var key = new Key(items[0], int.Parse(items[1]), version, int.Parse(items[3]), (Bandwidth)Enum.Parse(typeof(Bandwidth), items[4]), bool.Parse(items[5]));
                var name = items[6];
				var level = (ValidationLevel)Enum.Parse(typeof(ValidationLevel), items[7]);
                var value = ConvertType(items[8], type);
                
                // Conditions are parsed for the parameter's own type, so a float parameter gets
                // float ranges and literals.
                var conds = ConditionsSerializer.Deserialize(type, items[11]);

				var rule = new Rule(key, name, level, value, cmdName, index, paramName, conds);
				result.Add(rule);
			}
			return result;
        }

        /// <summary>
        /// Generates a set of rules from limits defined in config (.CFG) files
        /// </summary>
        /// <returns>The rules from limits.</returns>
        /// <param name="key">Key.</param>
        /// <param name="configLimits">Config limits.</param>
        /// <param name="configDefault">Default config.</param>
        public static List<Rule> RulesFromLimits(Key key, BBPConfigLimits configLimits, DeploymentConfig configDefault)
        {
            var result = new List<Rule>();
            var properties = configLimits.GetType().GetProperties();
            // Each public property of the limits object is treated as a command or an array of
            // commands. Array elements pass their position as the rule index, so the second
            // element yields index 1; single commands use index 0.
            foreach (var property in properties)
            {
                //handle commands list (*LIM command )
                if (property.PropertyType.IsArray)
                {
                    //get list of commands
                    var commands = (Array)property.GetValue(configLimits);
                    if (commands != null)
                    {
                        for (var i=0; i<commands.Length; i++)
                        { 
                            //one command 
                            var command = commands.GetValue(i);
                            if (command != null)
                            {
                                result.AddRange(GetRules(command, key, configDefault, i));
                            }
                        }
                    }
                }
                //handle single command
                else
                {
                    //one command
                    var command = property.GetValue(configLimits, null);
                    if (command != null)
                    {
                        result.AddRange(GetRules(command, key, configDefault)); 
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns no rules when the command type lacks CommandDefinitionAttribute, when it has no
        /// parameter info, or when its FwVersionAttribute rejects Helper.FirmwareVersion;
        /// parameters are then filtered one by one the same way.
        /// </summary>
        private static IEnumerable<Rule> GetRules(object command, Key key, DeploymentConfig configDefault, int idx = 0)
        {
            var result = new List<Rule>();

            var type = command.GetType();
            //Get the command definition (ie LIM command name)
            var attr = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(type, typeof(CommandDefinitionAttribute), false);
            if (attr == null)
            {
                return result;
            }

            var parametersInfo = BBPCommandHelper.GetParameterInfo(command, 0);
            if (parametersInfo == null)
            {
                return result;
            }

            var fwVers = (FwVersionAttribute)Attribute.GetCustomAttribute(type, typeof(FwVersionAttribute), false);
            if (fwVers != null)
            {
                if (!fwVers.IsValid(Helper.FirmwareVersion))
                    return result;
            }
            
            //loop through limits parameters
            foreach (var parameter in parametersInfo)
            {
                fwVers = (FwVersionAttribute)Attribute.GetCustomAttribute(parameter.Value.Info, typeof(FwVersionAttribute), false);
                if (fwVers != null)
                {
                    if (!fwVers.IsValid(Helper.FirmwareVersion))
                        continue;
                }

                //className contains LIM in the end, truncate it to get the corresponding className in config file
                var className = parameter.Key.ClassName.Split(new string[] { "LIM" }, StringSplitOptions.RemoveEmptyEntries)[0];

                //Get default value for the command LIM parameter in Deployment config (ie BurstConfig::Commons.Blanking)
                var defaultValue = BBPCommandHelper.GetParameterValue(configDefault, className, parameter.Key.Name, idx);
                // The class name is the limits class name up to "LIM", e.g. "BurstConfigLIM" looks
                // up "BurstConfig". A parameter with no default value there gets no rule. Its
                // conditions are parsed with the type looked up at index 0 whatever idx is, from
                // the limit value's ToString text.
                if (defaultValue == null)
                {
                    continue;
                }

                //Deserialize condition for the limit parameter
                var conditions = ConditionsSerializer.Deserialize(BBPCommandHelper.GetParameterType(configDefault, className, parameter.Key.Name, 0), parameter.Value.Value.ToString());

                // A trailing "LIM" is removed, so "XLIM" becomes "X", the form used in rule files.
                var cmdName = Regex.Replace(attr.CommandName, "LIM$", "");

                //Create a rule
                result.Add(new Rule(key, "ValueRange", ValidationLevel.Error, defaultValue, cmdName, idx, parameter.Key.Name, conditions));
            }
            return result;
        }
    }
}
