/*
 * Turns a block of instrument configuration text into a BBPConfiguration object. ParseConfig
 * splits the text into lines, parses each one as a key-value command and dispatches on the command
 * name. Single-valued sections are parsed straight into their property. Indexed sections go
 * through ParseAndAddNew or AddNew, which put the result at the command's index in an array that
 * grows on demand. Transformation matrices are read element by element, and beam lines are
 * gathered in a local list that is written out once after the loop. A line that throws inside the
 * loop is logged and skipped, and the remaining lines are still parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
using Common.Logging;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Core.Data.AD2CP.Block;

namespace Calsatra.Driver.AD2CP.Parser
{
    public class BBPConfigurationParser        
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AD2CPBlockReader));


        /// <summary>
        /// Returns the configuration with whatever parsed before and after any failing line. Empty
        /// input, or input with no recognised command, yields the object as newly constructed, with
        /// no beam list assigned.
        /// </summary>
        public BBPConfiguration ParseConfig(string lines)
        { 
            var config = new BBPConfiguration();
            var beamList = new List<BeamConfiguration>();
            // Only the two-character CRLF sequence separates lines, so text using bare LF stays
            // one entry and is parsed as a single command. Empty entries from blank lines are
            // dropped.
            var splittedLine = lines.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var configLine in splittedLine)
            {
                try
                {
                    // Every branch below reads values from cmd.Params by name, and the
                    // array-filling branches also use cmd.Idx as the slot index.
                    var cmd = CommandLine.Parse(configLine, CommandLine.ParamSyntaxType.KeyValue, true);
                    
                    // Stands apart from the else-if chain below, but no branch there matches this
                    // name, so a CLOCKSTR line only sets the clock.
                    if (cmd.BaseCommandName == "CLOCKSTR")
                    {
                        var time = cmd.Params["TIME"];
                        // Drops one character from each end of the TIME value, then parses it
                        // against the exact format yyyy-MM-dd HH:mm:ss and marks it as local time.
                        // A value shorter than two characters, or in any other layout, throws, and
                        // the line is logged and skipped.
                        time = time.Substring(1, time.Length - 2);
                        config.InstrumentCLOCK = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                    }

                    if (cmd.BaseCommandName == "ID")
                    {
                        config.Details.Id = Helper.Parse<BBPId>(cmd);
                    }
                    else if (cmd.BaseCommandName == "HW")
                    {
                        config.Details.Hardware = Helper.Parse<BBPHw>(cmd);
                    }
                    else if (cmd.BaseCommandName == "PLAN")
                    {
                        // Indexed section: a PLAN line with Idx 1 fills slot 1 of PlanConfig and
                        // grows the array if needed. A repeated index replaces the earlier entry.
                        config.Deployment.PlanConfig = ParseAndAddNew(config.Deployment.PlanConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "DVL")
                    {
                        // Must come before any BT or CURPROF line in the text, because those
                        // branches fill the Dvl side only when DvlConfig is already set.
                        config.Dvl.DvlConfig = Helper.Parse<DvlConfig>(cmd);
                    }
                    else if (cmd.BaseCommandName == "BTHW")
                    {
                    }
                    else if (cmd.BaseCommandName == "AVG")
                    {
                        config.Deployment.ProfileConfig = ParseAndAddNew(config.Deployment.ProfileConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "BURST")
                    {
                        config.Deployment.BurstConfig = ParseAndAddNew(config.Deployment.BurstConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "BURSTHR")
                    {
                        config.Deployment.BurstHrConfig = ParseAndAddNew(config.Deployment.BurstHrConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "ECHO")
                    {
                        config.Deployment.EchoSounderConfig = ParseAndAddNew(config.Deployment.EchoSounderConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "READECHO")
                    {
                        config.EchoSounderInfo = ParseAndAddNew(config.EchoSounderInfo, cmd);
                    }
                    else if (cmd.BaseCommandName == "BT")
                    {
                        // A BT line feeds two places: the indexed Deployment.BTConfig array and,
                        // only if a DVL line came earlier, the single Dvl.BTConfig.
                        if (config.Deployment != null)
                        {
                            config.Deployment.BTConfig = ParseAndAddNew(config.Deployment.BTConfig, cmd);
                        }
                        if (config.Dvl.DvlConfig != null)
                        {
                            config.Dvl.BTConfig = Helper.Parse<BTConfig>(cmd);
                        }
                    }
                    else if (cmd.BaseCommandName == "CURPROF")
                    {
                        // CURPROF lines that arrive before any DVL line are dropped without a log
                        // entry.
                        if (config.Dvl.DvlConfig != null)
                        {
                            config.Dvl.DvlProfileConfig = Helper.Parse<DvlProfileConfig>(cmd);
                        }
                    }
                    else if (cmd.BaseCommandName == "XFAVG")
                    {
                        var matrix = new TransMatrix();
                        matrix.Rows = int.Parse(cmd.Params["ROWS"]);
                        matrix.Cols = int.Parse(cmd.Params["COLS"]);
                        // Only matrices of at least 3 by 3 are stored. Smaller ones are discarded
                        // without a log entry, and that index is left untouched.
                        if (matrix.Rows > 2 && matrix.Cols > 2)
                        {
                            matrix.Matrix = new double[matrix.Rows, matrix.Cols];
                            for (var row = 0; row < matrix.Rows; row++)
                            {
                                for (var col = 0; col < matrix.Cols; col++)
                                {
                                    // Element keys are M followed by the 1-based row and then the
                                    // 1-based column: row 0, column 1 reads key M12. A missing key
                                    // throws, and the whole line is skipped.
                                    matrix.Matrix[row, col] =
                                        Double.Parse(cmd.Params["M" + (row + 1) + (col + 1)], CultureInfo.InvariantCulture);
                                }
                            }
                            // Stored at cmd.Idx in AvgTransMatrices through AddNew, which grows
                            // the array the same way ParseAndAddNew does.
                            config.AvgTransMatrices = AddNew(config.AvgTransMatrices, matrix, cmd.Idx);
                        }
                    }
                    else if (cmd.BaseCommandName == "XFBURST")
                    {
                        // Same reading as the XFAVG branch (3-by-3 minimum, M row column keys);
                        // the result goes to BurstTransMatrices.
                        var matrix = new TransMatrix();
                        matrix.Rows = int.Parse(cmd.Params["ROWS"]);
                        matrix.Cols = int.Parse(cmd.Params["COLS"]);
                        if (matrix.Rows > 2 && matrix.Cols > 2)
                        {
                            matrix.Matrix = new double[matrix.Rows, matrix.Cols];
                            for (var row = 0; row < matrix.Rows; row++)
                            {
                                for (var col = 0; col < matrix.Cols; col++)
                                {
                                    matrix.Matrix[row, col] =
                                        Double.Parse(cmd.Params["M" + (row + 1) + (col + 1)], CultureInfo.InvariantCulture);
                                }
                            }
                            config.BurstTransMatrices = AddNew(config.BurstTransMatrices, matrix, cmd.Idx);
                        }
                    }
                    else if (cmd.BaseCommandName == "XFBT")
                    {
                        // Same reading as the XFAVG branch (3-by-3 minimum, M row column keys);
                        // the result goes to BottomTrackTransMatrices.
                        var matrix = new TransMatrix();
                        matrix.Rows = int.Parse(cmd.Params["ROWS"]);
                        matrix.Cols = int.Parse(cmd.Params["COLS"]);
                        if (matrix.Rows > 2 && matrix.Cols > 2)
                        {
                            matrix.Matrix = new double[matrix.Rows, matrix.Cols];
                            for (var row = 0; row < matrix.Rows; row++)
                            {
                                for (var col = 0; col < matrix.Cols; col++)
                                {
                                    matrix.Matrix[row, col] =
                                        Double.Parse(cmd.Params["M" + (row + 1) + (col + 1)], CultureInfo.InvariantCulture);
                                }
                            }
                            config.BottomTrackTransMatrices = AddNew(config.BottomTrackTransMatrices, matrix, cmd.Idx);
                        }
                    }
                    else if (cmd.BaseCommandName == "XFCURPROF")
                    {
                        // Same reading as the XFAVG branch (3-by-3 minimum, M row column keys);
                        // the result goes to CurProfTransMatrices.
                        var matrix = new TransMatrix();
                        matrix.Rows = int.Parse(cmd.Params["ROWS"]);
                        matrix.Cols = int.Parse(cmd.Params["COLS"]);
                        if (matrix.Rows > 2 && matrix.Cols > 2)
                        {
                            matrix.Matrix = new double[matrix.Rows, matrix.Cols];
                            for (var row = 0; row < matrix.Rows; row++)
                            {
                                for (var col = 0; col < matrix.Cols; col++)
                                {
                                    matrix.Matrix[row, col] =
                                        Double.Parse(cmd.Params["M" + (row + 1) + (col + 1)], CultureInfo.InvariantCulture);
                                }
                            }
                            config.CurProfTransMatrices = AddNew(config.CurProfTransMatrices, matrix, cmd.Idx);
                        }
                    }
                    else if (cmd.BaseCommandName == "BOARDSENS")
                    {
                        config.Details.Sensors = Helper.Parse<BBPSensors>(cmd);
                    }
                    else if (cmd.BaseCommandName == "USER")
                    {
                        config.Details.UserSetup = Helper.Parse<BBPUserConfig>(cmd);
                    }
                    else if (cmd.BaseCommandName == "INST")
                    {
                        config.Details.Instrument = Helper.Parse<BBPInstrumentConfig>(cmd);
                    }
                    else if (cmd.BaseCommandName == "SEASON")
                    {
                        config.Deployment.SeasonConfig = Helper.Parse<SeasonConfig>(cmd);
                    }
                    else if (cmd.BaseCommandName == "BEAMCFGLIST")
                    {
                        // These locals keep their zero starting values for any argument whose
                        // callback ParseNamed does not invoke.
                        int beam = 0;
                        double theta = 0.0;
                        double phi = 0.0;
                        int freq = 0;
                        int bw = 0;
                        int board = 0;
                        int hwbeam = 0;
                        double znom = 0;
                        // The command is read again from its text form with typed named arguments,
                        // and each callback copies one parsed value into the locals above. The
                        // builder's own parsing rules decide what is accepted.
                        CommandBuilder.Get("BEAMCFGLIST", 0)
                            .Arg<int>("BEAM", (tx) => { beam = tx; })
                            .Arg<double>("THETA", (tx) => { theta = tx; })
                            .Arg<double>("PHI", (tx) => { phi = tx; })
                            .Arg<int>("FREQ", (tx) => { freq = tx; })
                            .Arg<int>("BW", (tx) => { bw = tx; })
                            .Arg<int>("BRD", (tx) => { board = tx; })
                            .Arg<int>("HWBEAM", (tx) => { hwbeam = tx; })
                            .Arg<double>("ZNOM", (tx) => { znom = tx; })
                            .ParseNamed(cmd.ToString());
                        BeamConfiguration conf = new BeamConfiguration() { Beam = beam, Theta = theta, Phi = phi, Frequency = freq, Bandwidth = bw, BoardIndex = board, HardwareBeam = hwbeam, ZNOM = znom };
                        // Beams are collected in order of appearance; the Beam field, not the
                        // position in the list, carries the beam number.
                        beamList.Add(conf);
                    }
                    else if (cmd.BaseCommandName == "SPECTRUM")
                    {
                        config.Deployment.SpectrumConfig = ParseAndAddNew(config.Deployment.SpectrumConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "AODF")
                    {
                        config.Deployment.AdditionalOnlineDataFormats = Helper.Parse<AdditionalOnlineDataFormats>(cmd);
                    }
                    else if (cmd.BaseCommandName == "WAVEPROC")
                    {
                        config.Deployment.WaveProcessingConfig = ParseAndAddNew(config.Deployment.WaveProcessingConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "TMWAVE")
                    {
                        config.Deployment.TmWaveConfig = ParseAndAddNew(config.Deployment.TmWaveConfig, cmd);
                    }
                    else if (cmd.BaseCommandName == "TMAVG")
                    {
                        config.Deployment.TmAvgConfig = ParseAndAddNew(config.Deployment.TmAvgConfig, cmd);
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, without the stack trace or the text of
                    // the line that failed.
                    log.Error(e.Message);
                }
            }
            // BeamConfigurations is assigned only when at least one beam line parsed; otherwise it
            // keeps whatever value BBPConfiguration gives it.
            if (beamList.Count !=0)
            {
                config.Details.BeamConfigurations = beamList.ToArray();
            }
            return config;
        }

        /// <summary>
        /// Stores Helper.Parse&lt;T&gt; of the command at index cmdLine.Idx and grows the array to
        /// Idx + 1 when it is too short. Example: configs null and Idx 2 gives a one-slot array,
        /// then a three-slot copy; slot 2 is filled, and slots 0 and 1 keep default(T). When the
        /// array grows, the one passed in is not changed, so callers must store the returned array.
        /// A negative Idx throws IndexOutOfRangeException.
        /// </summary>
        private T[] ParseAndAddNew<T>(T[] configs, CommandLine cmdLine)
        {
            // A null array starts with one slot, so index 0 needs no growth.
            if (configs == null) configs = (T[]) Array.CreateInstance(typeof (T), 1);
            var newSize = cmdLine.Idx + 1;
            if (newSize > configs.Length)
            {
                var grownConfigs = (T[]) Array.CreateInstance(typeof (T), newSize);
                for (var i = 0; i < configs.Length; i++)
                {
                    grownConfigs[i] = configs[i];
                }
                configs = grownConfigs;
            }
            configs[cmdLine.Idx] = Helper.Parse<T>(cmdLine);
            return configs;
        }

        /// <summary>
        /// Same growth rule as ParseAndAddNew, but it stores a value that is already built, as the
        /// matrix branches need.
        /// </summary>
        private T[] AddNew<T>(T[] configs, T newConfig, int idx)
        {
            if (configs == null) configs = (T[]) Array.CreateInstance(typeof (T), 1);
            var newSize = idx + 1;
            if (newSize > configs.Length)
            {
                var grownConfigs = (T[]) Array.CreateInstance(typeof (T), newSize);
                for (var i = 0; i < configs.Length; i++)
                {
                    grownConfigs[i] = configs[i];
                }
                configs = grownConfigs;
            }
            configs[idx] = newConfig;
            return configs;
        }
    }
}
