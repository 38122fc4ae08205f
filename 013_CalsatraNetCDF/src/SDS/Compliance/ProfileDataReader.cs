using Calsatra.Core.Data;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Common;
using Calsatra.NetCDF.CF;
using System;
using System.Collections.Generic;
using Calsatra.Core.Data.Models;
using ProfileData = Calsatra.Core.Data.Pd.Models.ProfileData;

namespace Calsatra.NetCDF.SDS.Compliance
{
    /// <summary>
    /// This class is used to read profile data from a SDS dataset object.
    /// You can read entries in the file by calling the various methods, or you can iterate
    /// though the file using <see cref="Reset"/> and <see cref="Next"/>.
    /// You should not mix the 2 ways of reading, as the enumerables are not related.
    /// </summary>
    public class ProfileDataReader 
    {
        #region Fields

        /// <summary>
        /// The dataset is read lazily through enumerable variables, so every read goes back to it.
        /// </summary>
        private DataSet dataSet;

        private int length;

        private EnumerableVariable<DateTime> timeEnum;
        private EnumerableVariable<double[,]> velEnum;
        private EnumerableVariable<byte[,]> ampEnum;
        private EnumerableVariable<byte[,]> corrEnum;

        // Enumerators to keep track of read position.
        private IEnumerator<DateTime> timeIter;
        private IEnumerator<double[,]> velIter;
        private IEnumerator<byte[,]> ampIter;
        private IEnumerator<byte[,]> corrIter;

        /// <summary>
        /// The position in the enumerable.
        /// </summary>
        public int Position
        {
            get { return index[0]; }
        }

        /// <summary>
        /// The length of the file in profiles.
        /// </summary>
        public int Length
        {
            get { return length; }
        }
        /// <summary>
        /// Array describing indexes for access. We access by time, so we only need one dimension.
        /// </summary>
        private int[] index = new int[3];
        /// <summary>
        /// The number of elements to read. We only read one at a time, so that is one dimension of size 1.
        /// </summary>
        private int[] timeCount = new int[1];
        /// <summary>
        /// The number of elements to read for data with more than 1 dimension.
        /// </summary>
        private int[] timeIndex = new int[1];
        private int[] ampCount = new int[3];
        private int[] corrCount = new int[3];
        private int[] velCount = new int[3];

        #endregion


        /// <summary>
        /// Initializes a new instance of this class with the specified <see cref="DataSet"/>
        /// </summary>
        /// <param name="dataSet">The <see cref="DataSet"/> to read from.</param>
        public ProfileDataReader(DataSet dataSet)
        {
            // Save local reference to dataset.
            this.dataSet = dataSet;

            // Init access arrays.
            index[0] = 0;

            // Shapes are copied from the variables, and then the time dimension is set to 1 so
            // that a read covers a single profile.
            timeCount = dataSet.Variables["time"].GetShape();
            timeCount[0] = 1;
            // Only the time slot of timeIndex is used as a position, and it is kept in step with
            // index[0].
            timeIndex = dataSet.Variables["time"].GetShape();
            timeIndex[0] = 0;
            ampCount = dataSet.Variables["amplitude"].GetShape();
            ampCount[0] = 1;

            // Correlation is optional. When it is absent, corrCount keeps its default of three
            // zeros and no correlation iterator is created.
            if (dataSet.Variables.Contains("correlation"))
            {
                corrCount = dataSet.Variables["correlation"].GetShape();
                corrCount[0] = 1;
            }

            // Get enumerable variables.
            if (dataSet.Variables.Contains("time"))
                timeEnum = new EnumerableVariable<DateTime>(dataSet.Variables["time"], new int[1], new int[] { 1 }, 0);

            // The length in profiles is the size of the first (time) dimension.
            length = dataSet.Variables["time"].GetShape()[0];

            // The velocity variable is chosen by the configured coordinate system. SDU throws
            // NotImplementedException.
            switch (dataSet.GetConfig().CoordinateSystem)
            {
                case Core.Data.Models.CoordinateSystem.BEAM:
                    velCount = dataSet.Variables["velocity_beams"].GetShape();
                    // The origin is all zeros and each step yields one time slice that holds the
                    // full second and third dimensions.
                    velEnum = new EnumerableVariable<double[,]>(dataSet.Variables["velocity_beams"], new int[3], new int[] { 1, velCount[1], velCount[2] }, 0);
                    break;
                case Core.Data.Models.CoordinateSystem.XYZ:
                    velCount = dataSet.Variables["velocity_xyz"].GetShape();
                    velEnum = new EnumerableVariable<double[,]>(dataSet.Variables["velocity_xyz"], new int[3], new int[] { 1, velCount[1], velCount[2] }, 0);
                    break;
                case Core.Data.Models.CoordinateSystem.ENU:
                    velCount = dataSet.Variables["velocity_enu"].GetShape();
                    velEnum = new EnumerableVariable<double[,]>(dataSet.Variables["velocity_enu"], new int[3], new int[] { 1, velCount[1], velCount[2] }, 0);
                    break;
                case Core.Data.Models.CoordinateSystem.SDU:
                    throw new NotImplementedException();
            }

            if (dataSet.Variables.Contains("amplitude"))
                ampEnum = new EnumerableVariable<byte[,]>(dataSet.Variables["amplitude"], new int[3], new int[] { 1, velCount[1], velCount[2] }, 0);
            if (dataSet.Variables.Contains("correlation"))
                corrEnum = new EnumerableVariable<byte[,]>(dataSet.Variables["correlation"], new int[3], new int[] { 1, velCount[1], velCount[2] }, 0);

            // This is set only after the enumerables are built, because they needed dimensions 1
            // and 2 of the full shape.
            velCount[0] = 1;

            // Reset creates the iterators that Next depends on.
            Reset();
        }

        /// <summary>
        /// Gets a range of dataset entries as <see cref="ProfileData"/> objects.
        /// </summary>
        /// <param name="offset">The position to start reading from.</param>
        /// <param name="count">The number of entries to read.</param>
        public ProfileData[] GetData(int offset, int count)
        {
            var profiles = new ProfileData[count];

            // Reset and then skip forward by calling Next, so the cost grows with offset and any
            // earlier read position is lost.
            Reset();
            for (int i = 0; i < offset; i++)
            {
                Next();
            }

            // This forces the position to offset even when the file ended during skipping. Later
            // reads then return null.
            index[0] = offset;
            timeIndex[0] = offset;

            for (int i = 0; i < count; i++)
            {
                // Entries past the end of the file stay null because Next returns null there.
                profiles[i] = Next();
            }
            return profiles;
        }

        /// <summary>
        /// Resets this instance to the beginning position
        /// </summary>
        public void Reset()
        {
            index[0] = 0;
            timeIndex[0] = 0;

            // Length is refreshed on every reset so that it follows rows appended since
            // construction.
            length = dataSet.Variables["time"].GetShape()[0];

            timeIter = timeEnum.GetEnumerator();
            velIter = velEnum.GetEnumerator();
            ampIter = ampEnum.GetEnumerator();
            if (corrEnum != null)
                corrIter = corrEnum.GetEnumerator();
        }

        /// <summary>
        /// Gets the next entry of data as a <see cref="ProfileData"/> object
        /// </summary>
        public ProfileData Next()
        {
            // The end check reads the current time shape on every call rather than the cached
            // length.
            if (index[0] >= dataSet.Variables["time"].GetShape()[0])
                return null;

            var res = new ProfileData();

            // The result of MoveNext is not checked, and the bound check above is what keeps reads
            // within the time dimension.
            timeIter.MoveNext();
            res.Timestamp = timeIter.Current;
            res.NCells = dataSet.GetConfig().NCells;
            res.NBeams = dataSet.GetConfig().NBeams;
            res.ZeroCell = dataSet.GetConfig().IsZCell;

            if (ampIter != null)
            {
                ampIter.MoveNext();
                res.Amplitude = ampIter.Current.Flatten<byte>();
            }
            if (corrIter != null)
            {
                corrIter.MoveNext();
                res.Correlation = corrIter.Current.Flatten<byte>();
            }
            velIter.MoveNext();
            res.Velocity = velIter.Current.Flatten<double>();
            // This records which coordinate system the stored velocities are in.
            switch (dataSet.GetConfig().CoordinateSystem)
            {
                case Core.Data.Models.CoordinateSystem.BEAM:
                    res.OriginalCoordinateSystem = Core.Data.Models.CoordinateSystem.BEAM;
                    break;
                case Core.Data.Models.CoordinateSystem.XYZ:
                    res.OriginalCoordinateSystem =Core.Data.Models.CoordinateSystem.XYZ;
                    break;
                case Core.Data.Models.CoordinateSystem.ENU:
                    res.OriginalCoordinateSystem = Core.Data.Models.CoordinateSystem.ENU;
                    break;
                case Core.Data.Models.CoordinateSystem.SDU:
                    throw new NotImplementedException();
            }

            // Both positions advance together, and Position reports index[0].
            index[0]++;
            timeIndex[0]++;
            return res;
        }
    }
}
