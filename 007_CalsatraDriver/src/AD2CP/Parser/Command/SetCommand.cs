using System.Globalization;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    /// <summary>
    /// This class is used to call AD2CP commands that is Set type.
    /// Use Arg<T> method for command arguments.
    /// Use ToString to produce command string.
    /// </summary>
    public class SetCommand : BaseCommand
    {
        private CommandLine cmdLine;

        /// <summary>
        /// The command text is built from cmd and cmdType, and idx is passed through to the command
        /// line.
        /// </summary>
        public SetCommand(string cmd, int idx, CommandType cmdType = CommandType.Normal) : base(false)
        {
            cmdLine = new CommandLine(CommandLine.MakeCommandStr(cmd, cmdType), idx);
        }

        public SetCommand Arg<T>(string pname, T val)
        {
            // The value is written in the form CommandLineParamValueSerializer.Parse reads back.
            cmdLine.Params.Add(pname, CommandLineParamValueSerializer.Format(val));
            return this;
        }

        public SetCommand Arg<T>(string pname, T val, string format)
        {
            // The caller's composite format, such as "{0:0.00}", replaces the default serializer
            // and uses invariant culture.
            cmdLine.Params.Add(pname, string.Format(CultureInfo.InvariantCulture, format, val));
            return this;
        }
        
        public override string ToString()
        {
            return cmdLine.ToString(CommandLine.ParamSyntaxType.KeyValue);
        }
    }
}
