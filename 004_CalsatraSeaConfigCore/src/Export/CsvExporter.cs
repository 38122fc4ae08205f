/*
 * Writes instrument records to a CSV file, one serialized ensemble per call that completes a
 * sensor and profile pair. The constructor opens the file at once, AppendData receives
 * configuration and data objects in any mix, and Flush closes the file and removes it if nothing
 * was written. Configuration sent through SetConfig or AppendData must arrive before the data it
 * applies to, because each row is serialized with whatever configuration is held at that moment.
 * SensorData and ProfileData may arrive separately; averaged and burst records carry both and are
 * unpacked in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calsatra.SeaConfig.Core.Export.Csv;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.Export
{
    public class CsvExporter : IExporter
    {
        #region Private Fields
        private String fileName;
        private StreamWriter writer;
        private object config;
        private Dictionary<Type, List<object>> dataByType = new Dictionary<Type, List<object>>();
        private Dictionary<DateTime, List<object>> dataByTim = new Dictionary<DateTime, List<object>>();

        private SensorData sd;
        private ProfileData pd;
        private AvgData avgData;
        private BurstData burstData;
        private int ensembleCounter = 0;
        #endregion

        #region Ctor
        /// <summary>
        /// Creating the StreamWriter here creates or overwrites the target file immediately, so an
        /// exporter that never receives a full pair still leaves an empty file until Flush deletes
        /// it.
        /// </summary>
        public CsvExporter(String fileName, string separator = ";")
        {
            Separator = separator;
            this.fileName = fileName;
            writer = new StreamWriter(fileName);
        }
        #endregion

        #region Public Methods
        public void SetConfig(object config)
        {
            this.config = config;
        }

        public void AppendData(Object o)
        {
            double[,] transformationMatrix = null;
            
            if(!dataByType.ContainsKey(o.GetType())) { dataByType[o.GetType()] = new List<object>(); }

            // Each recognised type is stored into its matching field, so a lone SensorData or
            // ProfileData is kept until its partner arrives in a later call.
            TypeSwitch.Do(o,
                TypeSwitch.Case<IInstrumentConfiguration>(x => { config = x; }),
                TypeSwitch.Case<BBPConfiguration>(x => { config = x; }),
                TypeSwitch.Case<SensorData>(x => { sd = x; }),
                TypeSwitch.Case<ProfileData>(x => { pd = x; }),
                TypeSwitch.Case<AvgData>(x => { avgData = x; }),
                TypeSwitch.Case<BurstData>(x => { burstData = x; })
            );

            // The averaged record is cleared after unpacking so it is not processed again on the
            // next call.
            if(avgData != null)
            {
                sd = avgData.SensorData;
                pd = avgData.ProfileData;
                avgData = null;
                try
                {
                    var bbpConfig = config as BBPConfiguration;
                    // The active configuration from the profile status indexes the averaged matrix
                    // table; if no BBP configuration or table is present, the matrix stays null
                    // and the row is still written.
                    if(bbpConfig?.AvgTransMatrices?[pd.Status.ActiveConfiguration] != null)
                    {
                        transformationMatrix = bbpConfig.AvgTransMatrices[pd.Status.ActiveConfiguration].Matrix;
                    }
                }
                catch(Exception ex)
                {
                    throw new ArgumentException("Transformation from BEAM to XYZ is missing in configuration", ex);
                }
            }

            if(burstData != null)
            {
                sd = burstData.SensorData;
                pd = burstData.ProfileData;
                burstData = null;
                try
                {
                    var bbpConfig = config as BBPConfiguration;
                    // The same lookup as for averaged data, but against the burst matrix table.
                    if(bbpConfig?.BurstTransMatrices?[pd.Status.ActiveConfiguration] != null)
                    {
                        transformationMatrix = bbpConfig.BurstTransMatrices[pd.Status.ActiveConfiguration].Matrix;
                    }
                }
                catch(Exception ex)
                {
                    throw new ArgumentException("Transformation from BEAM to XYZ is missing in configuration", ex);
                }
            }
            
            if (sd != null && pd != null)
            {
                // ensembleCounter is post-incremented, so the first row gets 0, the next 1, and so
                // on.
                var str = CsvSerializer.Serialize((BBPConfiguration)config, sd, pd, CoordSystem, transformationMatrix, ensembleCounter++);
                // The serializer output uses ';', which is replaced only when another separator
                // was requested; with "," a fragment "1;2" becomes "1,2".
                writer.Write(Separator != ";" ? str.Replace(";", Separator) : str);
                // Clearing both halves makes the next row wait for a fresh pair.
                sd = null;
                pd = null;
            }
        }

        public CoordinateSystem CoordSystem { get; set; }

        /// <summary>
        /// Calling this a second time skips the closed writer and only re-checks the file.
        /// </summary>
        public void Flush()
        {
            if(writer != null)
            {
                writer.Flush();
                writer.Close();
                writer = null;
            }

            DeleteIfEmpty();
        }

        public void DeleteIfEmpty()
        {
            FileInfo fileInfo = new FileInfo(fileName);
            if(fileInfo.Exists)
            {
                if(fileInfo.Length == 0)
                {
                    File.Delete(fileName);
                }
            }
        }

        public string Separator { get; set; }

        #endregion

    }
}
