using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    /// <summary>
    /// Command line for IOS1000 command sets.
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// Command line syntax type. The most changes between commands are command names (cmd name base, command index),
        /// but IOS1000 has many commands that do not imply a command name for parameter. Therefore we need a syntax
        /// flag that signifies whether or not we have param names in the line or just the values.
        /// </summary>
        public enum ParamSyntaxType
        {
            KeyValue,
            Value,
            Key
        }

        public string Name;
        public int Idx;
        public ParamSyntaxType? ParamSyntax;

        /// <summary>
        /// Parameter list is just a dictionary because ordering doesn't matter, and there can't be any duplicates.
        /// </summary>
        public Dictionary<string,string> Params = new Dictionary<string, string>();

        /// <summary>
        /// With no syntax given, ToString() throws until ParamSyntax is set.
        /// </summary>
        public CommandLine(ParamSyntaxType? paramSyntax = null)
        {
            ParamSyntax = paramSyntax;
        }

        public CommandLine(string name, int idx = 0, ParamSyntaxType? paramSyntax = null)
        {
            Name = name;
            Idx = idx;
            ParamSyntax = paramSyntax;
        }

        public string BaseCommandName
        {
            get { return GetBaseCommand(Name); }
        }

        /// <summary>
        /// For example "PLAN" with GetPrefix gives "GETPLAN"; an unlisted type returns the text
        /// unchanged.
        /// </summary>
        public static string MakeCommandStr(string cmdStr, CommandType type)
        {
            switch (type)
            {
                case CommandType.Normal:
                    return cmdStr;

                case CommandType.GetPrefix:
                    return "GET" + cmdStr;

                case CommandType.SetPrefix:
                    return "SET" + cmdStr;

                case CommandType.GetPostfix:
                    return cmdStr + "GET";

                case CommandType.SetPostfix:
                    return cmdStr + "SET";
            }

            return cmdStr;
        }

        /// <summary>
        /// Strips one GET/SET prefix, or otherwise one postfix; prefixes are checked first, so
        /// "GETXSET" gives "XSET". Without either, the text before the first comma is returned,
        /// e.g. "PLAN,1" gives "PLAN".
        /// </summary>
        public static string GetBaseCommand(string cmdStr)
        {
            if (cmdStr.StartsWith("GET"))
                return cmdStr.Substring(3);

            if (cmdStr.StartsWith("SET"))
                return cmdStr.Substring(3);

            if (cmdStr.EndsWith("GET"))
                return cmdStr.Substring(0, cmdStr.Length - 3);

            if (cmdStr.EndsWith("SET"))
                return cmdStr.Substring(0, cmdStr.Length - 3);

            return cmdStr.Split(',')[0];
        }

        /// <summary>
        /// Parse a named KEY=VALUE command line.
        /// </summary>
        public static CommandLine Parse(string line)
        {
            return Parse(line, ParamSyntaxType.KeyValue);
        }

        /// <summary>
        /// Parse command line. This is done in stages.
        /// 
        /// If we have string value tokens, we have to do this in two stages.
        /// 
        /// First, replace the whole string with a temp token.
        /// Second, we break the string into tokens (comma-separated), and then if the tick 
        /// removal flag is on, remove it from the string value. Then, instroduce back the whole
        /// string value into splitted tokens.
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="paramSyntax"></param>
        /// <returns></returns>
        public static CommandLine Parse(string line, ParamSyntaxType paramSyntax, bool isNamed=true)
        {
            // Quoted strings are swapped for placeholders before splitting on commas, so commas
            // inside quotes do not split a token. For example, in SETX,NAME="a,b" the quote sits
            // at position 10, so the line becomes SETX,NAME=TEMPTOKEN10 and splits into two
            // tokens. The value is then restored with its quotes kept.
            var ret = new CommandLine(paramSyntax);

            Dictionary<string, string> stringValuePair = new Dictionary<string, string>();
            int offset = 0;
            int qPos = 0;
            var tempBuilder = new StringBuilder();

            while (offset < line.Length)
            {
                qPos = line.IndexOf('\"', offset);

                if (qPos == -1)
                {
                    break;
                }

                tempBuilder.Append(line.Substring(offset, qPos - offset));

                // offset moves to the closing quote; the increment below steps past it for the
                // next search.
                offset = line.IndexOf('\"', qPos + 1);

                var stringValue = line.Substring(qPos, offset - qPos + 1);

                // The quote position makes each placeholder name unique within the line, so the
                // Add below never sees a duplicate key.
                var tokenName = "TEMPTOKEN" + qPos.ToString();

                stringValuePair.Add(tokenName, stringValue);
                tempBuilder.Append(tokenName);

                offset++;
            }

            // Copies the text after the last closing quote, or the whole line when there are no
            // quotes.
            if (offset < line.Length)
                tempBuilder.Append(line.Substring(offset, line.Length - offset));

            line = tempBuilder.ToString();

            string[] cmdTokens = line.Split(',');

            for (int i = 0; i < cmdTokens.Length; i++)
            {
                foreach (var keyValPair in stringValuePair)
                {
                    if (cmdTokens[i].Contains(keyValPair.Key))
                    {
                        cmdTokens[i] = cmdTokens[i].Replace(keyValPair.Key, keyValPair.Value);
                    }
                }
            }

            
            int idxPos = 0;

            // If the command line to parse is a named command, we need to extract name and idx.
            if (isNamed)
            {
                int cmdIdx = 0;
                string cmdName = cmdTokens[0];
                // Only the last character is read as the index: "PLAN1" gives Name "PLAN" and Idx
                // 1, "X12" gives Name "X1" and Idx 2. Without a trailing digit Idx is 0.
                if (int.TryParse(cmdName.Substring(cmdName.Length - 1), out cmdIdx))
                    cmdName = cmdName.Substring(0, cmdName.Length - 1);

                ret.Idx = cmdIdx;
                ret.Name = cmdName;

                idxPos = 1;
            }

            int paramIdx = 0;
            // The name token is skipped only for named lines; unnamed lines treat every token as a
            // parameter.
            foreach (string tok in cmdTokens.Skip(idxPos))
            {
                switch (paramSyntax)
                {
                    case ParamSyntaxType.Key:
                        // A repeated key throws, since Params.Add rejects duplicates.
                        ret.Params.Add(tok, string.Empty);
                        break;
                    case ParamSyntaxType.Value:
                        // Value syntax keys parameters by position: "0", "1", ...
                        ret.Params.Add(paramIdx.ToString(CultureInfo.InvariantCulture), tok);
                        break;
                    case ParamSyntaxType.KeyValue:
                        var keyVal = tok.Split('=');
                        ret.Params.Add(keyVal[0], keyVal[1]);
                        break;
                }
                paramIdx++;
            }

            return ret;
        }

        /// <summary>
        /// A null ParamSyntax throws here; use the overload to choose a syntax explicitly.
        /// </summary>
        public override string ToString()
        {
            if (ParamSyntax != null) return ToString(ParamSyntax.Value);
            throw new NullReferenceException("IsUnnamed must be set or specified before serializing.");
        }

        public string ToString(ParamSyntaxType paramSyntax)
        {
            List<string> tokens = new List<string>();
            
            // Idx 0 is left out of the name, mirroring Parse, where a name without a trailing
            // digit gives Idx 0.
            if (Idx == 0)
            {
                tokens.Add(Name);
            }
            else
            {
                tokens.Add(Name + Idx.ToString());
            }

            foreach (var param in Params)
            {
                switch (paramSyntax)
                {
                    case ParamSyntaxType.Key:
                        tokens.Add(param.Key);
                        break;
                    case ParamSyntaxType.Value:
                        tokens.Add(param.Value);
                        break;
                    case ParamSyntaxType.KeyValue:
                        tokens.Add(param.Key + '=' + param.Value);
                        break;
                }
                
            }

            // For example Name "PLAN", Idx 2 and KeyValue give "PLAN2,A=1,B=2"; no line end is
            // added.
            return string.Join(",", tokens);
        }

    }
}
