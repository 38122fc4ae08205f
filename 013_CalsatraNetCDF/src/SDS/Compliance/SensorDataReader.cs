using Calsatra.Core.Data.Pd.Models;
using Calsatra.NetCDF.CF;
using System;
using System.Collections.Generic;

namespace Calsatra.NetCDF.SDS.Compliance
{
    /// <summary>
    /// This class is used to read sensor data from a SDS dataset object.
    /// You can read entries in the file by calling the various methods, or you can iterate
    /// though the file using <see cref="Reset"/> and <see cref="Next"/>.
    /// You should not mix the 2 ways of reading, as the are not related.
    /// </summary>
    public class SensorDataReader
    {
        #region Fields

        private DataSet dataSet;

        private EnumerableVariable<DateTime> timeEnum;
        private EnumerableVariable<double> pressureEnum;
        private EnumerableVariable<double> temperatureEnum;
        private EnumerableVariable<double> pitchEnum;
        private EnumerableVariable<double> rollEnum;
        private EnumerableVariable<double> headingEnum;
        private EnumerableVariable<double> soundSpeedEnum;
        private EnumerableVariable<double> batteryEnum;
        /// <summary>
        /// Status is read as int and error as ushort, and both are cast to their flag enums when a
        /// record is built.
        /// </summary>
        private EnumerableVariable<int> statusEnum;
        private EnumerableVariable<ushort> errorEnum;

        // Enumerators to keep track of read position.
        private IEnumerator<DateTime> timeIter;
        private IEnumerator<double> pressureIter;
        private IEnumerator<double> temperatureIter;
        private IEnumerator<double> pitchIter;
        private IEnumerator<double> rollIter;
        private IEnumerator<double> headingIter;
        private IEnumerator<double> soundSpeedIter;
        private IEnumerator<double> batteryIter;
        private IEnumerator<int> statusIter;
        private IEnumerator<ushort> errorIter;

        /// <summary>
        /// Array describing indexes for access. We access by time, so we only need one dimension.
        /// </summary>
        private int[] index = new int[1];
        /// <summary>
        /// The number of elements to read. We only read one at a time, so that is one dimension of size 1.
        /// </summary>
        private int[] count = new int[1];

        #endregion

        /// <summary>
        /// Initializes a new instance of this class with the specified <see cref="DataSet"/>
        /// </summary>
        /// <param name="dataSet">The <see cref="DataSet"/> to read from.</param>
        public SensorDataReader(DataSet dataSet)
        {
            // Save local reference to dataset.
            this.dataSet = dataSet;

            // Init access arrays.
            index[0] = 0;
            // Each read is one element along time.
            count[0] = 1;

            // Setup the sources.
            SetupSources();
        }


        /// <summary>
        /// Every variable is optional. An absent one leaves its enumerable and iterator null, and
        /// that field of SensorData stays unset.
        /// </summary>
        private void SetupSources()
        {
            // Get enumerable variables.
            if (dataSet.Variables.Contains("time"))
                timeEnum = new EnumerableVariable<DateTime>(dataSet.Variables["time"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("pressure"))
                pressureEnum = new EnumerableVariable<double>(dataSet.Variables["pressure"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("temperature"))
                temperatureEnum = new EnumerableVariable<double>(dataSet.Variables["temperature"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("pitch"))
                pitchEnum = new EnumerableVariable<double>(dataSet.Variables["pitch"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("roll"))
                rollEnum = new EnumerableVariable<double>(dataSet.Variables["roll"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("heading"))
                headingEnum = new EnumerableVariable<double>(dataSet.Variables["heading"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("sound_speed"))
                soundSpeedEnum = new EnumerableVariable<double>(dataSet.Variables["sound_speed"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("battery"))
                batteryEnum = new EnumerableVariable<double>(dataSet.Variables["battery"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("status"))
                statusEnum = new EnumerableVariable<int>(dataSet.Variables["status"], new int[1], new int[] { 1 }, 0);
            if (dataSet.Variables.Contains("error"))
                errorEnum = new EnumerableVariable<ushort>(dataSet.Variables["error"], new int[1], new int[] { 1 }, 0);

            // Reset creates the iterators that Next depends on.
            Reset();
        }

        /// <summary>
        /// Gets a range of dataset entries as <see cref="SensorData"/> objects.
        /// </summary>
        /// <param name="offset">The position to start reading from.</param>
        /// <param name="count">The number of entries to read.</param>
        public SensorData[] GetData(int offset, int count)
        {
            var records = new SensorData[count];

            // Reset and then skip offset records with Next, so the cost grows with offset and the
            // previous read position is lost.
            Reset();
            for (int i = 0; i < offset; i++)
                Next();

            for (int i = 0; i < count; i++)
            {
                // Entries past the end of the file stay null because Next returns null there.
                records[i] = Next();
            }
            return records;
        }
        /// <summary>
        /// Resets this instance to the beginning position
        /// </summary>
        public void Reset()
        {
            // Iterators are recreated only for variables that exist.
            index[0] = 0;

            if (timeEnum != null)
                timeIter = timeEnum.GetEnumerator();
            if (pressureEnum != null)
                pressureIter = pressureEnum.GetEnumerator();
            if (temperatureEnum != null)
                temperatureIter = temperatureEnum.GetEnumerator();
            if (pitchEnum != null)
                pitchIter = pitchEnum.GetEnumerator();
            if (rollEnum != null)
                rollIter = rollEnum.GetEnumerator();
            if (headingEnum != null)
                headingIter = headingEnum.GetEnumerator();
            if (soundSpeedEnum != null)
                soundSpeedIter = soundSpeedEnum.GetEnumerator();
            if (batteryEnum != null)
                batteryIter = batteryEnum.GetEnumerator();
            if (statusEnum != null)
                statusIter = statusEnum.GetEnumerator();
            if (errorEnum != null)
                errorIter = errorEnum.GetEnumerator();
        }

        /// <summary>
        /// Gets the next entry of data as a <see cref="SensorData"/> object
        /// </summary>
        public SensorData Next()
        {
            // The end is decided by the time dimension alone. The other variables are assumed to
            // have at least as many rows.
            if (index[0] >= dataSet.Variables["time"].GetShape()[0])
                return null;

            var res = new SensorData();
            // Each present iterator advances exactly once per record, which keeps all variables
            // aligned by row. Skipping one would shift its values onto later timestamps.
            if (timeIter != null)
            {
                timeIter.MoveNext();
                res.Timestamp=timeIter.Current;
            }

            if (pressureIter != null)
            {
                pressureIter.MoveNext();
                res.Pressure = pressureIter.Current;
            }

            if (temperatureIter != null)
            {
                temperatureIter.MoveNext();
                res.Temperature = temperatureIter.Current;
            }

            if (pitchIter != null)
            {
                pitchIter.MoveNext();
                res.Pitch = pitchIter.Current;
            }

            if (rollIter != null)
            {
                rollIter.MoveNext();
                res.Roll = rollIter.Current;
            }

            if (headingIter != null)
            {
                headingIter.MoveNext();
                res.Heading = headingIter.Current;
            }

            if (soundSpeedIter != null)
            {
                soundSpeedIter.MoveNext();
                res.SoundSpeed = soundSpeedIter.Current;
            }

            if (batteryIter != null)
            {
                batteryIter.MoveNext();
                res.Battery = batteryIter.Current;
            }

            if (statusIter != null)
            {
                statusIter.MoveNext();
                // The raw int is reinterpreted as status flag bits with no range check.
                res.Status = (PdStatusBits)statusIter.Current;
            }

            if (errorIter != null)
            {
                errorIter.MoveNext();
                res.Error = (PdErrors)errorIter.Current;
            }

            // The position advances only after a full record has been built.
            index[0]++;

            return res;
        }
    }
}
