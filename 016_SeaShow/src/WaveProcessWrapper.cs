/*
 * Collects one wave burst and hands it to an external program. AddData takes a header and then
 * data chunks, and returns true once the chunk count reaches the configured sample count.
 * WriteBuffer then writes the configuration blocks, the header and the chunks to a temporary file
 * beside the destination, and clears the burst. ExecuteProcess runs the program on the temporary
 * file and the destination. Calls must follow this order: AddData until true, then WriteBuffer,
 * then ExecuteProcess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Calsatra.Common;
using Calsatra.DataModels.Pd;
using PdConfig = Calsatra.Core.Data.Pd.Models.PdConfig;
using log4net;

namespace Calsatra.SeaShow.GUI {
    public class WaveProcessWrapper {

        private readonly string tempFile;
        private readonly string destinationFile;
        private readonly string execFile;
        private readonly PdConfig instrumentConfig;

        /// <summary>
        /// Static, so ExecuteProcess calls are serialized across all instances.
        /// </summary>
        private static readonly object accessLock = new object();

        private readonly List<byte[]> dataList = new List<byte[]>();                  //Each item is one wave data chunk.
        private byte[] waveHeader;                                                    //Store complete waveHeader packet.

        private static readonly ILog log = LogManager.GetLogger(typeof(WaveProcessWrapper));

        public WaveProcessWrapper(string exec, string destinationFile, PdConfig instrumentConfig) {

            this.destinationFile = destinationFile;

            execFile = exec;

            // For example, a destination of waves.wad gives a temporary file waves.tmp in the same
            // folder.
            tempFile = Path.ChangeExtension(destinationFile, ".tmp");

            this.instrumentConfig = instrumentConfig;

            // Removes a leftover temporary file; File.Delete does not throw when the file is
            // absent.
            File.Delete(tempFile);
        }

        public bool HasHeader {
            get {
                return (waveHeader != null);
            }
        }

        public int Samples {
            get {
                return dataList.Count;
            }
        }

        public bool AddData(int chunkId, byte[] data) {
            switch ((PdDataTypes)(byte)chunkId) {
                case PdDataTypes.WaveHeader:
                    // A new header discards any chunks collected so far and starts a new burst.
                    dataList.Clear();
                    waveHeader = data;
                    break;

                case PdDataTypes.WaveData:
                    dataList.Add(data);
                    break;

                case (PdDataTypes.WaveDataSparse):
                    dataList.Add(data);
                    break;

            }

            // True only when the count equals the configured samples; with 3 expected, the third
            // chunk after a header returns true. Chunk ids outside the three cases are ignored.
            if (waveHeader != null && dataList.Count == instrumentConfig.GetWaveSamples()) {
                return true;
            }

            return false;
        }

        public void WriteBuffer() {

            // The header must be present, so this is called after AddData returns true.
            using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.Read)) {

                byte[] hardwareConfig = instrumentConfig.GetHardwareConfig();
                byte[] headConfig = instrumentConfig.GetHeadConfig();
                byte[] userConfig = instrumentConfig.GetUserConfig();

                fs.Write(hardwareConfig, 0, hardwareConfig.Length);             //Write all config data; hardware, head and user near beginning of file, just how the instrument normally stores it on disk.
                fs.Write(headConfig, 0, headConfig.Length);
                fs.Write(userConfig, 0, userConfig.Length);
                fs.Write(waveHeader, 0, waveHeader.Length);                     //Write the wave header

                foreach (byte[] b in dataList) {                                //Finally write all wave data to the file.
                    fs.Write(b, 0, b.Length);
                }
            }

            // Clearing the state here lets the next header start an empty burst.
            dataList.Clear();
            waveHeader = null;
        }

        public bool ExecuteProcess() {
            lock (accessLock) {

                try {
                    log.Debug("Wave processing started.");

                    //Create the process and start it on the given file.
                    ProcessStartInfo pinfo = new ProcessStartInfo();
                    Process proc = new Process();

                    proc.StartInfo.FileName = Path.GetFullPath(execFile);
                    proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(execFile);
                    // The program gets the full temporary and destination paths, quoted so that
                    // paths with spaces survive, plus the -append flag.
                    proc.StartInfo.Arguments = string.Format("\"{0}\" \"{1}\" -append", Path.GetFullPath(tempFile), Path.GetFullPath(destinationFile));
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.ErrorDialog = false;
                    proc.Start();
                    // Reading both redirected streams asynchronously drains them so the child is
                    // not held up by full pipes; the lines are not kept.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();

                    // Returns false if the program is still running after 10 seconds; it is not
                    // stopped here.
                    return proc.WaitForExit((int)TimeSpan.FromSeconds(10.0).TotalMilliseconds);
                }
                catch (Exception ex) {
                    // Start failures, such as a missing executable, are logged and reported as
                    // false.
                    log.ErrorFormatEx(ex, "Exception while processing wave data");
                    return false;
                }
            }
        }
    }
}
