/*
 * Requests data that arrives over several lines. Parse deletes every "OK" in the reply text,
 * splits it on CRLF and passes the lines to the callback set through Result.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    /// <summary>
    /// This class is used to actively request for data through multiple lines. i.e. GetConfig
    /// </summary>
    public class MultilineRequestCommand : BaseCommand
    {
        private CommandLine cmdLine;
        private Action<object> result;

        public MultilineRequestCommand(string cmd) : base(false)
        {
            cmdLine = new CommandLine(cmd);
        }

        public MultilineRequestCommand Arg<T>(string pname, T val)
        {
            cmdLine.Params.Add(pname, CommandLineParamValueSerializer.Format(val));
            return this;
        }

        public bool Parse(string strVal)
        {
            // Empty entries are kept: "A\r\nB\r\nOK\r\n" becomes "A", "B", "", "". The removal is
            // textual, so an "OK" inside a data line is removed as well.
            var list = new List<string>(strVal.Replace("OK", "").Split(new[] { "\r\n" }, StringSplitOptions.None));

            // Without a Result callback the reply is split and dropped, and Parse still returns
            // true.
            if (result != null)
            {
                result(list);
            }

            return true;
        }

        public MultilineRequestCommand Result(Action<List<string>> val)
        {
            result = o =>
            {
                val((List<string>)o);
            };
            return this;
        }

        public override string ToString()
        {
            return cmdLine.ToString(CommandLine.ParamSyntaxType.KeyValue);
        }
    }
}
