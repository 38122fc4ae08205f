/*
 * Manages manual QC records for a dataset. Each record marks a time range whose rows in the
 * qc_level_sdu flag variable carry the ManualQC bit on all three levels. Init must run first: it
 * loads the record list stored under "manualQCComments", or saves a new empty one, and reads the
 * time coordinate used to turn times into row indices. Add and Remove change the flags, commit,
 * save the list, refresh chart annotations and rerun the data generator. The class also enumerates
 * the records for display.
 */
using Calsatra.Core.QC;
using Calsatra.NetCDF.CF;
using Calsatra.NetCDF.SDS.Compliance;
using Calsatra.SeaReport.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.SeaReport.Flow.Controls
{
    public class ManualQCAppCoordinator : IEnumerable<ManualQC>
    {
        private List<ManualQC> manualQCs;
        private DataSet dataset;
        private ChartDataSelector chartControl;
        private DateTime[] allTime;
        /// <summary>
        /// Number of QC levels (columns) read and written in each flag block.
        /// </summary>
        const int levelCount = 3;
        IDataGenerator dataGenerator;
        public ManualQCAppCoordinator(ChartDataSelector chartControl, IDataGenerator dg)
        {
            this.chartControl = chartControl;
            dataGenerator = dg;
        }

        public void Init(DataSet dataset)
        {
            this.dataset = dataset;
            allTime = dataset.GetCoordinateVariable<DateTime>("time").GetData();
            if (!dataset.ContainObject("manualQCComments"))
            {
                manualQCs = new List<ManualQC>();
                dataset.SaveObject("manualQCComments", manualQCs);
                return;
            }

            manualQCs = dataset.GetObject<List<ManualQC>>("manualQCComments");
        }

        public void Add(DateTime startTime, DateTime endTime, string comment)
        {
            if(!SelectionContainData(startTime , endTime))
            {
                throw new Exception("Selected area does not contain data");
            }

            int startIndex;
            int endIndex;
            GetStartEndIndexFromTime(startTime, endTime, out startIndex, out endIndex);

            int len = endIndex - startIndex + 1;

            // Reads a len-by-3 block starting at row startIndex; for startIndex 10 and endIndex
            // 14, len is 5 and rows 10 through 14 are read. Index j is the time row and i the
            // level.
            CurrentQCFlags[,] data = (CurrentQCFlags[,])dataset.GetFlagVariable<CurrentQCFlags>("qc_level_sdu").GetData(new int[2] { startIndex, 0 }, new int[2] { len, levelCount });
            for (int i = 0; i < levelCount; i++)
            {
                for (int j = 0; j < len; j++)
                {
                    // A row already flagged at any level aborts the add before PutData runs, so
                    // the stored flags stay unchanged.
                    if (data[j, i].HasFlag(CurrentQCFlags.ManualQC))
                    {
                        throw new Exception("Overlapping ManualQC Area");
                    }

                    data[j, i] |= CurrentQCFlags.ManualQC;
                }
            }

            dataset.GetFlagVariable<CurrentQCFlags>("qc_level_sdu").VarObj.PutData(new int[2] { startIndex, 0 }, data);
            dataset.Commit();

            manualQCs.Add(new ManualQC
            {
                Comment = comment,
                StartTime = startTime,
                EndTime = endTime,
                StartIndex = startIndex,
                EndIndex = endIndex
            });
            // The list is kept ordered by StartTime after each add.
            manualQCs = manualQCs.OrderBy(x => x.StartTime).ToList();

            dataset.SaveObject("manualQCComments", manualQCs);
            chartControl.ResetAndRefreshQCAnnotations();
            
            dataGenerator.Rerun();
        }

        /// <summary>
        /// Clears the ManualQC bit over the record's stored index range on every level, then
        /// removes the record from the list and saves the updated list.
        /// </summary>
        public void Remove(ManualQC qc)
        {
            int len = qc.EndIndex - qc.StartIndex + 1;

            CurrentQCFlags[,] data = (CurrentQCFlags[,])dataset.GetFlagVariable<CurrentQCFlags>("qc_level_sdu").GetData(new int[2] { qc.StartIndex, 0 }, new int[2] { len, levelCount });
            for (int i = 0; i < levelCount; i++)
            {
                for (int j = 0; j < len; j++)
                {
                    data[j, i] &= ~CurrentQCFlags.ManualQC;
                }
            }

            dataset.GetFlagVariable<CurrentQCFlags>("qc_level_sdu").VarObj.PutData(new int[2] { qc.StartIndex, 0 }, data);

            dataset.Commit();

            manualQCs.Remove(qc);
            dataset.SaveObject("manualQCComments", manualQCs);
            chartControl.ResetAndRefreshQCAnnotations();
            dataGenerator.Rerun();
        }

        public IEnumerator<ManualQC> GetEnumerator()
        {
            return manualQCs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return manualQCs.GetEnumerator();
        }


        void GetStartEndIndexFromTime(DateTime startTime, DateTime endTime, out int startIndex, out int endIndex)
        {
            // Start and end are looked up with different flags passed to FindIndex;
            // SelectionContainData treats a negative result as no match.
            startIndex = allTime.FindIndex(startTime, false);
            endIndex = allTime.FindIndex(endTime, true);
         }

        public bool SelectionContainData(DateTime startTime, DateTime endTime)
        {
            int startIndex, endIndex;
            GetStartEndIndexFromTime(startTime , endTime , out startIndex , out endIndex );
            // True only when both times resolve to indices and the end index is not before the
            // start index.
            if (startIndex >= 0 && endIndex >= 0 && endIndex >= startIndex) return true;
            return false;
        }

        internal bool HasOverlapping(DateTime startTime, DateTime endTime)
        {
            foreach(var item in manualQCs)
            {
                // Ranges count as inclusive: an item from 10:00 to 11:00 overlaps a selection
                // starting at 11:00, since neither test excludes it.
                if (!(item.StartTime > endTime || item.EndTime < startTime)) return true;
            }
            return false;
        }
    }
}
