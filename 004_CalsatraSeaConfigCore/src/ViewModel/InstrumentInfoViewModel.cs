/*
 * Holds display values for one connected instrument, mostly as text, for a property grid that
 * orders and labels rows from the PropertyOrder, DisplayName and Description attributes. The
 * constructor fills every value once from the instrument's configuration, deployment limits and
 * connection details. Each setter stores the value and raises PropertyChanged with the property's
 * name, so later changes made by callers refresh bound views. No setter compares against the old
 * value, so assigning the same value again still raises the event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.Misc;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Calsatra.Core.Common;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>
    ///     Instrument information view model.
    /// </summary>
    public class InstrumentInfoViewModel : INotifyPropertyChanged
    {
        #region Fields

        private string instrumentName;
        private string nickName;
        private string connection;
        private string serialNumber;
        private string frequency;
        private string firmwareversion;
        private string orientation;
        private string recorderspace;
        private string state;
        /// <summary>
        /// Connected is the only non-text value; Browsable(false) keeps it out of the grid, but it
        /// still raises PropertyChanged for bindings.
        /// </summary>
        private bool connected;
        private string sensors;

        /// <summary>
        /// Set to "OFF" by the constructor; nothing else in this class changes it, so any other
        /// value must come from a caller.
        /// </summary>
        private string fileRecording;
        #endregion

        #region properties

        /// <summary>
        ///     Instrument name.
        /// </summary>
        [PropertyOrder(1)]
        [Description("The instrument serial number.")]
        [DisplayName("Instrument name")]
        public string InstrumentName
        {
            get { return instrumentName; }
            set
            {
                instrumentName = value;
                // The name passed here must match the property name exactly, because bound views
                // look the property up by that name; renaming a property without updating its
                // string stops its updates without any error.
                OnPropertyChanged("InstrumentName");
            }
        }

        /// <summary>
        ///     User specified name.
        /// </summary>
        [PropertyOrder(2)]
        [Description("The user specified instrument name.")]
        [DisplayName("Nickname")]
        public string NickName
        {
            get { return nickName; }
            set
            {
                nickName = value;
                OnPropertyChanged("NickName");
            }
        }

        /// <summary>
        ///     Conenction property.
        /// </summary>
        [PropertyOrder(3)]
        [Description("The instrument IP address.")]
        public string Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                OnPropertyChanged("Connection");
            }
        }

        /// <summary>
        ///     Serial number property
        /// </summary>
        [PropertyOrder(4)]
        [Description("The instrument serial number.")]
        [DisplayName("Serial number")]
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        ///     Head frequency property
        /// </summary>
        [PropertyOrder(5)]
        [Description("The instrument head frequency.")]
        [DisplayName("Head frequency (kHz)")]
        public string Frequency
        {
            get { return frequency; }
            set
            {
                frequency = value;
                OnPropertyChanged("Frequency");
            }
        }
        
        /// <summary>
        ///     Firmware version number property
        /// </summary>
        [PropertyOrder(6)]
        [Description("The instrument firmware version.")]
        [DisplayName("Firmware version")]
        public string FirmwareVersion
        {
            get { return firmwareversion; }
            set
            {
                firmwareversion = value;
                OnPropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        ///     Orientation property
        /// </summary>
        [PropertyOrder(7)]
        [Description("The instrument orientation.")]
        public string Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>
        ///     Recorder space property
        /// </summary>
        [PropertyOrder(8)]
        [Description("The instrument recorder available and free space.")]
        [DisplayName("Recorder space")]
        public string RecorderSpace
        {
            get { return recorderspace; }
            set
            {
                recorderspace = value;
                OnPropertyChanged("RecorderSpace");
            }
        }

        /// <summary>
        ///     State property
        /// </summary>
        [PropertyOrder(9)]
        [Description("The instrument state.")]
        [DisplayName("Instrument state")]
        public string State
        {
            get { return state; }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        ///     Connected
        /// </summary>
        [PropertyOrder(10)]
        [Browsable(false)]
        [Description("The instrument state.")]
        public bool Connected
        {
            get { return connected; }
            set
            {
                connected = value;
                OnPropertyChanged("Connected");
            }
        }

        /// <summary>
        ///     Optional sensors.
        /// </summary>
        [PropertyOrder(11)]
        [Description("Optional sensors installed.")]
        [DisplayName("Optional sensors")]
        public string Sensors
        {
            get { return sensors; }
            set
            {
                sensors = value;
                OnPropertyChanged("Sensors");
            }
        }

        [PropertyOrder(12)]
        [Description("Online recording to file.")]
        [DisplayName("File recording")]
        public string FileRecording
        {
            get { return fileRecording; }
            set
            {
                fileRecording = value;
                OnPropertyChanged("FileRecording");
            }
        }

        #endregion

        #region constructors

        /// <summary>
        ///     Constructor for instrument information view model.
        /// </summary>
        public InstrumentInfoViewModel(IInstrument instrument)
        {
            // Every value is read through chained members of the instrument, so a null instrument
            // or a null configuration section throws here and no view model is created.
            InstrumentName = instrument.Configuration.BBPInfo.Id.InstrumentName;
            NickName = instrument.Configuration.SECConfiguration.HostName;
            // The orientation value's ToString text is used as the localization key, so the grid
            // shows localized text rather than the raw name.
            Orientation =
                LocalizationHelper.GetValue(instrument.Configuration.BBPInfo.Instrument.Orientation.ToString());
            // Formats free clusters first and total clusters second through
            // FileSizeFormatProvider's "fs" specifier, giving text of the form "free / total"; any
            // conversion from clusters to sizes is left to that provider.
            RecorderSpace = string.Format(new FileSizeFormatProvider(), "{0:fs} / {1:fs}",
                                          instrument.Configuration.RecorderState.FreeClusters,
                                          instrument.Configuration.RecorderState.TotalClusters);
            SerialNumber = instrument.Configuration.BBPInfo.Id.SerialNumber.ToString();
            // Joins the board firmware version with the hardware major and minor versions; for
            // example, values 2, 4 and 1 give "2.4_1".
            FirmwareVersion = string.Format("{0}.{1}_{2}",
                                            instrument.Configuration.BoardInfo.FwVersion,
                                            instrument.Configuration.BBPInfo.Hardware.FWVersion,
                                            instrument.Configuration.BBPInfo.Hardware.FWVersionMinor);
            // Serial connections show the port name, and network connections show the IP address
            // as text.
            if (instrument.IsSerialPort)
                Connection = instrument.SerialPort;
            else
                Connection = instrument.IP.ToString();
            // Construction always marks the instrument as connected; callers must update State and
            // Connected themselves if the connection changes.
            State = LocalizationHelper.GetValue("Connected");
            Connected = true;
            // Uses only the first plan limit, so an entry at index 0 must exist. Trim strips
            // parentheses only at the ends, and semicolons become slashes; for example,
            // "(1000;500)" becomes "1000/500 kHz".
            Frequency = instrument.DeploymentLimits.PlanLimits[0].Frequency.Trim(new[] {'(', ')'}).Replace(';', '/') + " kHz";
            // "AHRS" is shown as it stands, while the text for no sensors goes through
            // localization.
            Sensors = instrument.IsAhrsInstalled() ? "AHRS" : LocalizationHelper.GetValue("None");
            FileRecording = "OFF";
        }

        #endregion

        #region events

        /// <summary>
        ///     Out component interface event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Protected event handler.
        /// </summary>
        /// <param name="propertyName">name of the property changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so this check makes the notification do
            // nothing instead of throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
