/*
 * Sends an action command with KEY=VALUE arguments and converts its reply into one typed value or
 * an array. Result<T> fixes the target type and callback, and it must be called before Parse,
 * which reads DataType unconditionally.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    public class ImperativeCommand : BaseCommand
    {
        private CommandLine cmdLine;

        private Action<object> result;
        private Type DataType;

        public ImperativeCommand(string cmd) : base(false)
        {
            cmdLine = new CommandLine(cmd);
        }

        public ImperativeCommand Arg<T>(string pname, T val)
        {
            cmdLine.Params.Add(pname, CommandLineParamValueSerializer.Format(val));
            return this;
        }

        public ImperativeCommand Result<T>(Action<T> val)
        {
            DataType = typeof (T);
            result = o =>
            {
                val((T)o);
            };
            return this;
        }

        public bool Parse(string strVal, bool isNamed = false)
        {
            // Replies are unnamed by default, so every comma-separated token is a value. With
            // isNamed true, the first token is taken as the command name and dropped.
            var commandLine = CommandLine.Parse(strVal, CommandLine.ParamSyntaxType.Value, isNamed);
            var paramType = DataType;
            var retVal = new List<object>();
            // For an array type, each reply value is parsed as the element type: with
            // Result<int[]>, the reply "3,4" becomes new int[] {3, 4}.
            if (DataType.IsArray)
            {
                paramType = DataType.GetElementType();
            }

            if (result != null)
            {
                foreach (var param in commandLine.Params)
                {
                    retVal.Add(CommandLineParamValueSerializer.Parse(param.Value, paramType));
                }
            }

            if (DataType.IsArray)
            {
                var array = Array.CreateInstance(DataType.GetElementType(), retVal.Count);
                for (int i = 0; i < retVal.Count; i++)
                {
                    array.SetValue(retVal[i], i);
                }
                result(array);
            }
            else
            {
                // A non-array type receives only the first value; later values are parsed but
                // discarded.
                result(retVal[0]);
            }
            
            return true;
        }


        public override string ToString()
        {
            return cmdLine.ToString(CommandLine.ParamSyntaxType.KeyValue);
        }
    }
}
