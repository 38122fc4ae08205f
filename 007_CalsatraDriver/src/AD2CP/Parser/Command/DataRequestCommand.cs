/*
 * Builds a KEY=VALUE request line whose reply is raw bytes. Arg appends formatted parameters,
 * Result registers a byte-array callback, and Parse hands a non-null payload to that callback and
 * returns true.
 */
using System;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    public class DataRequestCommand : BaseCommand
    {
        private CommandLine cmdLine;
        private Action<object> result;

        public DataRequestCommand(string cmd) : base(false)
        {
            cmdLine = new CommandLine(cmd);
        }

        public DataRequestCommand Arg<T>(string pname, T val)
        {
            cmdLine.Params.Add(pname, CommandLineParamValueSerializer.Format(val));
            return this;
        }

        public bool Parse(byte[] data)
        {
            if (data != null)
            {
                result.Invoke(data);
            }
            return true;
        }

        public DataRequestCommand Result(Action<byte[]> val)
        {
            // The byte-array callback is stored behind an object-typed wrapper that casts back to
            // byte[] on each call.
            result = o =>
            {
                val.Invoke((byte[])o);
            };
            return this;
        }

        public override string ToString()
        {
            return cmdLine.ToString(CommandLine.ParamSyntaxType.KeyValue);
        }

    }
}
