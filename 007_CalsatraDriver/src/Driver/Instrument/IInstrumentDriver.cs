using Calsatra.Core.Data.Models;
using Retlang.Channels;
using System;
using System.Net;

namespace Calsatra.Driver.Driver.Instrument
{
    /// <summary>
    /// Zero is Unknown, so a state that was never read defaults to Unknown.
    /// </summary>
    public enum InstrumentState
    {
        Unknown = 0,
        FirmwareUpgradeMode = 1,
        MeasurementMode = 2,
        CommandMode = 3,
        DataRetrievalMode = 4,
        ConfirmationMode = 5
    }

    /// <summary>
    /// Interface IInstrumentDriver
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IInstrumentDriver<T> : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether [this instance is serial port].
        /// </summary>
        /// <value><c>true</c> if [this instance is serial port]; otherwise, <c>false</c>.</value>
        bool IsSerialPort { get; }
        /// <summary>
        /// IP, SerialPort and BaudRate cover both link kinds; IsSerialPort tells which ones
        /// describe the link.
        /// </summary>
        IPAddress IP { get; }
        string SerialPort { get; }
        int BaudRate { get; }

        bool Connected { get; }

        bool Deployed { get; }

        /// <summary>
        /// SetConfiguration takes the same T, so reading and writing the configuration share one
        /// shape.
        /// </summary>
        T InstrumentConfig { get; }

        /// <summary>
        /// These are Retlang channels, so subscribers receive published items on their own fibers,
        /// not on the publishing thread.
        /// </summary>
        IChannel<byte[]> RawDataChannel { get; }
        /// <summary>
        /// AvgData comes from the core data models, so it is shared beyond this driver.
        /// </summary>
        IChannel<AvgData> AvgDataChannel { get; }

        /// <summary>
        /// Connects to specified interface.
        /// </summary>
        void Connect(bool setdefault = false, bool loadConfiguration = true);

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Wakes up the instrument.
        /// </summary>
        /// 
        void WakeUp(bool wait = true);
        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        void SetTime(DateTime dateTime);
        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <returns>DateTime.</returns>
        DateTime GetTime();

        /// <summary>
        /// Tags the specified comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="clk">The clK.</param>
        void Tag(string comment, int clk);
        /// <summary>
        /// Gets the name of the nick.
        /// </summary>
        /// <returns>System.String.</returns>
        string GetNickName();

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="instrumentConfig">The instrument configuration.</param>
        void SetConfiguration(T instrumentConfig);

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop(bool reloadConfig = false);

        /// <summary>
        /// Stops the measurement.
        /// </summary>
        void StopMeasurement();

        /// <summary>
        /// Gets the state of the instrument.
        /// </summary>
        /// <returns>InstrumentState.</returns>
        InstrumentState GetInstrumentState();

        /// <summary>
        /// Saves the defaults.
        /// </summary>
        void SaveDefaults();

        /// <summary>
        /// Erases the recorder.
        /// </summary>
        void EraseRecorder();

        /// <summary>
        /// Format the recorder.
        /// </summary>
        /// <param name="setdefault">Value to reset the factory defaults.</param>
        void FormatRecorder(bool setdefault = true);
        /// <summary>
        /// The offset is a plain double with no unit in the signature, so callers must agree on
        /// units.
        /// </summary>
        void SetPressureOffset(double pressureOffset);
        double GetPressureOffset();
        #endregion Public Methods
    }


}
