/*
 * Holds one snapshot of instrument readings for display and raises INotifyPropertyChanged whenever
 * any property is assigned. Every setter stores the value without comparing it to the old one,
 * then calls OnPropertyChanged with a literal name. The three PopulateFrom overloads each fill a
 * separate group of properties: general sensor readings, altimeter readings from profile data, and
 * an echo sounder amplitude sum. Together they can build up one combined view. The Xceed
 * PropertyGrid attributes set the display order and labels of the readings.
 */
using Calsatra.Core.Data.Models;
using Calsatra.SeaConfig.Core.Misc;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    public class SensorDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared backing field for both Date and DateTime, so setting either one changes both
        /// values, but only the setter's own name is raised; the PopulateFrom overloads assign both
        /// properties so that each raises its own notification.
        /// </summary>
        private DateTime? dateTime;
        private uint? ensembleCounter;
        private float? temperature;
        private float? pressure;
        private float? pitch;
        private float? roll;
        private float? heading;
        /// <summary>
        /// Holds the array reference passed to the setter, so later writes to the source array show
        /// here too.
        /// </summary>
        private float[] magnetometer;
        private float[] accelerometer;
        private float? battery;
        private float? soundSpeed;
        private float? altimeterDistanceLE;
        private ushort? altimeterQualityLE;
        private float? altimeterDistanceAST;
        private ushort? altimeterQualityAST;
        private float? altimeterPressure;
        /// <summary>
        /// Stays null until the echo sounder overload of PopulateFrom receives a non-null sum.
        /// </summary>
        private float? echoSounderAmpSum = null;
        private string echoSounderAmpSumText = "";
        /// <summary>
        /// Only the profile overload of PopulateFrom sets this, always to true, and nothing here
        /// resets it.
        /// </summary>
        private bool hasAltimeter = false;
        /// <summary>
        /// Set to true only when the echo sounder overload of PopulateFrom receives a non-null sum.
        /// </summary>
        private bool isEchoSounderCalibration = false;

        /// <summary>
        /// Date and DateTime expose the same value under two labels and orders (1 and 2), and both
        /// are marked browsable.
        /// </summary>
        [PropertyOrder(1)]
        [DisplayName("Date")]
        [Browsable(true)]
        public DateTime? Date
        {
            get { return dateTime; }
            set
            {
                dateTime = value;
                OnPropertyChanged("Date");
            }
        }

        [PropertyOrder(2)]
        [DisplayName("Time")]
        [Browsable(true)]
        public DateTime? DateTime
        {
            get { return dateTime; }
            set
            {
                dateTime = value;
                OnPropertyChanged("DateTime");
            }
        }

        [PropertyOrder(3)]
        [Browsable(true)]
        [DisplayName("Ensemble counter")]
        public uint? EnsembleCounter
        {
            get { return ensembleCounter; }
            set
            {
                ensembleCounter = value;
                OnPropertyChanged("EnsembleCounter");
            }
        }

        [PropertyOrder(4)]
        [DisplayName("Temperature (deg)")]
        public float? Temperature
        {
            get { return temperature; }
            set
            {
                temperature = value;
                OnPropertyChanged("Temperature");
            }
        }

        [PropertyOrder(5)]
        [DisplayName("Pressure (dBar)")]
        public float? Pressure
        {
            get { return pressure; }
            set
            {
                pressure = value;
                OnPropertyChanged("Pressure");
            }
        }

        [PropertyOrder(6)]
        [DisplayName("Pitch (deg)")]
        public float? Pitch
        {
            get { return pitch; }
            set
            {
                pitch = value;
                OnPropertyChanged("Pitch");
            }
        }

        [PropertyOrder(7)]
        [DisplayName("Roll (deg)")]
        public float? Roll
        {
            get { return roll; }
            set
            {
                roll = value;
                OnPropertyChanged("Roll");
            }
        }

        [PropertyOrder(8)]
        [DisplayName("Heading (deg)")]
        public float? Heading
        {
            get { return heading; }
            set
            {
                heading = value;
                OnPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// Unlike the scalar readings, the two array properties carry no DisplayName attribute.
        /// </summary>
        [PropertyOrder(9)]
        public float[] Magnetometer
        {
            get { return magnetometer; }
            set
            {
                magnetometer = value;
                OnPropertyChanged("Magnetometer");
            }
        }

        [PropertyOrder(10)]
        public float[] Accelerometer
        {
            get { return accelerometer; }
            set
            {
                accelerometer = value;
                OnPropertyChanged("Accelerometer");
            }
        }

        [PropertyOrder(11)]
        [DisplayName("Battery (V)")]
        public float? Battery
        {
            get { return battery; }
            set
            {
                battery = value;
                OnPropertyChanged("Battery");
            }
        }

        [PropertyOrder(12)]
        [DisplayName("SoundSpeed (m/s)")]
        public float? SoundSpeed
        {
            get { return soundSpeed; }
            set
            {
                soundSpeed = value;
                OnPropertyChanged("SoundSpeed");
            }
        }

        [PropertyOrder(13)]
        [DisplayName("Altimeter LE (m)")]
        public float? AltimeterDistanceLE
        {
            get { return altimeterDistanceLE; }
            set
            {
                altimeterDistanceLE = value;
                OnPropertyChanged("AltimeterDistanceLE");
            }
        }

        [PropertyOrder(14)]
        [DisplayName("Altimeter Quality LE")]
        public ushort? AltimeterQualityLE
        {
            get { return altimeterQualityLE; }
            set
            {
                altimeterQualityLE = value;
                OnPropertyChanged("AltimeterQualityLE");
            }
        }

        [PropertyOrder(15)]
        [DisplayName("Altimeter AST (m)")]
        public float? AltimeterDistanceAST
        {
            get { return altimeterDistanceAST; }
            set
            {
                altimeterDistanceAST = value;
                OnPropertyChanged("AltimeterDistanceAST");
            }
        }

        [PropertyOrder(16)]
        [DisplayName("Altimeter Quality AST")]
        public ushort? AltimeterQualityAST
        {
            get { return altimeterQualityAST; }
            set
            {
                altimeterQualityAST = value;
                OnPropertyChanged("AltimeterQualityAST");
            }
        }

        [PropertyOrder(17)]
        [DisplayName("Altimeter Pressure (dbar)")]
        public float? AltimeterPressure
        {
            get { return altimeterPressure; }
            set
            {
                altimeterPressure = value;
                OnPropertyChanged("AltimeterPressure");
            }
        }

        [PropertyOrder(18)]
        [DisplayName("EchoSounder Amp Sum (dB)")]
        public float? EchoSounderAmpSum
        {
            get { return echoSounderAmpSum; }
            set
            {
                echoSounderAmpSum = value;
                OnPropertyChanged("EchoSounderAmpSum");
            }
        }

        /// <summary>
        /// HasAltimeter, IsEchoSounderCalibration and EchoSounderAmpSumText carry no order or
        /// display attributes; they are state flags and a label that PopulateFrom sets alongside
        /// the readings.
        /// </summary>
        public bool HasAltimeter
        {
            get { return hasAltimeter; }
            set
            {
                hasAltimeter = value;
                OnPropertyChanged("HasAltimeter");
            }
        }

        public bool IsEchoSounderCalibration
        {
            get { return isEchoSounderCalibration; }
            set
            {
                isEchoSounderCalibration = value;
                OnPropertyChanged("IsEchoSounderCalibration");
            }
        }

        public string EchoSounderAmpSumText
        {
            get { return echoSounderAmpSumText; }
            set
            {
                echoSounderAmpSumText = value;
                OnPropertyChanged("EchoSounderAmpSumText");
            }
        }

        /// <summary>
        /// Copies every scalar reading unconditionally, so a null in the source replaces an earlier
        /// value with null. Each assignment raises its own PropertyChanged event. A null sensorData
        /// throws on the first member access.
        /// </summary>
        public void PopulateFrom(SensorData sensorData)
        {
            Date = sensorData.Timestamp;
            DateTime = sensorData.Timestamp;
            EnsembleCounter = sensorData.EnsembleCounter;
            Temperature = sensorData.Temperature;
            SoundSpeed = sensorData.SoundSpeed;
            Pressure = sensorData.Pressure;
            Battery = sensorData.Battery;
            Pitch = sensorData.Pitch;
            Roll = sensorData.Roll;
            Heading = sensorData.Heading;
            // The array properties are only replaced when the source container exists, so a
            // reading without flux or acceleration data keeps the previous arrays.
            if (sensorData.MagneticFlux != null)
            {
                Magnetometer = sensorData.MagneticFlux.Data;
            }
            if (sensorData.Acceleration != null)
            {
                Accelerometer = sensorData.Acceleration.Data;
            }
        }

        /// <summary>
        /// Does nothing unless the LE altimeter distance is present. When it is present, it also
        /// overwrites the timestamp and ensemble counter, so the shown time is whichever overload
        /// ran last. The other altimeter fields are copied even when they are null.
        /// </summary>
        public void PopulateFrom(ProfileData profileData)
        {
            if (profileData.AltimeterDistanceLE != null)
            {
                Date = profileData.Timestamp;
                DateTime = profileData.Timestamp;
                EnsembleCounter = profileData.EnsembleCounter;
                AltimeterDistanceLE = profileData.AltimeterDistanceLE;
                AltimeterQualityLE = profileData.AltimeterQualityLE;
                AltimeterDistanceAST = profileData.AltimeterDistanceAST;
                AltimeterQualityAST = profileData.AltimeterQualityAST;
                AltimeterPressure = profileData.AltimeterPressure;
                HasAltimeter = true;
            }
        }

        /// <summary>
        /// The cell range is used only in the label. For example, firstCell 3 and lastCell 10 give
        /// the localized "OnlineDataControl.AmpSum" text followed by " 3-10 (dB)". A null sum
        /// leaves the value, the flag and the text all unchanged.
        /// </summary>
        public void PopulateFrom(float? echoSounderAmpSum, int firstCell, int lastCell)
        {
            if (echoSounderAmpSum != null)
            {
                EchoSounderAmpSum = echoSounderAmpSum;
                IsEchoSounderCalibration = true;
                EchoSounderAmpSumText = LocalizationHelper.GetValue("OnlineDataControl.AmpSum")
                    + " " + firstCell.ToString() + "-" + lastCell.ToString() + " (dB)";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings match on the string passed here, so renaming a property without also changing
        /// its literal stops that property's display from refreshing. When there are no subscribers
        /// the event is null, and the check skips raising it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
