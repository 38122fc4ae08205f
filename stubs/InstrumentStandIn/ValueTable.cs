// Stand-in for the instrument (a device): the values its GET commands answer, built from the driver's own DataModel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.Validator;

namespace Calsatra.InstrumentStandIn
{
    /// <summary>
    /// GET answers by the command token as the driver sends it ("GETPLAN", "GETPLAN1", "GETPLAN1LIM", "BOARDSENSGET", "ID"):
    /// parameter name to value in the wire form. Seeded from every [CommandDefinition] class of the driver (the defaults of a
    /// new object, strings empty), then from the driver's Settings/limits.txt (the defaults and *LIM ranges of one instrument key),
    /// then with the identity of this instrument. SET commands store what they send.
    /// </summary>
    public class ValueTable
    {
        private readonly Dictionary<string, Dictionary<string, string>> values = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private readonly Dictionary<string, string> setToGet = new Dictionary<string, string> { { "WBSN", "ID" }, { "STORENVOL", "LOADNVOL" } };
        private Dictionary<string, Dictionary<string, string>> defaults;

        public ValueTable(string limitsFile, string limitsKey)
        {
            foreach (var type in typeof(CommandDefinitionAttribute).Assembly.GetTypes())
            {
                var def = (CommandDefinitionAttribute)Attribute.GetCustomAttribute(type, typeof(CommandDefinitionAttribute), false);
                if (def == null || def.Syntax == CommandSyntaxType.SetOnly)
                    continue;
                setToGet[def.SetCommand] = def.GetCommand;
                object sample = null;
                try { sample = Activator.CreateInstance(type); } catch (Exception) { }
                foreach (var prop in type.GetProperties())
                {
                    var par = (CommandParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(CommandParameterAttribute), false);
                    if (par == null)
                        continue;
                    object value = null;
                    try { value = sample == null ? null : prop.GetValue(sample); } catch (Exception) { }
                    if (value == null && prop.PropertyType == typeof(string) && !def.CommandName.EndsWith("LIM"))
                        value = "";
                    var text = CommandLineParamValueSerializer.Format(value);
                    for (var idx = 0; idx < 2; idx++)
                    {
                        var token = Token(def.GetCommand, idx);
                        types[token + "/" + par.ParameterName] = prop.PropertyType;
                        if (text != "")
                            Entry(token).TryAdd(par.ParameterName, text);
                    }
                }
            }

            // limits.txt rows: product,head freq,fw,freq,bandwidth,mux,rule,level,default,command[idx],parameter,(limits);
            // the rows of this instrument's key (product ... mux)
            if (File.Exists(limitsFile))
            {
                foreach (var line in File.ReadAllLines(limitsFile).Where(x => x.StartsWith(limitsKey + ",")))
                {
                    var f = line.Split(',');
                    if (f.Length != 12 || f[9].Length == 0)
                        continue;
                    var cmd = f[9];
                    var idx = char.IsDigit(cmd[cmd.Length - 1]) ? cmd[cmd.Length - 1] - '0' : 0;
                    if (idx > 0)
                        cmd = cmd.Substring(0, cmd.Length - 1);
                    Entry(Token("GET" + cmd + "LIM", idx))[f[10]] = f[11];
                    var token = Token("GET" + cmd, idx);
                    if (types.TryGetValue(token + "/" + f[10], out var type))
                    {
                        try { Entry(token)[f[10]] = CommandLineParamValueSerializer.Format(RulesSerializer.ConvertType(f[8], type)); }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>The token the driver sends for a GET command and index: GETPLAN1, and GETPLAN1LIM for the limits.</summary>
        public static string Token(string getCommand, int idx)
        {
            if (idx == 0)
                return getCommand;
            return getCommand.EndsWith("LIM") ? getCommand.Substring(0, getCommand.Length - 3) + idx + "LIM" : getCommand + idx;
        }

        public Dictionary<string, string> Entry(string token)
        {
            if (!values.TryGetValue(token, out var entry))
                values[token] = entry = new Dictionary<string, string>();
            return entry;
        }

        public bool Contains(string token)
        {
            return values.ContainsKey(token);
        }

        public void Set(string token, string parameter, object value)
        {
            Entry(token)[parameter] = CommandLineParamValueSerializer.Format(value);
        }

        public string Get(string token, string parameter)
        {
            return values.TryGetValue(token, out var entry) && entry.TryGetValue(parameter, out var value) ? value.Trim('"') : null;
        }

        /// <summary>The answer line to a GET: the token and KEY=VALUE of the asked keys it holds (all when none is asked).</summary>
        public string Answer(string token, IList<string> keys)
        {
            var entry = Entry(token);
            var asked = keys.Count == 0 ? entry.Keys.ToList() : keys.Where(entry.ContainsKey);
            return string.Join(",", new[] { token }.Concat(asked.Select(k => k + "=" + entry[k])));
        }

        /// <summary>The GET token a SET command writes (SETPLAN,1 gives GETPLAN1), or null.</summary>
        public string TokenOfSet(string setName, int idx)
        {
            return setToGet.TryGetValue(setName, out var get) ? Token(get, idx) : null;
        }

        /// <summary>Keeps the present values as the ones SETDEFAULT returns to.</summary>
        public void KeepAsDefaults()
        {
            defaults = values.ToDictionary(x => x.Key, x => new Dictionary<string, string>(x.Value));
        }

        /// <summary>SETDEFAULT: back to the defaults, except the entries named.</summary>
        public void Reset(params string[] keep)
        {
            foreach (var entry in defaults.Where(x => !keep.Contains(x.Key)))
                values[entry.Key] = new Dictionary<string, string>(entry.Value);
        }
    }
}
