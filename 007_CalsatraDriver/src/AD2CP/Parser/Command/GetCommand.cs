/*
 * Describes a query command and routes the instrument's reply into callbacks. Each Arg call
 * registers a GetParam that carries the parameter name, its position, a setter and a target type,
 * and ToString emits the command followed by the bare parameter names. A reply is then passed to
 * ParseNamed for KEY=VALUE text or to Parse for bare comma-separated values. Every matching
 * GetParam converts its string through CommandLineParamValueSerializer and calls its setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    class GetParam : Param
    {
        public Action<object> ParamAction { get; private set; }
        public Type DataType { get; private set; }
        public int Idx { get; private set; }

        public GetParam(string pName, int idx, Action<object> pAction, Type dataType) : base(pName)
        {
            ParamAction = pAction;
            DataType = dataType;
            Idx = idx;
        }

        public bool Execute(string strVal)
        {
            ParamAction(CommandLineParamValueSerializer.Parse(strVal, DataType));
            return true;
        }

        public override string ToString()
        {
            return this.ParamName;
        }
    }

    public class GetCommand : BaseCommand
    {
        private CommandLine cmdLine;
        /// <summary>
        /// Counts positions for Arg calls and is separate from the command index passed to the
        /// constructor; the first Arg gets position 0.
        /// </summary>
        private int idx = 0;

        readonly List<GetParam> getParams = new List<GetParam>();

        public GetCommand(string cmd, int idx, CommandType cmdType = CommandType.Normal) : base(false)
        {
            cmdLine = new CommandLine(CommandLine.MakeCommandStr(cmd, cmdType), idx);
        }


        public GetCommand Arg<T>(string pname, Action<T> val)
        {
            getParams.Add(new GetParam(pname, idx, x => val((T)x), typeof(T)));
            // A null name registers a purely positional parameter that Parse can still fill. A
            // repeated name makes Params.Add throw ArgumentException.
            if (pname != null) cmdLine.Params.Add(pname, null);
            idx++;
            return this;
        }

        public GetCommand Arg(string pname, Action<object> val, System.Type dataType)
        {
            getParams.Add(new GetParam(pname, idx, val, dataType));
            if (pname != null) cmdLine.Params.Add(pname, null);
            idx++;
            return this;
        }

        public override string ToString()
        {
            return cmdLine.ToString(CommandLine.ParamSyntaxType.Key);
        }

        public bool ParseNamed(string retStr)
        {
            var commandLine = CommandLine.Parse(retStr, CommandLine.ParamSyntaxType.KeyValue);
            // The reply's name, with any single trailing digit split off as its index, must equal
            // this command's name; otherwise FormatException is thrown.
            if (commandLine.Name != cmdLine.Name)
                throw new FormatException("Parsed command does not match command definition. " + commandLine.Name + " or " + cmdLine.Name);

            foreach (var param in commandLine.Params)
            {
                foreach (GetParam p in getParams.Where(x => x.ParamName == param.Key))
                {
                    p.Execute(param.Value);
                }
            }

            return true;
        }

        public bool Parse(string retStr)
        {
            // For an unnamed reply, "12,3.5" yields keys "0" and "1", so the GetParam at position
            // 0 receives "12". Surplus values match no GetParam and are ignored.
            var commandLine = CommandLine.Parse(retStr, CommandLine.ParamSyntaxType.Value, false);

            int paramIdx = 0;
            // Executes based on Idx.
            foreach (var param in commandLine.Params)
            {
                foreach (GetParam p in getParams.Where(x => x.Idx == paramIdx))
                {
                    p.Execute(param.Value);
                }
                paramIdx++;
            }

            return true;
        }
    }
}
