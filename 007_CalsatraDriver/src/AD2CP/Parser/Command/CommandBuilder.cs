using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    /// <summary>
    /// Static factories for the commands sent to the instrument, either from raw strings or from
    /// the attributes on a configuration type.
    /// </summary>
    public class CommandBuilder
    {
        /// <summary>
        /// Line end of a command sent to the instrument.
        /// </summary>
        public const string NEW_LINE = "\r\n";

        /// <summary>
        /// Build a set command from a string
        /// </summary>
        /// <returns></returns>
        public static SetCommand Set(string cmd, int idx = 0)
        {
            return new SetCommand(cmd, idx);
        }

        /// <summary>
        /// Build a command from command definition attribute on BBPConfiguration
        /// </summary>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static SetCommand Set<T>(T data, int idx=0) where T : class
        {
            // ret stays null when the type's FwVersionAttribute excludes the current firmware,
            // because then neither callback runs and this method returns null.
            SetCommand ret = null;
            Helper.AnalyzeBBPConfiguration<T>(attr =>
                {
                    ret = new SetCommand(attr.SetCommand, idx);
                },
                (PropertyInfo prop, CommandParameterAttribute attr) =>
                {
                    // When present, the property's DisplayFormat string is handed to Arg to format
                    // the value.
                    var dispFormat = (DisplayFormatAttribute)Attribute.GetCustomAttribute(prop, typeof(DisplayFormatAttribute), false);
                    if (dispFormat != null)
                    {
                        ret.Arg(attr.ParameterName, prop.GetValue(data), dispFormat.DataFormatString);
                    }
                    else
                    {
                        ret.Arg(attr.ParameterName, prop.GetValue(data));
                    }
                }
            );
            return ret;
        }

        /// <summary>
        /// Build a command from command definition attribute on BBPConfiguration
        /// </summary>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static GetCommand Get<T>(T data, int idx=0) where T : class
        {
            // Returns null in the same case as Set<T> when the firmware excludes the type.
            GetCommand ret = null;
            Helper.AnalyzeBBPConfiguration<T>(attr =>
                {
                    ret = new GetCommand(attr.GetCommand, idx);
                },
                (PropertyInfo prop, CommandParameterAttribute attr) =>
                {
                    // Each parameter gets a setter, so values in the reply are written back into
                    // this same data instance; read the results from data afterwards.
                    ret.Arg(attr.ParameterName, x =>
                    {
                        prop.SetValue(data, x);
                    }, prop.PropertyType);
                }
            );
            return ret;
        }

        /// <summary>
        /// Build a command from command definition attribute on BBPConfiguration
        /// </summary>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static GetCommand Get<T>(T data, string rawCmd) where T : class
        {
            GetCommand ret = null;
            Helper.AnalyzeBBPConfiguration<T>(attr =>
                {
                    // rawCmd replaces the attribute's GetCommand, and the index is always 0.
                    ret = new GetCommand(rawCmd, 0);
                },
                (PropertyInfo prop, CommandParameterAttribute attr) =>
                {
                    ret.Arg(attr.ParameterName, x =>
                    {
                        prop.SetValue(data, x);
                    }, prop.PropertyType);
                }
            );
            return ret;
        }

        /// <summary>
        /// Build a get command from a string
        /// </summary>
        /// <returns></returns>
        public static GetCommand Get(string cmd, int idx = 0)
        {
            return new GetCommand(cmd, idx);
        }


        public static BaseCommand Break()
        {
            // Both break commands send the same text; this one adds the line end, the serial-port
            // variant does not.
            return new Command("K1W%!Q\r\n", true);
        }

        public static BaseCommand SerialPortBreak()
        {
            return new Command("K1W%!Q", true);
        }

        public static BaseCommand Cmd(string cmd)
        {
            return new Command(cmd, false);
        }

        /// <summary>
        /// Create command from imperative commands
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static ImperativeCommand Imperative(string cmd)
        {
            return new ImperativeCommand(cmd);
        }

        /// <summary>
        /// Create command from imperative commands
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static MultilineRequestCommand MultilineRequestCommand(string cmd)
        {
            return new MultilineRequestCommand(cmd);
        }

        /// <summary>
        /// Create command from data request commands
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static DataRequestCommand DataRequestCommand(string cmd)
        {
            return new DataRequestCommand(cmd);
        }
    }
}
