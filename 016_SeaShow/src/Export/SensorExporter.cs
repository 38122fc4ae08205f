/*
 * Subscribes to the loader's sensor data and appends one fixed-width line per record to a single
 * sensor export file. Each line holds the timestamp, error and status bits, battery, sound speed,
 * attitude, pressure, temperature and two analog values.
 */
using System;
using log4net;
using Calsatra.DataModels.Pd;

namespace Calsatra.SeaShow.GUI.Export
{
    public class SensorExporter : BaseExporter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SensorExporter));

        private DataLoader loader;
        private readonly string fileName;

        public SensorExporter(DataLoader loader)
        {
            fileName = PathManager.Paths.SensorExportPath;

            this.loader = loader;

            loader.RegisterOnNewData<SensorData>(OnNewDataHandle);
        }

        public void OnNewDataHandle(object source, NewDataEventArg arg)
        {
            log.InfoFormat("Exporting sensor data to ASCII");

            SensorData sensorData = arg.Data as SensorData;
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

            // Error and status are printed as binary digits padded to eight; for example, status 5
            // gives "101" and then 00000101. Values up to 1023 fit in an int, but from 1024 the
            // digit string is too large and int.Parse throws. Missing analog values print as 0.
            var textData = string.Format(culture, 
                "{0:MM dd yyyy HH mm ss} {1:00000000} {2:00000000} {3,5:0.0} {4,6:0.0} {5,5:0.0} {6,5:0.0} {7,5:0.0} {8,7:0.000} {9,6:0.00} {10,5} {11,5}\r\n",
                sensorData.Timestamp,
                int.Parse(System.Convert.ToString((int)sensorData.Error.Value, 2)),
                int.Parse(System.Convert.ToString((int)sensorData.Status.Value, 2)),
                sensorData.Battery,
                sensorData.SoundSpeed,
                sensorData.Heading,
                sensorData.Pitch,
                sensorData.Roll,
                sensorData.Pressure,
                sensorData.Temperature ,
                (sensorData.Analog[0] ?? 0),
                (sensorData.Analog[1] ?? 0));

            Export(fileName, textData);
        }
    }
}
