/*
 * Computes current QC flags profile by profile and stores them in three flag variables of the data
 * set: one per time step, one per cell and one per beam and cell. The constructor decides for each
 * variable whether rows are appended (new variable) or overwritten in place (existing variable).
 * Each call to Next reads one sensor record and one profile in step, runs CurrentQC on them and
 * writes one row to each QC variable. Reset rewinds both readers and the write positions.
 */
using System;
using Calsatra.NetCDF.CF;
using Calsatra.NetCDF.SDS.Compliance;
using Calsatra.Core.QC;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Common;

namespace Calsatra.NetCDF
{
    public class QCWriter
    {
        private readonly DataSet dataSet;
        private readonly ProfileDataReader profileReader;
        private readonly SensorDataReader sensorReader;
        private readonly QCParameters qcParameters;

        private readonly CurrentQC qcProcessor;
        private readonly bool appendQC;
        private readonly bool appendCellQC;
        private readonly bool appendBeamCellQC;

        /// <summary>
        /// Write positions for the overwrite path; only the first (time) element is ever advanced,
        /// so the beam and cell offsets stay 0.
        /// </summary>
        private readonly int[] qcBeamCellIndex = new int[3] { 0, 0, 0 };
        private readonly int[] qcCellIndex = new int[2] { 0, 0 };
        private readonly int[] qcIndex = new int[1] { 0 };


        /// <summary>Initializes a new instance of the <see cref="QCWriter"/> class.</summary>
        /// <param name="dataSet">The data set.</param>
        /// <param name="qcParameters">The qc parameters.</param>
        /// <param name="overwrite">If set to <c>true</c> old QC variables will be overwritten.</param>
        public QCWriter(DataSet dataSet, QCParameters qcParameters, bool overwrite = true)
        {
            this.dataSet = dataSet;
            this.qcParameters = qcParameters;

            this.sensorReader = new SensorDataReader(dataSet);
            this.profileReader = new ProfileDataReader(dataSet);

            this.qcProcessor = new CurrentQC(dataSet.GetConfig());

            // Each QC variable is appended to only when it does not exist yet; existing ones are
            // overwritten row by row.
            this.appendQC = !dataSet.Variables.Contains("qc");
            this.appendCellQC = !dataSet.Variables.Contains("qc_cell");
            this.appendBeamCellQC = !dataSet.Variables.Contains("qc_beam");

            // If any QC variable already exists and overwrite is false, construction fails before
            // anything is added.
            if( !appendQC || !appendCellQC || !appendBeamCellQC )
            {
                if(!overwrite)
                    throw new System.Data.ReadOnlyException("QC has already been added to the data file, overwrite is disabled.");
            }

            if (appendQC)
                dataSet.AddFlagVariable<UInt32[], CurrentQCFlags>("qc", "time");

            if (appendCellQC)
                dataSet.AddFlagVariable<UInt32[, ], CurrentQCFlags>("qc_cell", "time", "cell");

            if (appendBeamCellQC)
                dataSet.AddFlagVariable<UInt32[, , ], CurrentQCFlags>("qc_beam", "time", "beam", "cell");
        }

        public int Position
        {
            get
            {
                return profileReader.Position;
            }
        }

        public int Length
        {
            get
            {
                return profileReader.Length;
            }
        }
        
        /// <summary>
        /// Rewinds the time write positions together with both readers, so the next Next overwrites
        /// from the first row.
        /// </summary>
        public void Reset()
        {
            qcIndex[0] = 0;
            qcCellIndex[0] = 0;
            qcBeamCellIndex[0] = 0;

            sensorReader.Reset();
            profileReader.Reset();

        }

        public bool Next()
        {
            // Both readers are advanced before the null check, so they stay in step until either
            // one runs out.
            var sensor = sensorReader.Next();
            var profile = profileReader.Next();

            if (sensor == null || profile == null)
                return false;

            // The processor is reset before each profile so results from the previous profile do
            // not carry over.
            qcProcessor.Reset();
            qcProcessor.Calculate(sensor, profile, qcParameters);

            // New variables grow by one row per call; existing ones are written at the current
            // time index, with AddRank<UInt32>(0) applied to the cell and beam rows first.
            if (appendQC)
                dataSet.Variables["qc"].Append(new UInt32[] { qcProcessor.QC.QC });
            else
                dataSet.Variables["qc"].PutData(qcIndex, new UInt32[] { qcProcessor.QC.QC });

            if (appendCellQC)
                dataSet.Variables["qc_cell"].Append(qcProcessor.QC.CellQC);
            else
                dataSet.Variables["qc_cell"].PutData(qcCellIndex, qcProcessor.QC.CellQC.AddRank<UInt32>(0));

            if (appendBeamCellQC)
                dataSet.Variables["qc_beam"].Append(qcProcessor.QC.BeamQC);
            else
                dataSet.Variables["qc_beam"].PutData(qcBeamCellIndex, qcProcessor.QC.BeamQC.AddRank<UInt32>(0));

            // Advances the time index for the next row, used only by the overwrite path.
            qcIndex[0]++;
            qcCellIndex[0]++;
            qcBeamCellIndex[0]++;

            return true;
        }
    }
}
