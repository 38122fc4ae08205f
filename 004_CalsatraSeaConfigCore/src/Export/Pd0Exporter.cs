/*
 * Writes instrument records to a binary file as they arrive. The constructor creates the file.
 * AppendData caches the latest configuration, sensor and profile objects, splitting averaged or
 * burst records into their sensor and profile parts. Once both parts are held, it serializes them
 * with the cached configuration and a running ensemble number, then clears them. Flush closes the
 * stream and removes the file if nothing was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core.Export.Pd0;

namespace Calsatra.SeaConfig.Core.Export
{
    public class Pd0Exporter : IExporter
    {
        string fileName = null;
        System.IO.FileStream fs = null;
        object config = null;
        SensorData sd = null;
        ProfileData pd = null;
        protected Dictionary<Type, List<Object>> dataByType = new Dictionary<Type, List<Object>>();
        protected Dictionary<System.DateTime, List<Object>> dataByTim = new Dictionary<System.DateTime, List<object>>();
        AvgData avgData = null;
        BurstData burstData = null;
        /// <summary>
        /// Post-incremented per written ensemble, so the first gets 0 and the second 1.
        /// </summary>
        int ensembleCounter = 0;

        public Pd0Exporter(string fileName)
        {
            this.fileName = fileName;
            // FileMode.Create truncates an existing file, and FileShare.Read lets others read it
            // during writing.
            fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
        }

        public void SetConfig(object config)
        {
            this.config = config;
        }

        public void AppendData(object o)
        {
            if (!dataByType.ContainsKey(o.GetType()))
            {
                dataByType[o.GetType()] = new List<Object>();
            }

            TypeSwitch.Do(
                o,
                TypeSwitch.Case<IInstrumentConfiguration>(x => config = x),
                TypeSwitch.Case<BBPConfiguration>(x => config = x),
                TypeSwitch.Case<SensorData>(x => sd = x),
                TypeSwitch.Case<ProfileData>(x => pd = x),
                TypeSwitch.Case<AvgData>(x => avgData = x),
                TypeSwitch.Case<BurstData>(x => burstData = x)
            );

            // Averaged and burst records carry both halves, so one such record completes a pair by
            // itself.
            if (avgData != null)
            {
                sd = avgData.SensorData;
                pd = avgData.ProfileData;
                avgData = null;
            }

            if (burstData != null)
            {
                sd = burstData.SensorData;
                pd = burstData.ProfileData;
                burstData = null;
            }

            // A separate SensorData or ProfileData waits here for its partner, and a newer object
            // of the same kind replaces an unwritten one.
            if (sd != null && pd != null)
            {
                // The cast needs the cached config to be a BBPConfiguration or null.
                var data = Pd0Serializer.Serialize((BBPConfiguration)config, sd, pd, ensembleCounter++);
                fs.Write(data, 0, data.Length);

                sd = null;
                pd = null;
            }
        }

        public void Flush()
        {
            if (fs != null)
            {
                fs.Flush();
                fs.Close();
                // With fs null, a second Flush skips closing, and AppendData must not be called
                // afterwards.
                fs = null;
            }

            DeleteIfEmpty();
        }

        public void DeleteIfEmpty()
        {
            FileInfo fi = new FileInfo(fileName);
            // Only a zero-length file is deleted, so an exporter that never wrote a pair leaves no
            // file behind.
            if (fi.Exists && fi.Length == 0)
            {
                File.Delete(fileName);
            }
        }
    }
}
