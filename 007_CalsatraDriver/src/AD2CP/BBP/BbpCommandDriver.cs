using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.Link;
using System.Threading;
using Common.Logging;
using System.Text;
using System.Globalization;
using System.Net;
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.BBP
{
    /// <summary>
    /// The driver for the BBP AD2CP commands.
    /// </summary>
    public class BBPCommandDriver : IBBPCommandDriver
    {
        /// <summary>
        /// Shared by all instances. Used for the GetCp beam warning and the wake-up and emulation
        /// traces.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BBPCommandDriver));

        /// <summary>
        /// Every method opens a connection with Link.Connect and disposes it before returning, so
        /// no connection is held between calls.
        /// </summary>
        private readonly ILink link;
        /// <summary>
        /// This default is replaced by the constructor argument. Methods that create their own
        /// BBPProtocol do not use it.
        /// </summary>
        private BBPProtocol protocol = new BBPProtocol(SyntaxType.Normal);

        /// <summary>
        /// Initializes a new instance of the <see cref="BBPCommandDriver"/> class.
        /// </summary>
        /// <param name="link">The link connector used to communicate with AD2CP.</param>
        /// <param name="protocol">The BBP protocol used on the link.</param>
        public BBPCommandDriver(ILink link, BBPProtocol protocol)
        {
            this.link = link;
            this.protocol = protocol;
        }

        /// <summary>
        /// Gets the link connector used to communicate with AD2CP.
        /// </summary>
        public ILink Link { get { return this.link; } }

        /// <summary>
        /// save calibration settings
        /// </summary>
        public void CalSave()
        {
            using (var connection = Link.Connect())
            {
                // Sent on its own connection, even when a setter that calls it still holds another
                // one.
                protocol.Write(connection, CommandBuilder.Cmd("CALSAVE"));
            }
        }

        /// <summary>
        /// Save variable(s) in nvol memory
        /// </summary>
        /// <param name="SaveType">Type(s) of settings to save (e.g. SaveType.USER, SaveType.INST or SaveType.USERINST)</param>
        public void Save(string SaveType)
        {
            using (var connection = Link.Connect())
            {
                // The text is sent exactly as given after "SAVE,".
                protocol.Write(connection, CommandBuilder.Cmd("SAVE," + SaveType));
            }
        }

        /// <summary>
        /// Sens setting
        /// </summary>
        /// <param name="sensors">Sensor settings.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void BoardSensSet(BBPSensors sensors, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(sensors));
                // CalSave opens its own connection while this one is still inside its using block.
                // The other calibration setters do the same.
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Temperature calibration forward.
        /// </summary>
        public TempCalParameters CalTempGet()
        {
            using (var connection = Link.Connect())
            {
                var temp = new TempCalParameters();
                protocol.Write(connection, CommandBuilder.Get(temp));
                return temp;
            }
        }

        /// <summary>
        /// Temperature calibration forward.
        /// </summary>
        /// <param name="par">The temperature calibration parameters.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void CalTempSet(TempCalParameters par, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(par));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Tilt calibration forward
        /// </summary>
        public TiltCalParameters CalTiltGet()
        {
            using (var connection = Link.Connect())
            {
                var tilt = new TiltCalParameters();
                protocol.Write(connection, CommandBuilder.Get(tilt));
                return tilt;
            }
        }

        /// <summary>
        /// Tilt calibration forward.
        /// </summary>
        /// <param name="par">The tilt calibration parameters.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void CalTiltSet(TiltCalParameters par, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(par));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets the accelerometer calibration parameters.
        /// </summary>
        /// <returns></returns>
        public AcclCalParameters CalAcclGet() { return this.CalAcclGyroGet("CALACCLGET");  }

        /// <summary>
        /// Gets the gyro calibration parameters.
        /// </summary>
        /// <returns></returns>
        public AcclCalParameters CalGyroGet() { return this.CalAcclGyroGet("CALGYROGET"); }

        /// <summary>
        /// Gets the accelerometer calibration parameters.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <returns></returns>
        private AcclCalParameters CalAcclGyroGet(string cmd)
        {
            using (var connection = Link.Connect())
            {
                // I have seen this not working on first attempt
                // This was identified on <see cref="T:Calsatra.Driver.BBP.Tests.BBPCommandDriverTests"/>CalAcclGet
                // Resolved by wrapping each axis set in separate protocol instruction
                Thread.Sleep(1000);
                // All three GETs fill this one object. Each reply's setters write only the slots
                // of their own axis. Together with the four one-second pauses, a read takes at
                // least 4 s.
                var par = new AcclCalParameters();
                protocol.Write(connection, CommandBuilder.Get(cmd)
                    .Arg("AX", (double x) => par.A.X()[0] = x)
                    .Arg("A1X", (double x) => par.A.X()[1] = x)
                    .Arg("A2X", (double x) => par.A.X()[2] = x)
                    .Arg("A3X", (double x) => par.A.X()[3] = x)
                    .Arg("B0X", (double x) => par.B.X()[0] = x)
                    .Arg("B1X", (double x) => par.B.X()[1] = x)
                    .Arg("B2X", (double x) => par.B.X()[2] = x)
                    .Arg("B3X", (double x) => par.B.X()[3] = x));
                Thread.Sleep(1000);
                protocol.Write(connection, CommandBuilder.Get(cmd)
                    .Arg("AY", (double x) => par.A.Y()[0] = x)
                    .Arg("A1Y", (double x) => par.A.Y()[1] = x)
                    .Arg("A2Y", (double x) => par.A.Y()[2] = x)
                    .Arg("A3Y", (double x) => par.A.Y()[3] = x)
                    .Arg("B0Y", (double x) => par.B.Y()[0] = x)
                    .Arg("B1Y", (double x) => par.B.Y()[1] = x)
                    .Arg("B2Y", (double x) => par.B.Y()[2] = x)
                    .Arg("B3Y", (double x) => par.B.Y()[3] = x));
                Thread.Sleep(1000);
                protocol.Write(connection, CommandBuilder.Get(cmd)
                    .Arg("AZ", (double x) => par.A.Z()[0] = x)
                    .Arg("A1Z", (double x) => par.A.Z()[1] = x)
                    .Arg("A2Z", (double x) => par.A.Z()[2] = x)
                    .Arg("A3Z", (double x) => par.A.Z()[3] = x)
                    .Arg("B0Z", (double x) => par.B.Z()[0] = x)
                    .Arg("B1Z", (double x) => par.B.Z()[1] = x)
                    .Arg("B2Z", (double x) => par.B.Z()[2] = x)
                    .Arg("B3Z", (double x) => par.B.Z()[3] = x));
                Thread.Sleep(1000);
                return par;
            }
        }

        /// <summary>
        /// Sets the accelerometer calibration parameters.
        /// </summary>
        /// <param name="par">The accelerometer calibration parameters.</param>
        public void CalAcclSet(AcclCalParameters par, bool save = false) { this.CalAcclGyroSet(par, "CALACCLSET", save); }

        /// <summary>
        /// Sets the gyro calibration parameters.
        /// </summary>
        /// <param name="par">The gyro calibration parameters.</param>
        public void CalGyroSet(AcclCalParameters par, bool save = false) { this.CalAcclGyroSet(par, "CALGYROSET", save);  }

        /// <summary>
        /// Gets the rotation matrix used for gyros calibration.
        /// </summary>
        /// <returns>The calibration matrix.</returns>
        public AcclRotCalParameters CalRotGyroGet()
        {
            using (var connection = Link.Connect())
            {
                var par = new AcclRotCalParameters();
                protocol.Write(connection, CommandBuilder.Get("CALROTGYROGET")
                    .Arg("M11", (double x) => par.M[0, 0] = x)
                    .Arg("M12", (double x) => par.M[0, 1] = x)
                    .Arg("M13", (double x) => par.M[0, 2] = x)
                    .Arg("M21", (double x) => par.M[1, 0] = x)
                    .Arg("M22", (double x) => par.M[1, 1] = x)
                    .Arg("M23", (double x) => par.M[1, 2] = x)
                    .Arg("M31", (double x) => par.M[2, 0] = x)
                    .Arg("M32", (double x) => par.M[2, 1] = x)
                    .Arg("M33", (double x) => par.M[2, 2] = x));
                return par;
            }
        }

        /// <summary>
        /// Sets the accelerometer calibration parameters.
        /// </summary>
        /// <param name="par">The accelerometer calibration parameters.</param>
        /// <param name="cmd">The cmd.</param>
        public void CalAcclGyroSet(AcclCalParameters par, string cmd, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                // I have seen this not working on first attempt
                // This was identified on <see cref="T:Calsatra.Driver.BBP.Tests.BBPCommandDriverTests"/>CalAcclSet
                // Resolved by wrapping each axis set in separate protocol instruction
                Thread.Sleep(1000);
                // Each SET carries only the eight keys of one axis. With the four one-second
                // pauses, at least 4 s pass before any CALSAVE is sent.
                protocol.Write(connection, CommandBuilder.Set(cmd)
                    .Arg("AX", par.A.X()[0], "{0:0.######E+00}")
                    .Arg("A1X", par.A.X()[1], "{0:0.######E+00}")
                    .Arg("A2X", par.A.X()[2], "{0:0.######E+00}")
                    .Arg("A3X", par.A.X()[3], "{0:0.######E+00}")
                    .Arg("B0X", par.B.X()[0], "{0:0.######E+00}")
                    .Arg("B1X", par.B.X()[1], "{0:0.######E+00}")
                    .Arg("B2X", par.B.X()[2], "{0:0.######E+00}")
                    .Arg("B3X", par.B.X()[3], "{0:0.######E+00}"));
                Thread.Sleep(1000);
                protocol.Write(connection, CommandBuilder.Set(cmd)
                    .Arg("AY", par.A.Y()[0], "{0:0.######E+00}")
                    .Arg("A1Y", par.A.Y()[1], "{0:0.######E+00}")
                    .Arg("A2Y", par.A.Y()[2], "{0:0.######E+00}")
                    .Arg("A3Y", par.A.Y()[3], "{0:0.######E+00}")
                    .Arg("B0Y", par.B.Y()[0], "{0:0.######E+00}")
                    .Arg("B1Y", par.B.Y()[1], "{0:0.######E+00}")
                    .Arg("B2Y", par.B.Y()[2], "{0:0.######E+00}")
                    .Arg("B3Y", par.B.Y()[3], "{0:0.######E+00}"));
                Thread.Sleep(1000);
                protocol.Write(connection, CommandBuilder.Set(cmd)
                    .Arg("AZ", par.A.Z()[0], "{0:0.######E+00}")
                    .Arg("A1Z", par.A.Z()[1], "{0:0.######E+00}")
                    .Arg("A2Z", par.A.Z()[2], "{0:0.######E+00}")
                    .Arg("A3Z", par.A.Z()[3], "{0:0.######E+00}")
                    .Arg("B0Z", par.B.Z()[0], "{0:0.######E+00}")
                    .Arg("B1Z", par.B.Z()[1], "{0:0.######E+00}")
                    .Arg("B2Z", par.B.Z()[2], "{0:0.######E+00}")
                    .Arg("B3Z", par.B.Z()[3], "{0:0.######E+00}"));
                Thread.Sleep(1000);
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets the compass calibration parameters.
        /// </summary>
        /// <returns></returns>
        public CompassCalParameters CalCompGet()
        {
            using (var connection = Link.Connect())
            {
                var par = new CompassCalParameters();
                protocol.Write(connection, CommandBuilder.Get("CALCOMPGET")
                                .Arg("DX", (int x) => par.Offset[0] = x)
                                .Arg("DY", (int x) => par.Offset[1] = x)
                                .Arg("DZ", (int x) => par.Offset[2] = x)
                                .Arg("M11", (int x) => par.K[0, 0] = x)
                                .Arg("M12", (int x) => par.K[0, 1] = x)
                                .Arg("M13", (int x) => par.K[0, 2] = x)
                                .Arg("M21", (int x) => par.K[1, 0] = x)
                                .Arg("M22", (int x) => par.K[1, 1] = x)
                                .Arg("M23", (int x) => par.K[1, 2] = x)
                                .Arg("M31", (int x) => par.K[2, 0] = x)
                                .Arg("M32", (int x) => par.K[2, 1] = x)
                                .Arg("M33", (int x) => par.K[2, 2] = x));
                return par;
            }
        }

        /// <summary>
        /// Sets the compass calibration parameters.
        /// </summary>
        /// <param name="par">The compass calibration parameters.</param>
        public void CalCompSet(CompassCalParameters par, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("CALCOMPSET")
                                .Arg("DX", par.Offset[0])
                                .Arg("DY", par.Offset[1])
                                .Arg("DZ", par.Offset[2])
                                .Arg("M11", par.K[0, 0])
                                .Arg("M12", par.K[0, 1])
                                .Arg("M13", par.K[0, 2])
                                .Arg("M21", par.K[1, 0])
                                .Arg("M22", par.K[1, 1])
                                .Arg("M23", par.K[1, 2])
                                .Arg("M31", par.K[2, 0])
                                .Arg("M32", par.K[2, 1])
                                .Arg("M33", par.K[2, 2]));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets the rotation matrix used for accelerometers calibration.
        /// </summary>
        /// <returns>The cal accelerometer matrix.</returns>
        public AcclRotCalParameters CalRotAcclGet()
        {
            using (var connection = Link.Connect())
            {
                var par = new AcclRotCalParameters();
                protocol.Write(connection, CommandBuilder.Get("CALROTACCLGET")
                                   .Arg("M11", (double x) => par.M[0, 0] = x)
                                   .Arg("M12", (double x) => par.M[0, 1] = x)
                                   .Arg("M13", (double x) => par.M[0, 2] = x)
                                   .Arg("M21", (double x) => par.M[1, 0] = x)
                                   .Arg("M22", (double x) => par.M[1, 1] = x)
                                   .Arg("M23", (double x) => par.M[1, 2] = x)
                                   .Arg("M31", (double x) => par.M[2, 0] = x)
                                   .Arg("M32", (double x) => par.M[2, 1] = x)
                                   .Arg("M33", (double x) => par.M[2, 2] = x));
                return par;
            }
        }

        /// <summary>
        /// Sets the rotation matrix used for accelerometers calibration.
        /// </summary>
        /// <param name="par">The rotational accelerometer matrix.</param>
        public void CalRotAcclSet(AcclRotCalParameters par, bool save = false) { this.CalRotAcclGyroSet(par, "CALROTACCLSET", save); }

        /// <summary>
        /// Sets the rotation matrix used for gyros calibration.
        /// </summary>
        /// <param name="par">The rotational gyro matrix.</param>
        public void CalRotGyroSet(AcclRotCalParameters par, bool save = false) { this.CalRotAcclGyroSet(par, "CALROTGYROSET", save); }

        private void CalRotAcclGyroSet(AcclRotCalParameters par, string command, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                // Uses the same number format as the axis calibration: scientific notation with up
                // to six decimals.
                protocol.Write(connection, CommandBuilder.Set(command)
                                .Arg("M11", par.M[0, 0], "{0:0.######E+00}")
                                .Arg("M12", par.M[0, 1], "{0:0.######E+00}")
                                .Arg("M13", par.M[0, 2], "{0:0.######E+00}")
                                .Arg("M21", par.M[1, 0], "{0:0.######E+00}")
                                .Arg("M22", par.M[1, 1], "{0:0.######E+00}")
                                .Arg("M23", par.M[1, 2], "{0:0.######E+00}")
                                .Arg("M31", par.M[2, 0], "{0:0.######E+00}")
                                .Arg("M32", par.M[2, 1], "{0:0.######E+00}")
                                .Arg("M33", par.M[2, 2], "{0:0.######E+00}"));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Sets the echo sound parameters.
        /// </summary>
        /// <param name="par">The echo parameters.</param>
        public void CalEchoSet(CalEchoParameters par, bool save = false)
        {
            // When the type is not supported, nothing is sent and the call returns without error.
            if (!Helper.IsSupported<CalEchoParameters>())
                return;

            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("CALECHOSET")
                 .Arg("CHA0", par.ChA0)
                 .Arg("CHB0", par.ChB0)
                 .Arg("CHC0", par.ChC0));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets the echo sound parameters.
        /// </summary>
        /// <returns></returns>
        public CalEchoParameters CalEchoGet()
        {
            CalEchoParameters par = new CalEchoParameters();
            // When the type is not supported, a freshly constructed object is returned without
            // contacting the instrument.
            if (!Helper.IsSupported<CalEchoParameters>())
                return par;

            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get("CALECHOGET")
                                   .Arg("CHA0", (double x) => par.ChA0 = x)
                                   .Arg("CHB0", (double x) => par.ChB0 = x)
                                   .Arg("CHC0", (double x) => par.ChC0 = x));
            }

            return par;
        }

        /// <summary>
        /// Add a predefined text to a log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        /// <param name="message">The message.</param>
        public void AddLog(string logFile, string message)
        {
            // Checked before connecting. Exactly 120 characters is allowed, and a null message
            // throws NullReferenceException here.
            if (message.Length > 120)
            {
                throw new ArgumentException(string.Format("Message for logfile cannot exceed 120 characters ({0})", message.Length));
            }

            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("ADDLOG")
                           .Arg("NAME", logFile)
                           .Arg("MSG", message));
            }
        }

        /// <summary>
        /// Add a predefined text to a log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        /// <param name="message">The message.</param>
        /// <param name="timeStamp">The time stamp.</param>
        public void AddLog(string logFile, string message, string timeStamp)
        {
            // Same 120-character check as the two-argument overload, done before connecting.
            if (message.Length > 120)
            {
                throw new ArgumentException(string.Format("Message for logfile cannot exceed 120 characters ({0})", message.Length));
            }

            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("ADDLOG")
                           .Arg("NAME", logFile)
                           .Arg("MSG", message)
                           .Arg("TS", timeStamp));
            }
        }

        /// <summary>
        /// Clear a log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        public void ClearLog(string logFile)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("CLEARLOG")
                           .Arg("NAME", logFile));
            }
        }

        /// <summary>
        /// Save a log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        public void SaveLog(string logFile)
        {
            // The destination is the log name plus ".log", so "X" is saved as "X.log".
            this.SaveLog(logFile, logFile + ".log");
        }

        /// <summary>
        /// Saves the log file.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        /// <param name="logFileDest">The log file destination.</param>
        public void SaveLog(string logFile, string logFileDest)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("SAVELOG")
                           .Arg("NAME", logFile)
                           .Arg("FN", logFileDest));
            }
        }

        /// <summary>
        /// Save the header file.
        /// </summary>
        /// <param name="name">The file name.</param>
        public void SaveHeadFile(string name)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("HEADFILEWRITE")
                           .Arg("FN", name));
            }
        }

        /// <summary>
        /// Read a log.
        /// </summary>
        /// <param name="logFile">The log file.</param>
        public List<LogItem> ReadLog(string logFile)
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("PRINTLOG").Arg("NAME", logFile))
                       .Select(x =>
                       {
                           // The first 24 characters hold the timestamp. "ddd MMM dd HH:mm:ss
                           // yyyy" is 3+1+3+1+2+1+8+1+4 = 24 characters. Invariant culture means
                           // English day and month names are expected. A line that does not match
                           // throws FormatException and ends the whole read. The clock value is
                           // tagged Local without any conversion.
                           var time = DateTime.SpecifyKind(DateTime.ParseExact(x.Substring(0, 24), "ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture), DateTimeKind.Local);
                           // The message starts at index 27, so the three characters after the
                           // timestamp are dropped. A line shorter than 27 characters throws.
                           var msg = x.Substring(27);
                           return new LogItem(time, msg);
                       })
                        .ToList();
            }
        }

        /// <summary>
        /// Add a license.
        /// </summary>
        /// <param name="license">The license.</param>
        public void AddLicense(string license)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("ADDLICENSE")
                           .Arg("KEY", license));
            }
        }

        /// <summary>
        /// Delete a license.
        /// </summary>
        /// <param name="license">The license.</param>
        public void DeleteLicense(string license)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("DELETELICENSE")
                           .Arg("KEY", license));
            }
        }

        /// <summary>
        /// List licenses.
        /// </summary>
        public List<LicenseItem> ListLicenses()
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("LISTLICENSE"))
                          .Select(x =>
                          {
                              string key = string.Empty;
                              string desc = string.Empty;
                              int type = 0;
                              // A fresh parser is built for each line. A key missing from a line
                              // leaves the default set above (empty text or 0).
                              CommandBuilder.Get("LISTLICENSE")
                                    .Arg("KEY", (string tx) => key = tx)
                                    .Arg("DESC", (string tx) => desc = tx)
                                    .Arg("TYPE", (int tx) => type = tx)
                                    .ParseNamed(x);
                              // The cast is unchecked by default, so a TYPE above 65535 wraps
                              // around (65536 becomes 0).
                              return new LicenseItem(key, (ushort)type, desc);
                          })
                         .ToList();
            }
        }

        /// <summary>
        /// List slottables.
        /// </summary>
        public List<SlottableItem> ListSlottable()
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("SLOTTABLELIST"))
                          .Select(x =>
                          {
                              int time = 0;
                              int events = 0;
                              // Missing TIME or EVENTS keys leave 0 in the item.
                              CommandBuilder.Get("SLOTTABLELIST")
                                    .Arg("TIME", (int tx) => time = tx)
                                    .Arg("EVENTS", (int tx) => events = tx)
                                    .ParseNamed(x);
                              return new SlottableItem(time, events);
                          })
                         .ToList();
            }
        }

        /// <summary>
        /// List files.
        /// </summary>
        public List<string> ListFiles()
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("LISTFILES"));
            }
        }

        /// <summary>
        /// Lists the files extended.
        /// </summary>
        /// <returns></returns>
        public List<RecorderFileInfo> ListFilesExt()
        {
            List<RecorderFileInfo> lst = new List<RecorderFileInfo>();
            using (var connection = Link.Connect())
            {
                var res = protocol.Write(connection, CommandBuilder.MultilineRequestCommand("LISTFILES").Arg("OPT", "la"));
                foreach (var f in res)
                {
                    // Each line of the "la" listing becomes one RecorderFileInfo, in reply order.
                    lst.Add(new RecorderFileInfo(f));
                }
                return lst;
            }
        }

        /// <summary>
        /// Download a file from the sensor.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="offset">The file offset.</param>
        /// <param name="size">The file size.</param>
        public byte[] DownloadData(string filename, int offset, int size, VerificationType verification = VerificationType.CRC)
        {
            using (var connection = Link.Connect())
            {
                var com = CommandBuilder.MultilineRequestCommand("DOWNLOAD")
                 .Arg("FN", filename)
                 .Arg("SA", offset)
                 .Arg("LEN", size)
                 .Arg(verification == VerificationType.CRC ? "CRC" : "CKS", 1);
                // size is passed to the protocol as well as sent as LEN.
                return protocol.DownloadData(connection, com, size, verification);
            }
        }

        /// <summary>
        /// Save settings in NVRAM. (e.g. Save USER to be kept after power cycle)
        /// </summary>
        /// <param name="sc">The sc.</param>
        public void Save(SettingType sc)
        {
            using (var connection = Link.Connect())
            {
                // The enum name is sent, so SettingType.USER gives "SAVE,USER".
                protocol.Write(connection, CommandBuilder.Cmd("SAVE," + sc.ToString()));
            }
        }

        /// <summary>
        /// Set settings in NVRAM to default. (e.g. Save INST will revert to settings at factory calibration point to be kept after power cycle)
        /// </summary>
        /// <param name="sc">The sc.</param>
        public void SetDefault(SettingType sc)
        {
            using (var connection = Link.Connect())
            {
                // The enum name is sent, so SettingType.INST gives "SETDEFAULT,INST".
                protocol.Write(connection, CommandBuilder.Cmd("SETDEFAULT," + sc.ToString()));
            }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <returns></returns>
        public BBPId Id()
        {
            var id = new BBPId();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(id));
            }
            return id;
        }

        /// <summary>
        /// Sets the id.
        /// </summary>
        /// <param name="id">The id.</param>
        public void IdSet(BBPIdSet id)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(id));
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <returns></returns>
        public BBPStateEx GetState()
        {
            var state = new BBPStateEx();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(state));
            }
            return state;
        }

        /// <summary>
        /// Gets the sensor setup.
        /// </summary>
        /// <returns></returns>
        public BBPSensors BoardSensGet()
        {
            var sensGet = new BBPSensors();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(sensGet));
            }
            return sensGet;
        }

        /// <summary>
        /// Gets the hardware.
        /// </summary>
        /// <returns></returns>
        public BBPHw GetHW()
        {
            var hw = new BBPHw();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(hw));
            }
            return hw;
        }

        /// <summary>
        /// Gets the season.
        /// </summary>
        /// <returns></returns>
        public SeasonConfig GetSeason()
        {
            var config = new SeasonConfig();
            using (var connection = Link.Connect())
            {
                // The season item is always read at index 1, and SetSeason writes the same index.
                protocol.Write(connection, CommandBuilder.Get(config, 1));
            }
            return config;
        }

        /// <summary>
        /// Gets the CP.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public ProfileConfig GetCp(int idx = 0)
        {
            var config = new ProfileConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));

                // An NBeams of 0 is filled in from the sensor board's MaxBeams. BoardSensGet opens
                // a second connection while this one is still open.
                if (config.NBeams == 0)
                {
                    var sens = BoardSensGet();
                    config.NBeams = sens.MaxBeams;
                    // For a board frequency of 100, 250, 500 or 1000, a beam count of 5 is lowered
                    // to 4. Any other frequency keeps MaxBeams unchanged.
                    if (sens.Frequency == 100 || sens.Frequency == 250 || sens.Frequency == 500 || sens.Frequency == 1000)
                    {
                        if (config.NBeams == 5)
                        {
                            log.Warn("Default value for NB changed from 5 to 4 since it is 500 or 1000 instrument");
                            config.NBeams = 4;
                        }
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Gets the plan.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public PlanConfig GetPlan(int idx = 0)
        {
            var config = new PlanConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// Sets the CP.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="idx">The index.</param>
        public void SetCp(ProfileConfig config, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config, idx));
            }
        }

        /// <summary>
        /// Sets the plan.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="idx">The index.</param>
        public void SetPlan(PlanConfig config, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config, idx));
            }
        }

        /// <summary>
        /// Gets the spectrum.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public SpectrumConfig GetSpectrum(int idx = 0)
        {
            var config = new SpectrumConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// Sets the spectrum.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="idx">The index.</param>
        public void SetSpectrum(SpectrumConfig config, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config, idx));
            }
        }

        /// <summary>
        /// Gets the type of the instrument setup.
        /// </summary>
        /// <returns></returns>
        public BBPInstrumentConfig GetInstrumentSetup()
        {
            var instrumentConfig = new BBPInstrumentConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(instrumentConfig));
            }
            return instrumentConfig;
        }

        /// <summary>
        /// Sets the type of the instrument setup.
        /// </summary>
        /// <param name="config">The instrument configuration.</param>
        public void SetInstrumentSetup(BBPInstrumentConfig config)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config));
            }
        }

        /// <summary>
        /// Gets the type of the user setup.
        /// </summary>
        /// <returns></returns>
        public BBPUserConfig GetUserSetup()
        {
            var userConfig = new BBPUserConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(userConfig));
            }
            return userConfig;
        }

        /// <summary>
        /// Sets the type of the user setup.
        /// </summary>
        /// <param name="config">The user configuration.</param>
        public void SetUserSetup(BBPUserConfig config)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config));
            }
        }

        /// <summary>
        /// Sets the season configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        public void SetSeason(SeasonConfig config)
        {
            using (var connection = Link.Connect())
            {
                // Index 1 matches the one GetSeason reads.
                protocol.Write(connection, CommandBuilder.Set(config, 1));
            }
        }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <returns></returns>
        public DateTime GetTime()
        {
            using (var connection = Link.Connect())
            {
                int year = 0;
                int month = 0;
                int day = 0;
                int hour = 0;
                int minute = 0;
                int second = 0;
                protocol.Write(connection, CommandBuilder.Get("GETCLOCK")
                    .Arg("YEAR", (int x) => year = x)
                    .Arg("MONTH", (int x) => month = x)
                    .Arg("DAY", (int x) => day = x)
                    .Arg("HOUR", (int x) => hour = x)
                    .Arg("MINUTE", (int x) => minute = x)
                    .Arg("SECOND", (int x) => second = x));
                // All fields default to 0. If the reply lacks any of them, for example the month
                // or the day, the DateTime constructor throws ArgumentOutOfRangeException. The
                // result has DateTimeKind.Unspecified.
                return new DateTime(year, month, day, hour, minute, second);
            }
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="time">The time.</param>
        public void SetTime(DateTime time)
        {
            using (var connection = Link.Connect())
            {
                // The fields are sent exactly as stored in time, with no time-zone conversion.
                // Fractions of a second are dropped.
                protocol.Write(connection, CommandBuilder.Set("SETCLOCK")

                   .Arg("YEAR", time.Year)
                   .Arg("MONTH", time.Month)
                   .Arg("DAY", time.Day)
                   .Arg("HOUR", time.Hour)
                   .Arg("MINUTE", time.Minute)
                   .Arg("SECOND", time.Second));
            }
        }

        /// <summary>
        /// Writes a tag with a comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="clk">The CLK.</param>
        public void Tag(string comment, int clk)
        {
            using (var connection = Link.Connect())
            {
                var command = CommandBuilder.Set("TAG")
                 .Arg("STR", comment)
                 .Arg("CLK", clk);
                protocol.Write(connection, command);
            }
        }

        /// <summary>
        /// Tries to wake up command.
        /// </summary>
        /// <param name="wait">if set to <c>[true]</c> then wait for a response.</param>
        /// <returns><c>[true]</c> If command is confirmed.</returns>
        public bool WakeUp(bool wait)
        {
            using (var connection = Link.Connect())
            {
                // Any exception is swallowed and reported as false.
                try
                {
                    // This local protocol hides the field, so wake-up always uses Normal syntax
                    // whatever the constructor was given.
                    var protocol = new BBPProtocol(SyntaxType.Normal);
                    if (wait)
                        protocol.Write(connection, CommandBuilder.Cmd("BBPWAKEUP"));
                    else
                    {
                        // Without waiting, the method always returns false, even when the write
                        // went through.
                        protocol.WriteRaw(connection, "BBPWAKEUP");
                        // Quickfix for unchanged firmware to handle switch between command / binary mode
                        if (connection.IsDataAvailable())
                            protocol.WriteRaw(connection, "K1W%!Q\r\n");
                        return false;
                    }
                    return true;
                }
                catch (Exception)
                { }
                return false;
            }
        }

        /// <summary>
        /// Tries to wake up command and waits until the instrument restarts.
        /// </summary>
        public void WakeUp()
        {
            using (var connection = Link.Connect())
            {
                var protocol = new BBPProtocol(SyntaxType.Normal);
                // Sent raw with its own CRLF line ending, not through command building.
                protocol.WriteRaw(connection, "BBPWAKEUP\r\n");
                var t0 = DateTime.Now;
                // Polls every 100 ms for up to 6000 ms until one read contains "OK". Each read is
                // checked on its own. A continue jumps straight to the loop condition and skips
                // the sleep, so after a non-matching read the next availability check follows at
                // once.
                do
                {
                    if (connection.IsDataAvailable())
                    {
                        var response = connection.ReadAvailable();
                        if (response == null)
                            continue;
                        var rs = Encoding.ASCII.GetString(response);
                        log.DebugFormat("WakeUp: [{0}]", rs);
                        if (!rs.Contains("OK"))
                            continue;
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                } while (DateTime.Now - t0 < TimeSpan.FromMilliseconds(6000));
                // This is logged both after an "OK" and after the 6 s limit. Only the elapsed time
                // tells the two apart, since the method returns nothing.
                log.DebugFormat("WakeUp - Timeout? [{0}]", (DateTime.Now - t0).ToString());
            }
        }

        /// <summary>
        /// Starts emulation of the instrument using the provided raw file.
        /// Notes:
        /// 1. File needs to have Burst Time Series (0x15) data format
        /// 2. File needs to be acquired using a custom Signature Firmware
        /// </summary>
        /// <param name="rawFileName">Full path to the raw file used for emulation.</param>
        /// <param name="blankingDistance">Optional blanking distance override.</param>
        /// <param name="dataFormat">Optional desired output data format override.</param>
        public void EmulateBT(string rawFileName, float? blankingDistance, ushort? dataFormat)
        {

            using (var connection = Link.Connect())
            {
                // Uses its own Normal-syntax protocol instead of the one given to the constructor.
                var protocol = new BBPProtocol(SyntaxType.Normal);
                if (!blankingDistance.HasValue && !dataFormat.HasValue)
                {
                    // With no overrides, only the quoted file name goes out.
                    protocol.Write(connection, new Command(string.Format("EMULATEBT,\"{0}\"", rawFileName), false));
                }
                else
                {
                    // Once either override is given, both values are sent. A missing blanking
                    // distance becomes 0 and a missing data format becomes 199.
                    float bd = blankingDistance.HasValue ? blankingDistance.Value : 0;
                    int df = dataFormat.HasValue ? dataFormat.Value : 199;
                    // Invariant culture writes the blanking distance with a '.' decimal point
                    // whatever the system locale, so 0.5 is sent as "BD=0.5".
                    protocol.Write(connection, CommandBuilder.Cmd(string.Format(string.Format(CultureInfo.InvariantCulture, "EMULATEBT,FN=\"{0}\",BD={1},DF={2}", rawFileName, bd, df))));
                }

                System.Threading.Thread.Sleep(500); // Give BBP some time to prepare for file
                int count = 0;
                // Polls every 500 ms. Any received chunk resets the silence count, and four empty
                // polls in a row (about 2 s of silence) end the loop. The loop keeps running for
                // as long as the instrument keeps sending.
                while (true)
                {
                    System.Threading.Thread.Sleep(500);
                    if (connection.IsDataAvailable())
                    {
                        var response = connection.ReadAvailable();
                        if (response != null)
                        {
                            // Emulation output is echoed to the console, not returned to the
                            // caller.
                            Console.Write(Encoding.ASCII.GetString(response));
                            count = 0;
                        }
                    }
                    else
                    {
                        count++;
                        if (count >= 4)
                            break;
                    }
                }
                log.Debug("Emulation of " + rawFileName + " is done...");
                // Waits another second and then discards whatever has arrived, so the next command
                // does not read leftover emulation output.
                System.Threading.Thread.Sleep(1000);
                connection.FlushInbuffer();
            }
        }

        /// <summary>
        /// Powers down the BBP.
        /// </summary>
        public void PowerDown()
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Cmd("POWERDOWN"));
            }
        }

        /// <summary>
        /// Sets the wait mode used to handle battery/power savings.
        /// </summary>
        /// <param name="waitModeSetting">The wait mode settings.</param>
        public void WaitMode(WaitModeSetting waitModeSetting)
        {
            using (var connection = Link.Connect())
            {
                // The numeric value of the enum is sent, not its name.
                var com = CommandBuilder.Cmd(string.Format("WAITMODE,{0}", (int)waitModeSetting));
                protocol.Write(connection, com);
            }
        }

        /// <summary>
        /// Go back to recording if in sleep recording.
        /// </summary>
        public void Start()
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Cmd("START"));
            }
        }

        /// <summary>
        /// Stores a stopped RecST in memory and waits for the 'TIME' in seconds.
        /// If sleep mode is on, the BBP will put back to sleep mode.
        /// Returns for how many seconds the measurement will take place.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        public int Deploy(DateTime time)
        {
            using (var connection = Link.Connect())
            {
                int intervalToMeasure = -1;
                protocol.Write(connection, CommandBuilder.Imperative("DEPLOY")
                   .Arg("TIME", time)
                   .Result((int x) => intervalToMeasure = x));
                // -1 means no result value was parsed from the reply.
                return intervalToMeasure;
            }
        }

        /// <summary>
        /// returns constraints, max and min, and up to three different bool for a CP
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public PlanConfigLimits GetPlanLim(int idx = 0)
        {
            var lim = new PlanConfigLimits();
            using (var connection = Link.Connect())
            {
                // Index 0 uses the type's own limits command. Any other index builds the name, so
                // idx 2 gives "GETPLAN2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, idx));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETPLAN" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// returns constraints, max and min, and up to three different bool for a CP
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public ProfileConfigLimits GetCpLim(int idx = 0)
        {
            var lim = new ProfileConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule as GetPlanLim, so idx 3 gives "GETAVG3LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETAVG" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// Gets the instrument error (if any).
        /// </summary>
        /// <returns>The instrument error message.</returns>
        public string GetErrorStr()
        {
            string error = "";
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Imperative("GETERRORSTR").Result(
                    (string x) =>
                    {
                        error = x;
                    }));
            }
            // Stays "" when the reply carries no result.
            return error;
        }

        /// <summary>
        /// Executes the specified command where the outcome is known (Confirm or Error).
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        public void Execute(BaseCommand cmd)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, cmd);
            }
        }
        /// <summary>
        /// Executes the specified command where result is expected to be a single line.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns>Result line of the command execution.</returns>
        public string ExecuteWithResult(BaseCommand cmd)
        {
            using (var connection = Link.Connect())
            {
                return protocol.WriteAndGetRawResult(connection, cmd);
            }
        }

        /// <summary>
        /// Executes the specified command where result is expected to be multiple lines.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <returns>List of strings returned by the command execution.</returns>
        public List<string> ExecuteWithResults(BaseCommand cmd)
        {
            using (var connection = Link.Connect())
            {
                return protocol.WriteAndGetRawResults(connection, cmd);
            }
        }

        /// <summary>
        /// Gets the status of the recorder.
        /// </summary>
        /// <returns></returns>
        public RecorderState GetRecorderState()
        {
            using (var connection = Link.Connect())
            {
                // Sizes are read as long values.
                var ret = new RecorderState();
                protocol.Write(connection, CommandBuilder.Get("RECSTAT")
                           .Arg("SS", (long x) => ret.SectorSize = x)
                           .Arg("CS", (long x) => ret.ClusterSize = x)
                           .Arg("FC", (long x) => ret.FreeClusters = x)
                           .Arg("TC", (long x) => ret.TotalClusters = x)
                           .Arg("VS", (long x) => ret.VolumeSize = x));
                return ret;
            }
        }

        /// <summary>
        /// Gets the secondary settings.
        /// </summary>
        /// <returns></returns>
        public SecMisc GetSecMisc()
        {
            var misc = new SecMisc();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(misc));
            }
            return misc;
        }
        /// <summary>
        /// Formats memory.
        /// DO NOT BREAK this operation, it can take some time.
        /// </summary>
        public void Format()
        {
            using (var connection = Link.Connect())
            {
                // The read timeout goes up to 500 s for this one command and is then set back. The
                // protocol instance is shared by every other method of this driver.
                var savedReadTimeout = protocol.ReadTimeout;
                protocol.ReadTimeout = TimeSpan.FromSeconds(500);
                protocol.Write(connection, CommandBuilder.Cmd("FORMAT,9999"));
                protocol.ReadTimeout = savedReadTimeout;
            }
        }

        /// <summary>
        /// Erases memory.
        /// </summary>
        /// <returns></returns>
        public void Erase()
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Cmd("ERASE,CODE=9999"));
            }
        }

        /// <summary>
        /// Sets pressure calibration settings.
        /// </summary>
        /// <param name="par">The pressure calibration settings</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void CalPressSet(PressureCalParameters par, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(par));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets presure calibration settings .
        /// </summary>
        public PressureCalParameters CalPressGet()
        {
            using (var connection = Link.Connect())
            {
                var pressParam = new PressureCalParameters();
                protocol.Write(connection, CommandBuilder.Get(pressParam));
                return pressParam;
            }
        }

        /// <summary>
        /// Sets ADC A,B,C,D calibration coefficients.
        /// </summary>
        /// <param name="par">ADC A,B,C,D calibration coefficients.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void CalPressCoeffSet(PressureCoeffCalParameters par, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                // The coefficients are sent as two SET commands, A/B first and C/D second. CALSAVE
                // follows only after both writes have returned.
                var parAB = new PressureCoeffCalParameters_AB()
                {
                    A0 = par.A0,
                    A1 = par.A1,
                    A2 = par.A2,
                    A3 = par.A3,
                    B0 = par.B0,
                    B1 = par.B1,
                    B2 = par.B2,
                    B3 = par.B3,
                };
                var parCD = new PressureCoeffCalParameters_CD()
                {
                    C0 = par.C0,
                    C1 = par.C1,
                    C2 = par.C2,
                    C3 = par.C3,

                    D0 = par.D0,
                    D1 = par.D1,
                    D2 = par.D2,
                    D3 = par.D3
                };

                protocol.Write(connection, CommandBuilder.Set(parAB));
                protocol.Write(connection, CommandBuilder.Set(parCD));
                if (save) CalSave();
            }
        }

        /// <summary>
        /// Gets ADC A,B,C,D calibration coefficients.
        /// </summary>
        public PressureCoeffCalParameters CalPressCoeffGet()
        {
            using (var connection = Link.Connect())
            {
                var pressCoeffCalParameters = new PressureCoeffCalParameters();
                protocol.Write(connection, CommandBuilder.Get(pressCoeffCalParameters));
                return pressCoeffCalParameters;
            }
        }

        /// <summary>
        /// Gets the hardware configuration string.
        /// </summary>
        public string GetHwStr()
        {
            using (var connection = Link.Connect())
            {

                var sb = new StringBuilder();
                // The text begins with an empty line, then one line each for the ID, GETHW and
                // BOARDSENSGET replies, then one line per license entry.
                sb.AppendLine();

                sb.Append(protocol.Str2Cmd(protocol.WriteAndGetRawResult(connection, CommandBuilder.Cmd("ID")))).AppendLine();
                sb.Append(protocol.Str2Cmd(protocol.WriteAndGetRawResult(connection, CommandBuilder.Cmd("GETHW")))).AppendLine();
                sb.Append(protocol.Str2Cmd(protocol.WriteAndGetRawResult(connection, CommandBuilder.Cmd("BOARDSENSGET")))).AppendLine();

                var res = protocol.Write(connection, CommandBuilder.MultilineRequestCommand("LISTLICENSE"));
                foreach (var r in res)
                {
                    sb.Append(r).AppendLine();
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets all available configuration as a string.
        /// </summary>
        public string GetAllStr()
        {
            using (var connection = Link.Connect())
            {
                var resA = protocol.Write(connection, CommandBuilder.MultilineRequestCommand("GETALL"));
                // Lines are joined with CRLF, with no line break after the last one.
                return string.Join("\r\n", resA.ToArray());
            }
        }

        /// <summary>
        /// Gets all available configuration items.
        /// </summary>
        public AllConfiguration GetAll()
        {
            using (var connection = Link.Connect())
            {
                var all = new AllConfiguration();
                var res = protocol.Write(connection, CommandBuilder.MultilineRequestCommand("GETALL"));
                foreach (var s in res)
                {
                    // The id is the text before the first comma with "GET" cut out. "GETPLAN1,..."
                    // gives "PLAN1" and "BOARDSENSGET,..." gives "BOARDSENS". A line without
                    // "GET", such as "BEAMCFGLIST,...", keeps its whole first field.
                    var cmd = s.Split(new[] { ',' })[0].Split(new[] { "GET" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    // Each recognised id builds a new item, so if an id shows up twice the later
                    // line wins.
                    switch (cmd)
                    {
                        case "ID":
                            all.ID = new BBPId();
                            CommandBuilder.Get(all.ID).ParseNamed(s);
                            break;
                        case "HW":
                            all.HW = new BBPHw();
                            CommandBuilder.Get(all.HW).ParseNamed(s);
                            break;
                        case "BOARDSENS":
                            all.BOARDSENSGET = new BBPSensors();
                            CommandBuilder.Get(all.BOARDSENSGET).ParseNamed(s);
                            break;
                        case "SEASON":
                            all.SEASON = new SeasonConfig();
                            CommandBuilder.Get(all.SEASON).ParseNamed(s);
                            break;
                        case "PLAN1":
                            all.PLAN1 = new PlanConfig();
                            CommandBuilder.Get(all.PLAN1).ParseNamed(s);
                            break;
                        case "AVG1":
                            all.AVG1 = new ProfileConfig();
                            CommandBuilder.Get(all.AVG1).ParseNamed(s);
                            break;
                        //If no data collected in PT data output mode GETPLAN and GETAVG will return empty lines.
                        case "PLAN":
                            all.PLAN = new PlanConfig();
                            CommandBuilder.Get(all.PLAN).ParseNamed(s);
                            break;
                        case "AVG":
                            all.AVG = new ProfileConfig();
                            CommandBuilder.Get(all.AVG).ParseNamed(s);
                            break;
                        case "USER":
                            all.USER = new BBPUserConfig();
                            CommandBuilder.Get(all.USER).ParseNamed(s);
                            break;
                        case "INST":
                            all.INST = new BBPInstrumentConfig();
                            CommandBuilder.Get(all.INST).ParseNamed(s);
                            break;
                        case "BEAMCFGLIST":
                            // The array is sized from the MaxBeams of the BOARDSENS line, so that
                            // line has to appear in the GETALL output before any BEAMCFGLIST line.
                            if (all.BeamConfigurations == null)
                                all.BeamConfigurations = new BeamConfiguration[all.BOARDSENSGET.MaxBeams];
                            var b = new BeamConfiguration();
                            CommandBuilder.Get(b).ParseNamed(s);
                            // Beam numbers are one-based, so beam 1 goes to slot 0 and beam
                            // MaxBeams goes to the last slot.
                            all.BeamConfigurations[b.Beam - 1] = b;
                            break;
                        default:
                            // Ids with no case here are written to the console and skipped, so an
                            // extra line in the reply does not stop the parse.
                            Console.WriteLine("GetAllCommandIdNotDefined: " + cmd);
                            break;
                    }
                }
                return all;
            }
        }

        /// <summary>
        /// Loads configuration from NVOL
        /// </summary>
        /// <returns></returns>
        public int LOADNVOL()
        {
            using (var connection = Link.Connect())
            {
                int res = -1;
                protocol.Write(connection, CommandBuilder.Get("LOADNVOL")
                    .Arg("FC", (int x) => res = x));
                // -1 when the reply carries no FC value.
                return res;
            }
        }

        /// <summary>
        /// Stores current configuration into NVOL
        /// </summary>
        public void STORENVOL(int FC)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("STORENVOL")
                    .Arg("FC", FC));
            }
        }

        /// <summary>
        /// Sets the beam configuration (for beam configuration existing index, otherwise adds a new one).
        /// </summary>
        /// <param name="beamConfiguration">The beam configuration.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void SetBeamConfiguration(BeamConfiguration beamConfiguration, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("BEAMCFGSET")
                        .Arg("BEAM", beamConfiguration.Beam)
                        .Arg("THETA", beamConfiguration.Theta)
                        .Arg("PHI", beamConfiguration.Phi)
                        .Arg("FREQ", beamConfiguration.Frequency)
                        .Arg("BW", beamConfiguration.Bandwidth)
                        .Arg("BRD", beamConfiguration.BoardIndex)
                        .Arg("HWBEAM", beamConfiguration.HardwareBeam)
                        .Arg("ZNOM", beamConfiguration.ZNOM)
                        .Arg("DIA", beamConfiguration.Dia));
                if (save) CalSave();
            }
        }
        /// <summary>
        /// Lists the beam configurations.
        /// </summary>
        /// <returns></returns>
        public List<BeamConfiguration> ListBeamConfigurations()
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("BEAMCFGLIST"))
                          .Select(x =>
                           {
                               int beam = 0;
                               double theta = 0;
                               double phi = 0;
                               int freq = 0;
                               int bw = 0;
                               int board = 0;
                               int hwbeam = 0;
                               double znom = 0;
                               double dia = 0;
                               // Missing keys leave 0 in the matching field of the returned
                               // configuration.
                               CommandBuilder.Get("BEAMCFGLIST")
                                     .Arg("BEAM", (int tx) => beam = tx)
                                     .Arg("THETA", (double tx) => theta = tx)
                                     .Arg("PHI", (double tx) => phi = tx)
                                     .Arg("FREQ", (int tx) => freq = tx)
                                     .Arg("BW", (int tx) => bw = tx)
                                     .Arg("BRD", (int tx) => board = tx)
                                     .Arg("HWBEAM", (int tx) => hwbeam = tx)
                                     .Arg("ZNOM", (double tx) => znom = tx)
                                     .Arg("DIA", (double tx) => dia = tx)
                                     .ParseNamed(x);
                               return new BeamConfiguration { Beam = beam, Theta = theta, Phi = phi, Frequency = freq, Bandwidth = bw, BoardIndex = board, HardwareBeam = hwbeam, ZNOM = znom, Dia = dia };
                           })
                         .ToList();
            }
        }


        /// <summary>
        /// Sets the beam configuration (for beam configuration existing index, otherwise adds a new one).
        /// </summary>
        /// <param name="beamImp">The beam impedance configuration.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        [Obsolete("Use BeamImpParamSet method")]
        public void SetBeamImpParameters(BeamImpParameters beamImp, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("BEAMIMPSET")
                .Arg("BEAM", beamImp.Beam)
                .Arg("P0", beamImp.P0)
                .Arg("P1", beamImp.P1)
                .Arg("P2", beamImp.P2)
                .Arg("P3", beamImp.P3)
                .Arg("P4", beamImp.P4)
                .Arg("T1", beamImp.Temperature));
                if (save) CalSave();
            }

        }
        /// <summary>
        /// Sets the beam configuration (for beam configuration existing index, otherwise adds a new one).
        /// </summary>
        /// <param name="beamImp">The beam impedance configuration.</param>
        /// <param name="save">False - save the sens to the RAM. True - save the sens to the eeprom.</param>
        public void BeamImpParamSet(BeamImpParameters beamImp, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(beamImp));
                if (save) CalSave();
            }

        }
        /// <summary>
        /// Lists the beam impedance parameters configurations.
        /// </summary>
        /// <returns></returns>
        public List<BeamImpParameters> ListBeamImpParameters()
        {
            using (var connection = Link.Connect())
            {
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("BEAMIMPLIST"))
                          .Select(x =>
                          {
                              int beam = 0;
                              double p0 = 0;
                              double p1 = 0;
                              double p2 = 0;
                              double p3 = 0;
                              double p4 = 0;
                              double temperature = 0;
                              // Missing keys leave 0 in the matching field of the returned
                              // parameters.
                              CommandBuilder.Get("BEAMIMPLIST")
                                    .Arg("BEAM", (int tx) => beam = tx)
                                    .Arg("P0", (double tx) => p0 = tx)
                                    .Arg("P1", (double tx) => p1 = tx)
                                    .Arg("P2", (double tx) => p2 = tx)
                                    .Arg("P3", (double tx) => p3 = tx)
                                    .Arg("P4", (double tx) => p4 = tx)
                                    .Arg("T1", (double tx) => temperature = tx)
                                    .ParseNamed(x);
                              return new BeamImpParameters { Beam = beam, P0 = p0, P1 = p1, P2 = p2, P3 = p3, P4 = p4, Temperature = temperature };
                          })
                         .ToList();
            }
        }

        public string GetError()
        {
            string error = "";
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Imperative("GETERROR").Result(
                    (string[] x) =>
                    {
                        // Multiple result lines are joined with ", ". With no lines, the result is
                        // "".
                        foreach (var s in x)
                        {
                            if (error != "")
                                error += ", ";
                            error += s;
                        }
                    }));
            }
            return error;
        }

        /// <summary>
        /// The Get Burst command returns Burst configuration.
        /// </summary>
        /// <param name="idx">Cell index</param>
        /// <returns>Burst configuration.</returns>
        public BurstConfig GetBurst(int idx = 0)
        {
            var config = new BurstConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set Burst command sets Burst configuration
        /// </summary>
        /// <param name="burstConfig">The burst configuration.</param>
        /// <param name="idx">Cell index</param>
        public void SetBurst(BurstConfig burstConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(burstConfig, idx));
            }
        }

        /// <summary>
        /// The Get Burst high resolution command returns Burst high resolution configuration.
        /// </summary>
        /// <param name="idx">Index</param>
        /// <returns>Burst high resolution configuration.</returns>
        public BurstHrConfig GetBurstHr(int idx = 0)
        {
            var config = new BurstHrConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set Burst high resolution command sets Burst high resolution configuration
        /// </summary>
        /// <param name="burstHrConfig">The burst high resolution configuration.</param>
        /// <param name="idx">Index</param>
        public void SetBurstHr(BurstHrConfig burstHrConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(burstHrConfig, idx));
            }
        }

        /// <summary>
        /// Gets the Echo sounder command returns Echo sounder configuration.
        /// </summary>
        /// <param name="idx">Index</param>
        /// <returns>Echo sounder configuration.</returns>
        public EchoSounderConfig GetEchoSounder(int idx = 0)
        {
            var config = new EchoSounderConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// Sets the Echo sounder command sets Echo sounder configuration
        /// </summary>
        /// <param name="echoSounderConfig">The Echo sounder configuration.</param>
        /// <param name="idx">Index</param>
        public void SetEchoSounder(EchoSounderConfig echoSounderConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(echoSounderConfig, idx));
            }
        }

        /// <summary>
        /// The Get burst limits command returns the Burst configuration limits.
        /// </summary>
        /// <param name="idx">Cell index</param>
        /// <returns>Burst configuration limits and constraints.</returns>
        public BurstConfigLimits GetBurstLim(int idx = 0)
        {
            var lim = new BurstConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETBURST2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETBURST" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// The Get burst limits command returns the Burst high resolution configuration limits.
        /// </summary>
        /// <param name="idx">Cell index</param>
        /// <returns>Burst high resolution configuration limits and constraints.</returns>
        public BurstHrConfigLimits GetBurstHrLim(int idx = 0)
        {
            var lim = new BurstHrConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETBURSTHR2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETBURSTHR" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// The Get Echo sounder limits command returns the Echo sounder configuration limits.
        /// </summary>
        /// <param name="idx">Cell index</param>
        /// <returns>Echo sounder configuration limits and constraints.</returns>
        public EchoSounderConfigLimits GetEchoSounderLim(int idx = 0)
        {
            var lim = new EchoSounderConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETECHO2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETECHO" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// Sets the user parameters
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="save">When true save to NVRAM.</param>
        public void SetUserParameters(UserParameters config, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                // special case: USER,PARAM can be not-saved as well
                protocol.Write(connection, CommandBuilder.Set(config));                
            }
            // Unlike the calibration setters, this save sends SAVE,USER instead of CALSAVE, and
            // only after the first connection has been disposed.
            if (save)
                this.Save(SettingType.USER);
        }

        /// <summary>
        /// The get user parameters
        /// </summary>
        /// <returns></returns>
        public UserParameters GetUserParameters()
        {
            var userParameters = new UserParameters();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(userParameters));
            }
            return userParameters;
        }

        /// <summary>
        /// Sets the DVL user configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="save">When true save to NVRAM.</param>
        public void SetDvlUserConfig(DvlUserConfig config, bool save = false)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config));
            }
            // Same as SetUserParameters: SAVE,USER is sent on a new connection after this one is
            // closed.
            if (save)
                this.Save(SettingType.USER);
        }

        /// <summary>
        /// The get DVL user configuration.
        /// </summary>
        /// <returns></returns>
        public DvlUserConfig GetDvlUserConfig()
        {
            var config = new DvlUserConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Sends Break to interrupt main code
        /// </summary>
        public bool Break()
        {
            using (var connection = Link.Connect())
            {
                // A serial-port link gets its own break command. Every other link type uses the
                // generic one.
                var command = (this.Link is SerialPortLink)
                            ? CommandBuilder.SerialPortBreak()
                            : CommandBuilder.Break();
                // One retry with a 100 ms pause between attempts.
                var bCommand = protocol.TryBreak(connection, command, retries: 1, sleep: 100);
                // Error counts as success alongside Ok and Confirm. Any other result returns
                // false.
                return ((bCommand == CommandResult.Ok) || (bCommand == CommandResult.Confirm) || (bCommand == CommandResult.Error));
            }
        }

        public bool Break(out CommandResult res)
        {
            using (var connection = Link.Connect())
            {
                var command = (this.Link is SerialPortLink)
                            ? CommandBuilder.SerialPortBreak()
                            : CommandBuilder.Break();
                // Same as Break(), but the raw result is also handed back to the caller.
                res = protocol.TryBreak(connection, command, retries: 1, sleep: 100);
                return ((res == CommandResult.Ok) || (res == CommandResult.Confirm) || (res == CommandResult.Error));
            }
        }
        /// <summary>
        /// Gets the power hardware settings.
        /// </summary>
        /// <returns></returns>
        public PowerHw GetPowerHw()
        {
            var powerHw = new PowerHw();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(powerHw));
            }
            return powerHw;
        }
        /// <summary>
        /// Set the power hardware settings.
        /// </summary>
        /// <param name="powerHw">The power hw.</param>
        /// <returns></returns>
        public void SetPowerHw(PowerHw powerHw)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(powerHw));
            }
        }
        /// <summary>
        /// Gets the AD instrument configuration item.
        /// </summary>
        /// <returns></returns>
        public AD GetAd()
        {
            var ad = new AD();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(ad));
            }
            return ad;
        }

        /// <summary>
        /// Sets the AD instrument configuration item.
        /// </summary>
        /// <param name="alternateConfig">The Alternate configuration.</param>
        public void SetAlternate(AlternateConfig alternateConfig)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(alternateConfig));
            }
        }

        /// <summary>
        /// Sets the Ladcp instrument configuration item.
        /// </summary>
        /// <param name="ladcpConfig">The Ladcp configuration.</param>
        public void SetLadcp(LadcpConfig ladcpConfig)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(ladcpConfig));
            }
        }

        /// <summary>
        /// Sets the AdditionalOnlineDataFormats instrument configuration item.
        /// </summary>
        /// <param name="additionalOnlineDataFormats">The AdditionalOnlineDataFormats configuration.</param>
        public void SetAdditionalOnlineDataFormats(AdditionalOnlineDataFormats additionalOnlineDataFormats)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(additionalOnlineDataFormats));
            }
        }

        /// <summary>
        /// Gets Misc Instrument configuration item limit.s
        /// </summary>
        /// <returns></returns>
        public MiscConfigLimits GetMiscLim()
        {
            var config = new MiscConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Gets the BT instrument configuration item.
        /// </summary>
        /// <returns></returns>
        public BTConfig GetBT(int idx = 0)
        {
            var config = new BTConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// Sets the BT instrument configuration item.
        /// </summary>
        /// <param name="btConfig">The bt configuration.</param>
        /// <param name="idx">The index.</param>
        public void SetBT(BTConfig btConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(btConfig, idx));
            }
        }

        /// <summary>
        /// Gets the BTHW instrument configuration item.
        /// </summary>
        /// <returns></returns>
        public BTHWConfig GetBTHW()
        {
            var config = new BTHWConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Sets the BTHW instrument configuration item.
        /// </summary>
        /// <param name="bthwConfig">The bthw configuration.</param>
        public void SetBTHW(BTHWConfig bthwConfig)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(bthwConfig));
            }
        }

        /// <summary>
        /// Gets BT instrument configuration item limits.
        /// </summary>
        /// <returns></returns>
        public BTConfigLimits GetBTLim(int idx = 0)
        {
            var config = new BTConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETBT2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(config, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(config, "GETBT" + idx.ToString() + "LIM"));
            }
            return config;
        }

        /// <summary>
        /// Gets the alternate configuration item limits.
        /// </summary>
        public AlternateConfigLimits GetAlternateLim()
        {
            var lim = new AlternateConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(lim));
            }
            return lim;
        }

        /// <summary>
        /// Gets the Ladcp configuration item limits.
        /// </summary>
        public LadcpConfigLimits GetLadcpLim()
        {
            var lim = new LadcpConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(lim));
            }
            return lim;
        }

        /// <summary>
        /// Gets the dvl configuration item.
        /// </summary>
        /// <returns></returns>
        public DvlConfig GetDvl()
        {
            var config = new DvlConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Sets the dvl configuration item in ram
        /// </summary>
        /// <param name="dvlConfig">The dvl configuration.</param>
        public void SetDvl(DvlConfig dvlConfig)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(dvlConfig));
            }
        }

        /// <summary>
        /// Gets the dvl configuration item limits.
        /// </summary>
        public DvlConfigLimits GetDvlLim()
        {
            var lim = new DvlConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(lim));
            }
            return lim;
        }

        /// <summary>
        /// Gets the dvl profile configuration item.
        /// </summary>
        /// <returns></returns>
        public DvlProfileConfig GetDvlProfile()
        {
            var config = new DvlProfileConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Sets the dvl configuration item in ram
        /// </summary>
        /// <param name="dvlProfileConfig">The dvl profile configuration.</param>
        public void SetDvlProfile(DvlProfileConfig dvlProfileConfig)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(dvlProfileConfig));
            }
        }

        /// <summary>
        /// Gets the dvl profile configuration item limits.
        /// </summary>
        public DvlProfileConfigLimits GetDvlProfileLim()
        {
            var lim = new DvlProfileConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(lim));
            }
            return lim;
        }

        /// <summary>
        /// Adds a binary data to a file at location. Location is always 0.
        /// Overwrites existing data (partially)
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="data">The data.</param>
        public void AddLine(string fileName, string data)
        {
            // Checked before connecting. A name of exactly 30 characters is accepted.
            if (fileName.Length > 30)
                throw new ArgumentOutOfRangeException("The max length of fileName is 30 characters.");

            // UTF-8 then Base64 turns every started 3 bytes into 4 characters, so non-ASCII text
            // uses up the limit faster than its character count suggests.
            string encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            // The limit is 256 minus the file name length minus 32. For example, a 10-character
            // name leaves 214. Base64 lengths are multiples of 4, so the real ceiling is 212
            // characters, which holds 159 bytes of UTF-8 (160 bytes would need 216). A
            // 30-character name leaves 194, which holds 144 bytes.
            int maxLength = 256 - fileName.Length - 32;
            if (encodedData.Length > maxLength)
                throw new ArgumentOutOfRangeException($"The max length of encoded data is {maxLength} characters.\r\n{encodedData}\r\n{data}");

            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set("ADDLINE")
                    .Arg("FN", fileName)
                    .Arg("DATA", encodedData));
            }
        }

        /// <summary>
        /// Gets the alternate configuration item.
        /// </summary>
        /// <returns></returns>
        public AlternateConfig GetAlternateConfig()
        {
            var config = new AlternateConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Gets the Ladcp configuration item.
        /// </summary>
        /// <returns></returns>
        public LadcpConfig GetLadcpConfig()
        {
            var config = new LadcpConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Gets the AdditionalOnlineDataFormats configuration item.
        /// </summary>
        /// <returns></returns>
        public AdditionalOnlineDataFormats GetAdditionalOnlineDataFormats()
        {
            var config = new AdditionalOnlineDataFormats();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// The Get AVG extended command returns Profile extended configuration.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Profile extended configuration.</returns>
        public TmAvgConfig GetTmAvg(int idx = 0)
        {
            var config = new TmAvgConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set AVG extended sets Profile extended configuration
        /// </summary>
        /// <param name="tmAvgConfig">The profile extended configuration.</param>
        /// <param name="idx">The index.</param>
        public void SetTmAvg(TmAvgConfig tmAvgConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(tmAvgConfig, idx));
            }
        }

        /// <summary>
        /// The Get AVG extended limits command returns the Profile extended configuration limits.
        /// </summary>
        /// <param name="idx">The index number</param>
        /// <returns>Profile extended configuration limits and constraints.</returns>
        public TmAvgConfigLimits GetTmAvgLim(int idx = 0)
        {
            var lim = new TmAvgConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETTMAVG2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETTMAVG" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// The Get BT extended command returns bottom track extended configuration.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>BT extended configuration.</returns>
        public TmBottomTrackConfig GetTmBottomTrack(int idx = 0)
        {
            var config = new TmBottomTrackConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set BT extended command sets BT extended configuration
        /// </summary>
        /// <param name="tmBottomTrackConfig">The BT extended configuration.</param>
        /// <param name="idx">The index.</param>
        public void SetTmBottomTrack(TmBottomTrackConfig tmBottomTrackConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(tmBottomTrackConfig, idx));
            }
        }

        /// <summary>
        /// The Get BT extended limits command returns the bottom track extended configuration limits.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Profile extended configuration limits and constraints.</returns>
        public TmBottomTrackConfigLimits GetTmBottomTrackLim(int idx = 0)
        {
            var lim = new TmBottomTrackConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETTMBT2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETTMBT" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// The Get Wave Processing Parameters command returns the wave processing configuration.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Wave Processing configuration.</returns>
        public WaveProcessingConfig GetWaveProcessing(int idx = 0)
        {
            var config = new WaveProcessingConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set Wave Processing Parameters command sets wave processing configuration
        /// </summary>
        /// <param name="waveProcessingConfig">The wave processing configuration.</param>
        /// <param name="idx">The index.</param>
        public void SetWaveProcessing(WaveProcessingConfig waveProcessingConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(waveProcessingConfig, idx));
            }
        }

        /// <summary>
        /// The Get Wave Processing Parameters limits command returns the wave processing configuration limits.+
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Wave Processing configuration limits and constraints.</returns>
        public WaveProcessingConfigLimits GetWaveProcessingLim(int idx = 0)
        {
            var lim = new WaveProcessingConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETWAVEPROC2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETWAVEPROC" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// The Get Wave Processing Parameters command returns the wave processing configuration.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Wave Processing configuration.</returns>
        public TmWaveConfig GetTmWave(int idx = 0)
        {
            var config = new TmWaveConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config, idx));
            }
            return config;
        }

        /// <summary>
        /// The Set Wave Processing Parameters command sets tm wave configuration
        /// </summary>
        /// <param name="tmWaveConfig">The wave processing configuration.</param>
        /// <param name="idx">The index.</param>
        public void SetTmWave(TmWaveConfig tmWaveConfig, int idx = 0)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(tmWaveConfig, idx));
            }
        }

        /// <summary>
        /// The Get Wave Processing Parameters limits command returns the wave processing configuration limits.+
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns>Wave Processing configuration limits and constraints.</returns>
        public TmWaveConfigLimits GetTmWaveLim(int idx = 0)
        {
            var lim = new TmWaveConfigLimits();
            using (var connection = Link.Connect())
            {
                // Same naming rule, so idx 2 gives "GETTMWAVE2LIM".
                if (idx == 0)
                    protocol.Write(connection, CommandBuilder.Get(lim, 0));
                else
                    protocol.Write(connection, CommandBuilder.Get(lim, "GETTMWAVE" + idx.ToString() + "LIM"));
            }
            return lim;
        }

        /// <summary>
        /// Create Partitions for Storage.
        /// </summary>
        public void SecFormat2()
        {
            using (var connection = Link.Connect())
            {
                // A separate protocol carries the 500 s timeout, so the shared protocol keeps its
                // usual timeout.
                new BBPProtocol(SyntaxType.Normal) { ReadTimeout = TimeSpan.FromSeconds(500) }
                    .Write(connection, CommandBuilder.Cmd("SECFORMAT2"));
            }
        }

        /// <summary>
        /// Creates a layout for two partitions.
        /// </summary>
        /// <param name="size">The size of the first partition.</param>
        public void SecPartition2(int size)
        {
            using (var connection = Link.Connect())
            {
                // The 180 s read timeout is set on a separate protocol instance, leaving the
                // shared one untouched.
                new BBPProtocol(SyntaxType.Normal)
                {ReadTimeout = TimeSpan.FromSeconds(180)}
                    .Write(connection, CommandBuilder.Set("SECPARTITION2")
                    .Arg("SIZE", size));
            }
        }

        /// <summary>
        /// Creates a layout for two partitions.
        /// </summary>
        /// <param name="size">The size of the first partition, the latter being the rest of the Memory</param>
        public void SecPartition2edge(int size)
        {
            using (var connection = Link.Connect())
            {
                // Same separate 180 s protocol as SecPartition2.
                new BBPProtocol(SyntaxType.Normal)
                { ReadTimeout = TimeSpan.FromSeconds(180) }
                    .Write(connection, CommandBuilder.Set("SECPARTITION2EDGE")
                    .Arg("SIZE", size));
            }
        }

        /// <summary>
        /// Lists available partitions.
        /// </summary>
        /// <returns>A list of available partitions.</returns>
        public List<string> ListPartitions()
        {
            using (var connection = Link.Connect())
            {
                // This local protocol hides the field, so the listing always uses Normal syntax.
                var protocol = new BBPProtocol(SyntaxType.Normal);
                return protocol.Write(connection, CommandBuilder.MultilineRequestCommand("LISTPART"));
            }
        }

        public double ReadAbsPressure()
        {
            using (var connection = Link.Connect())
            {
                double absPressure = 0.0;
                protocol.Write(connection, CommandBuilder.Get("READABSPRESSURE")
                    .Arg("VAL", (double x) => absPressure = x));
                return absPressure;
            }
        }
        public void Trigger()
        {
            using (var connection = Link.Connect())
            {
                protocol.WriteRaw(connection, "TRIG\n\r");
            }
        }

        public void EnableDisablePTP(bool enable)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Cmd("PTPSET,EN=" + (enable ? "1" : "0")));
            }
        }

        public bool IsPTPEnabled()
        {
            using (var connection = Link.Connect())
            {
                bool enable = false;
                protocol.Write(connection, CommandBuilder.Get("PTPGET")
                                                   .Arg("EN", (int x) => enable = (1 == x)));
                return enable;
            }
        }

        public void NetReboot()
        {
            using (var connection = Link.Connect())
            {
                // Sent through a new Normal-syntax protocol, not the one given to the constructor.
                new BBPProtocol(SyntaxType.Normal)
                .Write(connection, CommandBuilder.Cmd("NETREBOOT,9999"));
            }
        }

        public void NetSetTimeSyncType(TimeSyncType synctype)
        {
            using (var connection = Link.Connect())
            {
                // The enum name is sent, through a new Normal-syntax protocol.
                new BBPProtocol(SyntaxType.Normal)
                .Write(connection, CommandBuilder.Cmd("NETSETTIMESYNC," + synctype.ToString()));
            }
        }

        public TimeSyncType NetGetTimeSyncType()
        {
            using (var connection = Link.Connect())
            {
                var protocol = new BBPProtocol(SyntaxType.Normal);
                TimeSyncType syncType = TimeSyncType.NONE;
                protocol.Write(connection, CommandBuilder.Get("NETGETTIMESYNC")
                                    .Arg(null, (TimeSyncType x) => syncType = x));
                return syncType;
            }
        }

        public void NetSetNtpServerAdress(IPAddress ip)
        {
            using (var connection = Link.Connect())
            {
                // A null address leaves nothing after the comma, because ip?.ToString() is null
                // and concatenation treats null as empty.
                new BBPProtocol(SyntaxType.Normal)
                .Write(connection, CommandBuilder.Cmd("NETSETNTPSERVER," + ip?.ToString()));
            }
        }

        public IPAddress NetGetNtpServerAdress()
        {
            using (var connection = Link.Connect())
            {
                var protocol = new BBPProtocol(SyntaxType.Normal);
                // If the reply has no value, this stays the address built from 0. A value
                // IPAddress.Parse cannot read throws FormatException.
                IPAddress ip = new IPAddress(0);
                protocol.Write(connection, CommandBuilder.Get("NETGETNTPSERVER")
                                    .Arg(null, (string x) => ip = IPAddress.Parse(x)));
                return ip;
            }
        }

        /// <summary>
        /// Reads Pressure Info
        /// </summary>
        public PressureInfo ReadPressureInfo()
        {
            var config = new PressureInfo();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Gets the IMM configuration item.
        /// </summary>
        /// <returns></returns>
        public ImmConfig GetImm()
        {
            var config = new ImmConfig();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }

        /// <summary>
        /// Sets the IMM configuration item in ram
        /// </summary>
        /// <param name="config">The configuration.</param>
        public void SetImm(ImmConfig config)
        {
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Set(config));
            }
        }

        /// <summary>
        /// Gets Imm Instrument configuration item limits.
        /// </summary>
        /// <returns></returns>
        public ImmConfigLimits GetImmLim()
        {
            var config = new ImmConfigLimits();
            using (var connection = Link.Connect())
            {
                protocol.Write(connection, CommandBuilder.Get(config));
            }
            return config;
        }
    }
}
