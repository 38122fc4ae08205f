using Common.Logging;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.BlockDecoder;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using Serializer = Calsatra.Core.Data.AD2CP.Serializer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>
    /// Detects known apparent hardware / software bugs in AD2CP instruments by inspecting
    /// the embedded configuration of a binary data file, and (on user request) writes a
    /// corrected copy of the file.
    /// </summary>
    public class FileRepairService
    {
        private readonly ILog log = LogManager.GetLogger(typeof(FileRepairService));

        /// <summary>
        /// Compass offsets (HX/HY/HZ) read from the file's own embedded configuration.
        /// Populated by <see cref="CheckForBugs"/>; used when repairing or analysing a file.
        /// </summary>
        private int compassOffsetHX;
        private int compassOffsetHY;
        private int compassOffsetHZ;

        /// <summary>
        /// Identifier prefix byte written in front of the identifier String Data blocks added by a repair.
        /// </summary>
        private const byte StringIdentifierByte = 0x1A;

        /// <summary>
        /// Reference temperature (°C) for the magnetometer temperature compensation.
        /// </summary>
        private const double MagTempReferenceC = 22d;

        #region Bug detection

        /// <summary>
        /// Inspects the start of the file for the first one or two String Data blocks.
        /// The first contains the full logged configuration (all <c>,</c>-separated
        /// <c>KEY=VALUE</c> lines); the second, when present, holds identifiers written by a previous repair.
        /// </summary>
        /// <returns>The detected bugs; an empty result when the file was already corrected or holds no FW version;
        /// null only when no logged configuration could be read.</returns>
        public BugCheckResult CheckForBugs(string filePath, bool isSignBugFixed, bool developerMode)
        {
            ReadFirstStringDatasets(filePath, out string configString, out string infoString);

            if (string.IsNullOrEmpty(configString))
            {
                // Null, as opposed to an empty result, tells the caller no configuration was
                // found.
                return null;                   // no logged configuration
            }

            var result = new BugCheckResult();

            // Check for identifier lines placed by a previous "fix" run - if any are present
            // the magnitude / z-axis correction has already been applied.
            if (!string.IsNullOrEmpty(infoString))
            {
                // A file that already carries a mag-temp or z-cell identifier returns an empty
                // result. Every flag is false and FirmwareVersion is unset, so no further
                // correction is offered.
                if (infoString.IndexOf("MAGTEMPCORRECTED", StringComparison.Ordinal) >= 0 ||
                    infoString.IndexOf("ZCELLCORRECTED",   StringComparison.Ordinal) >= 0)
                    return result;                         // already processed

                // Only the local copy of isSignBugFixed changes. It suppresses the J-1 FW bug
                // check below for files with a compass identifier.
                if (infoString.IndexOf("COMPASSCORRECTED", StringComparison.Ordinal) >= 0 ||
                    infoString.IndexOf("COMPASSBUGFIX",    StringComparison.Ordinal) >= 0)
                    isSignBugFixed = true;                  // previously fixed sign issue
            }

            // FW / HW version
            string fwRaw    = FindConfigSetting(configString, "GETHW", "FW");
            string fwMinor  = FindConfigSetting(configString, "GETHW", "FWMINOR");
            string sensorBd = FindConfigSetting(configString, "GETHW", "SENSOR");
            string nameStr  = FindConfigSetting(configString, "ID",     "STR");
            string hxStr    = FindConfigSetting(configString, "GETUSER","HX");
            string hyStr    = FindConfigSetting(configString, "GETUSER","HY");
            string hzStr    = FindConfigSetting(configString, "GETUSER","HZ");
            string zCellStr = FindConfigSetting(configString, "GETAVG", "ZCELL");

            if (string.IsNullOrEmpty(fwRaw))
                return result;                          // no FW = not an AD2CP data file

            // FW version parse.  FW header value can look like "9_2", "10_2.3", "10.0.0", "9"...
            int fwMajor;
            // Only the text before the first '.' or '_' becomes the major number; the minor comes
            // from the separate FWMINOR setting. So FW="10_2.3" without FWMINOR gives 10.0.0, and
            // a non-integer FWMINOR leaves the minor at 0.
            string[] versionParts = fwRaw.Replace('_', '.').Split('.');
            // A non-numeric major yields an empty result rather than an error.
            if (!int.TryParse(versionParts[0], out fwMajor)) return result;
            int fwMinorNum = 0;
            if (!string.IsNullOrEmpty(fwMinor)) int.TryParse(fwMinor, out fwMinorNum);
            var fw = new Version(fwMajor, fwMinorNum, 0);
            result.FirmwareVersion = fw;
            result.SensorBoard     = sensorBd;
            result.InstrumentName  = nameStr;

            // Compass offsets
            compassOffsetHX = ParseIntOrZero(hxStr);
            compassOffsetHY = ParseIntOrZero(hyStr);
            compassOffsetHZ = ParseIntOrZero(hzStr);
            // The offsets parsed above live on this instance and are read by RunRepair and
            // AnalyseHeadingCorrection. Those must run on the same instance, after CheckForBugs,
            // for the same file. The early returns above leave the previous call's offsets in
            // place. Any nonzero axis counts as having offsets.
            bool hasCompassOffsets = compassOffsetHX != 0 || compassOffsetHY != 0 || compassOffsetHZ != 0;

            string name = nameStr ?? string.Empty;

            // FW Bug - J-1 only, and only when the sign bug fix has NOT been applied to this file
            if (!isSignBugFixed && sensorBd == "J-1")
            {
                if (InRange(fw, 9000, 0, 9001, 7)   ||
                    InRange(fw, 2000, 0, 2216, 14)  ||
                    InRange(fw, 3000, 0, 3057, 8)   ||
                    InRange(fw, 7000, 0, 7025, 13))
                    result.HasFWBug = true;
            }

            // FW MagTemp bug - J-1 or J-2 sensor boards
            if (sensorBd == "J-1" || sensorBd == "J-2")
            {
                if (InRange(fw, 9000, 0, 9002, 5)   ||
                    InRange(fw, 2000, 0, 2217, 7)   ||
                    InRange(fw, 3000, 0, 3057, 12)  ||
                    InRange(fw, 7000, 0, 7026, 1))
                    result.HasFWMagTempBug = true;
            }

            // SW Bug - GETUSER remains uncorrected.
            if (hasCompassOffsets && developerMode)
            {
                // Inside the 9000 range the instrument name is not checked.
                if (InRange(fw, 9000, 0, 9001, 7))
                {
                    result.HasSWBug = true;
                }
                else
                {
                    if (name.IndexOf("Aquadopp",       StringComparison.OrdinalIgnoreCase) >= 0 ||
                        name.IndexOf("2D Horizontal",   StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Name matching ignores case. A name matching both patterns is checked
                        // against each range.
                        if (InRangeInclusiveUpper(fw, 10000, 0, 10002, 8))
                        {
                            result.HasSWBug = true;
                        }
                    }

                    if (name.IndexOf("2D 400", StringComparison.OrdinalIgnoreCase) >= 0 &&
                        InRangeInclusiveUpper(fw, 10000, 0, 10002, 1))
                    {
                        result.HasSWBug = true;
                    }
                }
            }

            // Z-cell bug - Z-cells enabled on affected firmware
            if (name.IndexOf("z-cell", StringComparison.OrdinalIgnoreCase) >= 0 &&
                ParseIntOrZero(zCellStr) == 1 &&
                InRange(fw, 10000, 0, 10003, 0))
            {
                result.HasZCellBug = true;
            }

            // HasBug summarises the four flags, so it must be set only after all checks.
            result.HasBug = result.HasFWBug || result.HasFWMagTempBug || result.HasSWBug || result.HasZCellBug;
            return result;
        }

        /// <summary>
        /// Null, empty, non-integer or out-of-range text all yield 0; for example, "1.5" gives 0. A
        /// missing offset therefore looks the same as a zero one.
        /// </summary>
        private static int ParseIntOrZero(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        }

        /// <summary>
        /// Lookup of <c>&lt;Command&gt;</c> / <c>&lt;Parameter&gt;</c>:
        /// search the string-data record for a line starting with "&lt;Command&gt;," and within its
        /// comma-separated tokens find one starting with &lt;Parameter&gt;=. Returns the right-hand side.
        /// </summary>
        private static string FindConfigSetting(string config, string command, string parameter)
        {
            // Matching ignores case. The trailing ',' and '=' keep "FW" from matching "FWMINOR="
            // and stop a command from matching a longer command name.
            var cmdPrefix = command + ",";
            var paramPrefix = parameter + "=";

            // Lines are split on CRLF only. Text using bare LF stays one line, so only its first
            // command could match.
            var lines = config.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (!line.StartsWith(cmdPrefix, StringComparison.OrdinalIgnoreCase)) continue;

                var tokens = line.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var tok in tokens)
                {
                    if (!tok.StartsWith(paramPrefix, StringComparison.OrdinalIgnoreCase)) continue;
                    // Empty parts are dropped, so "HX=" alone gives one part and the search moves
                    // on. A value containing '=' is cut there: "STR=a=b" returns "a".
                    var pair = tok.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (pair.Length > 1) return StripQuotes(pair[1]);
                }
            }
            return null;
        }

        /// <summary>
        /// Only a pair of quotes enclosing the whole value is removed; a lone quote stays in place.
        /// </summary>
        private static string StripQuotes(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>
        /// The range is half-open: the lower bound is included and the upper excluded. So 9001.6
        /// lies in [9000.0, 9001.7) and 9001.7 does not. Build is 0 on both sides.
        /// </summary>
        private static bool InRange(Version v, int minMajor, int minMinor, int maxMajor, int maxMinor)
        {
            var min = new Version(minMajor, minMinor, 0);
            var max = new Version(maxMajor, maxMinor, 0);
            return v >= min && v < max;
        }

        /// <summary>
        /// This is open at the bottom and closed at the top, the reverse of InRange. For example,
        /// 10000.0 is excluded while 10002.8 is included.
        /// </summary>
        private static bool InRangeInclusiveUpper(Version v, int minMajor, int minMinor, int maxMajor, int maxMinor)
        {
            var min = new Version(minMajor, minMinor, 0);
            var max = new Version(maxMajor, maxMinor, 0);
            return v > min && v <= max;
        }

        #endregion

        #region Block enumeration helpers

        /// <summary>
        /// Reads the first <c>String Data</c> block (the embedded configuration) and, if a second one
        /// exists, also returns it (identifier string injected by this fixer on prior runs).
        /// </summary>
        private static void ReadFirstStringDatasets(string filePath, out string configString, out string infoString)
        {
            configString = null;
            infoString = null;
            int scanned = 0;
            foreach (var block in Builder.BlockEnumerableFromFile(filePath, 524288))
            {
                if (block.Type.Equals(Serializer.DataBlockTypes.Ad2cpString))
                {
                    // The first String Data block with identifier 0x10, 0x11 or 0x12 becomes the
                    // configuration. Earlier String Data blocks with other identifiers are
                    // skipped.
                    if (configString == null)
                    {
                        // Accept the configuration string identifiers 0x10, 0x12 and 0x11
                        if (block[0] == 0x10 || block[0] == 0x12 || block[0] == 0x11)
                        {
                            var data = block.Detach(1);
                            configString = Encoding.UTF8.GetString(data);
                        }
                    }
                    else
                    {
                        // The next String Data block after the configuration is taken as the
                        // identifier text, whatever its identifier byte, and scanning stops there.
                        // Only that one block is ever read back as infoString.
                        var data = block.Detach(1);
                        infoString = Encoding.UTF8.GetString(data);
                        break;
                    }
                }
                // At most 100 blocks of any type are examined. A configuration found later is
                // missed, and CheckForBugs then returns null.
                if (++scanned == 100) break; // String Data blocks are always read at the beginning of the file
            }
        }

        #endregion

        #region Repair

        /// <summary>
        /// Streams the source file block-by-block, rewriting any block affected by a detected bug,
        /// and injecting identifier entries after the first configuration <c>String Data</c> block.
        /// <para>Configuration String Data blocks get their compass offsets negated when the SW bug is present.
        /// Velocity blocks either get the z-cell correction or have their magnetometer and heading values
        /// corrected, with ENU velocity cells rotated via XYZ using the corrected heading.</para>
        /// </summary>
        /// <param name="progress">Reports percentage of the source file consumed (0..100).</param>
        /// <param name="customMagTempCompFile">Path to an alternative MagTempComp.json for the
        /// magnetometer fix. When empty/null the MagTempComp.json in the application's
        /// <c>Resources</c> folder is used (with a fallback to the application base directory).</param>
        public Task RunRepair(string sourceFilePath, string destinationFilePath, BugCheckResult bugs,
                              CancellationToken cancellationToken, IProgress<double> progress,
                              string customMagTempCompFile = null)
        {
            // The compass offsets are read when the task body runs, not when RunRepair is called.
            return Task.Factory.StartNew(() =>
            {
                var fi = new FileInfo(sourceFilePath);
                long totalBytes = fi.Length;
                int blocksProcessed = 0;
                int blocksFixed = 0;
                bool identifierAdded = false;
                // This version is recorded in every identifier line as SW.
                string fixerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // Load the magnetometer correction table once up-front so a missing file aborts
                // before the (possibly large) source file is touched.
                List<MagTempCompEntry> magTempCompData = null;
                MagTempCompEntry instrumentMagTempComp = null;
                if (bugs.HasFWMagTempBug)
                {
                    // The table is loaded before the destination is opened, so a missing table
                    // fails without creating the output.
                    magTempCompData = LoadMagTempCompData(customMagTempCompFile);
                    if (magTempCompData == null)
                    {
                        throw new FileNotFoundException(
                            "A magnetomer JSON file is required to correct the magnetometer issue but could not be found.");
                    }
                }

                var decoder = new AD2CPBlockDecoder();
                var compassOffset = new CompassOffset
                {
                    HX = compassOffsetHX,
                    HY = compassOffsetHY,
                    HZ = compassOffsetHZ
                };

                // FileMode.Create truncates an existing destination before the first block is
                // written. On cancellation or an exception, the partly written file is left for
                // the caller.
                using (var writer = new BinaryWriter(File.Open(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
                {
                    foreach (var block in Builder.BlockEnumerableFromFile(sourceFilePath, 524288))
                    {
                        // The token passed to StartNew is the one thrown here, so a cancelled run
                        // ends the task as Canceled.
                        if (cancellationToken.IsCancellationRequested) cancellationToken.ThrowIfCancellationRequested();

                        if (blocksProcessed % 300 == 0 && totalBytes > 0)
                        {
                            // Progress is reported every 300 blocks, starting at block 0, as bytes
                            // written over the source length. Rewritten and added blocks change
                            // the output size, so it can differ from the source position. 100 is
                            // reported once at the end.
                            progress?.Report(Math.Round(100.0 * writer.BaseStream.Position / totalBytes, 0));
                        }

                        var rawBytes = block.RawBytes;
                        bool modified = false;

                        bool isStringType = block.Type.Equals(Serializer.DataBlockTypes.Ad2cpString);
                        bool statusStringKind = false;
                        // Detect whether this String Data holds the configuration
                        if (isStringType && block.Size > block.HeaderSize)
                        {
                            // The identifier is the first payload byte, right after the header.
                            var identifier = block.RawBytes[block.HeaderSize];
                            statusStringKind = false;
                            switch (identifier)
                            {
                                case 0x10:
                                case 0x12:
                                case 0x11:
                                    statusStringKind = true;
                                    break;
                            }

                            // Only configuration blocks (identifiers 0x10–0x12) get the offset
                            // negation. The 0x1A identifier blocks added by an earlier repair are
                            // copied as they are.
                            if (statusStringKind && bugs.HasSWBug)
                            {
                                var newRaw = RepairSwSignBug(block);
                                if (newRaw != null)
                                {
                                    rawBytes = newRaw;
                                    modified = true;
                                }
                            }
                        }
                        else if (IsVelocityBlock(block.Type))
                        {
                            // The z-cell fix takes precedence. When it applies, velocity blocks
                            // get no compass or magnetometer correction in the same run.
                            if (bugs.HasZCellBug)
                            {
                                var newRaw = RepairZCellBug(block);
                                if (newRaw != null)
                                {
                                    rawBytes = newRaw;
                                    modified = true;
                                }
                            }
                            else if (bugs.HasFWBug || bugs.HasFWMagTempBug || bugs.HasSWBug)
                            {
                                // The lookup happens on the first velocity block only, and every
                                // later block reuses the entry. By the time the exception below is
                                // thrown, the destination already holds the blocks written so far.
                                if (bugs.HasFWMagTempBug && magTempCompData != null && instrumentMagTempComp == null)
                                {
                                    // Find the instrument's compensation curves once, then use them for every block.
                                    uint serial = ReadVelocitySerialNumber(block);
                                    // The serial is matched as decimal text against
                                    // InstrumentSerialNumber.
                                    instrumentMagTempComp = magTempCompData.Find(e => e.InstrumentSerialNumber == serial.ToString());
                                    if (instrumentMagTempComp == null)
                                    {
                                        throw new InvalidOperationException($"No correction file entry found for instrument {serial}.");
                                    }
                                }

                                var newRaw = RepairFirmwareBug(block, decoder, bugs, compassOffset, instrumentMagTempComp);
                                if (newRaw != null)
                                {
                                    rawBytes = newRaw;
                                    modified = true;
                                }
                            }
                        }

                        // Unmodified blocks are copied byte for byte.
                        writer.Write(rawBytes);
                        blocksProcessed++;
                        if (modified) blocksFixed++;

                        // Identifier blocks go directly after the first configuration block, once
                        // per file, because CheckForBugs reads back only the String Data block
                        // that follows the configuration. They are written after the block itself,
                        // so the configuration still comes first.
                        if (statusStringKind && !identifierAdded)
                        {
                            if (bugs.HasFWBug || bugs.HasSWBug)
                            {
                                writer.Write(BuildIdentifierStringBlock(block,
                                    "COMPASSCORRECTED,FIXED=\"true\",SW=\"" + fixerVersion + "\""));
                            }

                            if (bugs.HasFWMagTempBug)
                            {
                                writer.Write(BuildIdentifierStringBlock(block,
                                    "MAGTEMPCORRECTED,FIXED=\"true\",SW=\"" + fixerVersion + "\""));
                            }

                            if (bugs.HasZCellBug)
                            {
                                writer.Write(BuildIdentifierStringBlock(block,
                                    "ZCELLCORRECTED,FIXED=\"true\",SW=\"" + fixerVersion + "\""));
                            }
                            identifierAdded = true;
                        }
                    }
                }

                progress?.Report(100);
                log.InfoFormat("File repair complete. {0} block(s) processed, {1} repaired.", blocksProcessed, blocksFixed);
            }, cancellationToken);
        }

        #region Magnetometer correction data (MagTempComp)

        /// <summary>
        /// Loads the magnetometer temperature-correction table.
        /// Returns <c>null</c> when the file cannot be found.
        /// </summary>
        private static List<MagTempCompEntry> LoadMagTempCompData(string customFilePath)
        {
            // An explicit path is used as given, with no fallback. Otherwise
            // Resources\MagTempComp.json is preferred, and the base-directory copy is used only
            // when that file is absent.
            string sourcePath = customFilePath;
            if (string.IsNullOrEmpty(sourcePath))
            {
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                var resourcePath = Path.Combine(appDir, "Resources", "MagTempComp.json");
                var fallbackPath = Path.Combine(appDir, "MagTempComp.json");
                sourcePath = File.Exists(resourcePath) ? resourcePath : fallbackPath;
            }

            if (!File.Exists(sourcePath))
            {
                return null;
            }

            var file = JsonConvert.DeserializeObject<MagTempCompFile>(File.ReadAllText(sourcePath));
            // A file that deserialises to null, or has null Records, is treated by callers the
            // same as a missing file.
            return file == null ? null : file.Records;
        }

        #endregion

        #region Per-block velocity repair

        /// <summary>
        /// Version 3 velocity blocks (sub types 0x15, 0x16 and 0x1A). Fields used (offsets relative to the
        /// block header end): [1] OffsetOfData, [4] SerialNumber, [24] Heading (U2, 0.01°),
        /// [26] Pitch (I2, 0.01°), [28] Roll (I2, 0.01°), [30] Beams_CoordSys_nCells (U2),
        /// [40] Mag (3 I2: x,y,z), [60] Temperature (I2, 0.01°C), [68] Status (U4; bits 25–27 = orientation).
        /// </summary>
        private static bool IsVelocityDataV3(DataBlockType t) =>
            t.Version == 3 &&
            (t.SubType == 0x15 ||
             t.SubType == 0x16 ||
             t.SubType == 0x1A);

        /// <summary>
        /// Sub type 0x26 counts as velocity in any version and is always read with the older
        /// layout.
        /// </summary>
        private static bool IsVelocityBlock(DataBlockType t) =>
            IsVelocityDataV3(t) ||
            t.SubType == 0x26;

        /// <summary>
        /// Common header read for both the V3 and the older velocity layouts.
        /// </summary>
        private static bool TryReadVelocityHeader(DataBlock block, out int offsetOfData, out int nBeams, out int nCells,
                                                  out CoordinateSystem coordinateSystem)
        {
            offsetOfData = 0;
            nBeams = 0;
            nCells = 0;
            coordinateSystem = CoordinateSystem.BEAM;

            byte[] data = block.RawBytes;
            int dataStart = block.HeaderSize;

            // 32 bytes past the header reach Beams_CoordSys_nCells at +30.
            if (block.Size < dataStart + 32)
                return false;

            if (IsVelocityDataV3(block.Type))
            {
                offsetOfData = data[dataStart + 1];
                ushort beamsCs = BitConverter.ToUInt16(data, dataStart + 30);
                // Bits 0–9 are the cell count, bits 10–11 the coordinate system and bits 12–15 the
                // beam count. For example, 0x4414 gives 20 cells, system 1 (XYZ) and 4 beams.
                nCells          = beamsCs & 0x3FF;
                int csRaw       = (beamsCs >> 10) & 0x3;
                nBeams          = (beamsCs >> 12) & 0xF;
                coordinateSystem = ToCoordinateSystem(csRaw);
                // One beam with zero cells is also accepted. Any other shape needs at least one
                // cell and one beam, and a zero data offset always fails.
                return offsetOfData > 0 && ((nCells > 0 && nBeams > 0) || (nBeams == 1 && nCells == 0));
            }

            // The older layout needs 80 bytes to reach nCells at +78.
            if (block.Size < dataStart + 80)
                return false;

            // Old layout: OffsetOfData at +2, Beams/Cs/nCells at +76
            offsetOfData    = BitConverter.ToUInt16(data, dataStart + 2);
            // In the older layout, the beam count is a byte at +76, the coordinate system a byte
            // at +77 and the cell count a UInt16 at +78.
            nBeams          = data[dataStart + 76];
            coordinateSystem = ToCoordinateSystem(data[dataStart + 77]);
            nCells          = BitConverter.ToUInt16(data, dataStart + 78);
            return offsetOfData > 0 && nCells > 0 && nBeams > 0;
        }

        private static CoordinateSystem ToCoordinateSystem(int raw)
        {
            switch (raw)
            {
                case 0: return CoordinateSystem.ENU;
                case 1: return CoordinateSystem.XYZ;
                case 2: return CoordinateSystem.BEAM;
                // Unknown codes fall back to BEAM, which leaves the velocity cells untouched by
                // both repairs.
                default: return CoordinateSystem.BEAM;
            }
        }

        /// <summary>
        /// Z-cell bug: for ENU/XYZ data the first velocity values of the first two beams are exchanged,
        /// with the new second value negated for ENU.
        /// </summary>
        private byte[] RepairZCellBug(DataBlock block)
        {
            if (!TryReadVelocityHeader(block, out int offsetOfData, out int nBeams, out int nCells, out var coordinateSystem))
                return null;

            if (coordinateSystem != CoordinateSystem.ENU && coordinateSystem != CoordinateSystem.XYZ)
                return null;

            var newRaw = (byte[])block.RawBytes.Clone();
            int dataStart = block.HeaderSize;
            int vel0 = dataStart + offsetOfData;
            // The beam-major layout puts the first cell of the second beam 2 × nCells bytes after
            // the first cell of the first beam. Only these two values are touched.
            int vel2 = dataStart + offsetOfData + (2 * nCells);

            // Only the farther value is bounds-checked, because vel0 always lies before it.
            if (vel2 + 2 > newRaw.Length)
                return null;                                            // defensive: payload too short

            short val0 = BitConverter.ToInt16(newRaw, vel0);
            short val2 = BitConverter.ToInt16(newRaw, vel2);

            short new0, new2;
            // ENU swaps the values and negates the new second one; XYZ only swaps. For example,
            // ENU values 5 and 7 become 7 and -5.
            if (coordinateSystem == CoordinateSystem.ENU)
            {
                new0 = val2;
                new2 = (short)(-val0);
            }
            else
            {
                new0 = val2;
                new2 = val0;
            }

            WriteInt16Le(newRaw, vel0, new0);
            WriteInt16Le(newRaw, vel2, new2);
            UpdateBlockChecksums(newRaw, block.HeaderSize);
            return newRaw;
        }

        /// <summary>
        /// Serial number, used to look up magnetometer temperature compensation.
        /// </summary>
        private static uint ReadVelocitySerialNumber(DataBlock block)
        {
            byte[] data = block.RawBytes;
            int dataStart = block.HeaderSize;
            // V3 holds the serial at +4; the older layout holds it at +20.
            return IsVelocityDataV3(block.Type) ? BitConverter.ToUInt32(data, dataStart + 4)
                                                : BitConverter.ToUInt32(data, dataStart + 20);
        }

        /// <summary>
        /// Firmware / software / magnetometer fix for one velocity block: corrects the magnetometer,
        /// recomputes the heading and, for ENU data, re-rotates the velocity cells.
        /// </summary>
        private byte[] RepairFirmwareBug(DataBlock block, AD2CPBlockDecoder decoder, BugCheckResult bugs,
                                         CompassOffset compassOffset, MagTempCompEntry magTempComp)
        {
            if (!TryReadVelocityHeader(block, out int offsetOfData, out int nBeams, out int nCells,
                                       out var originalCoordinateSystem))
            {
                return null;
            }

            bool isV3 = IsVelocityDataV3(block.Type);

            var newRaw = (byte[])block.RawBytes.Clone();
            int dataStart = block.HeaderSize;

            // Sensor state from the decoder, falling back to raw field reads for V3 velocity types
            // the decoder does not map.
            double pitch, roll, heading, magTemp;
            Orientation orientation;
            SensorData decodedSensorData = null;
            // The sensor data comes from the first AvgData or BurstData the decoder yields, and
            // null fields become 0.
            foreach (var data in decoder.Deserialize(block))
            {
                if (data is AvgData avg) { decodedSensorData = avg.SensorData; break; }
                if (data is BurstData burst) { decodedSensorData = burst.SensorData; break; }
            }

            if (decodedSensorData != null)
            {
                pitch = decodedSensorData.Pitch ?? 0d;
                roll = decodedSensorData.Roll ?? 0d;
                heading = decodedSensorData.Heading ?? 0d;
                magTemp = decodedSensorData.MagnetometerTemperature ?? 0d;
                orientation = decodedSensorData.Status.Orientation;
            }
            else if (isV3)
            {
                ReadV3SensorFields(newRaw, dataStart,
                    out pitch, out roll, out heading, out magTemp, out orientation);
            }
            else
            {
                // A block without decoded sensor data in the older layout is written out
                // unchanged.
                return null; // unsupported velocity layout without decoded sensor data
            }

            var mag = ReadMagnetometer(newRaw, dataStart, isV3);

            // ENU cells are converted to XYZ with the original heading so they can be
            // rotated back with the corrected one.
            double[][] preCorrectedCellsXyz = null;
            // Only ENU cells depend on heading, so only they are rotated. XYZ and BEAM cells are
            // written back untouched; only the magnetometer and heading change.
            if (originalCoordinateSystem == CoordinateSystem.ENU)
            {
                preCorrectedCellsXyz = ConvertCellsEnuXyz(newRaw, dataStart, isV3, offsetOfData, nBeams, nCells,
                                                          originalCoordinateSystem, heading, pitch, roll, orientation,
                                                          enuToXyz: true);
            }

            var corrected = CorrectMagnetometer(mag, magTemp, compassOffset, bugs, magTempComp);
            double newHeading = ComputeHeading(corrected, pitch, roll, orientation);

            // Final velocity cells: via XYZ, then back to ENU with the corrected heading.
            double[][] correctedCells = null;
            // The cells go back to ENU with the new heading but the original pitch, roll and
            // orientation.
            if (originalCoordinateSystem == CoordinateSystem.ENU && preCorrectedCellsXyz != null)
            {
                correctedCells = ConvertCellsXyzEnu(preCorrectedCellsXyz, nBeams, nCells, newHeading, pitch, roll, orientation);
            }

            WriteMagnetometer(newRaw, dataStart, isV3, corrected);
            WriteHeading(newRaw, dataStart, isV3, newHeading);
            if (correctedCells != null)
            {
                WriteVelocityCells(newRaw, dataStart, isV3, offsetOfData, nBeams, nCells, originalCoordinateSystem, correctedCells);
            }
            // Checksums are recomputed after all writes; any byte changed after this line would
            // not match them.
            UpdateBlockChecksums(newRaw, block.HeaderSize);
            return newRaw;
        }

        /// <summary>
        /// Reads pitch/roll/heading/temperature and orientation from a V3 velocity message:
        /// Heading = U2 [24] × 0.01 °, Pitch = I2 [26] × 0.01 °, Roll = I2 [28] × 0.01 °,
        /// Temperature = I2 [60] × 0.01 °C, orientation from bits 25–27 of the Status word at [68] (5 = up).
        /// </summary>
        private static void ReadV3SensorFields(byte[] data, int dataStart,
            out double pitch, out double roll, out double heading, out double magTemperature, out Orientation orientation)
        {
            // For example, a raw heading of 27000 reads as 270.00°.
            heading = BitConverter.ToUInt16(data, dataStart + 24) * 0.01;
            pitch = BitConverter.ToInt16(data, dataStart + 26) * 0.01;
            roll = BitConverter.ToInt16(data, dataStart + 28) * 0.01;
            magTemperature = BitConverter.ToInt16(data, dataStart + 60) * 0.01;
            int statusWord = (int)BitConverter.ToUInt32(data, dataStart + 68);
            int tso = (statusWord >> 25) & 0x7;
            // Only code 5 means up; every other value of the three bits is taken as down.
            orientation = tso == 5 ? Orientation.Up : Orientation.Down;
        }

        /// <summary>
        /// Applies the per-bug magnetic-field correction.
        /// </summary>
        private MagReading CorrectMagnetometer(MagReading original, double temperature,
                                               CompassOffset compassOffset, BugCheckResult bugs, MagTempCompEntry magTempComp)
        {
            // MagReading is a struct, so this copy and the field writes below never alter the
            // caller's reading. The steps run in a fixed order: offset removal, then the Z sign
            // flip, then temperature compensation, which allows for the flip.
            var mag = original;

            // SW bug: subtract twice the compass offset on all axes
            if (bugs.HasSWBug)
            {
                // For example, X = 100 with HX = 10 gives 80.
                mag = new MagReading
                {
                    X = original.X - compassOffset.HX * 2,
                    Y = original.Y - compassOffset.HY * 2,
                    Z = original.Z - compassOffset.HZ * 2
                };
            }

            // FW bug: Z axis sign flip
            if (bugs.HasFWBug)
            {
                mag.Z = -mag.Z;
            }

            // FW MagTemp bug: temperature compensation on all three axes. Z is multiplied by
            // -1 when the FW bug is also present.
            if (bugs.HasFWMagTempBug)
            {
                if (magTempComp == null)
                {
                    log.Warn("Magnetometer correction data is missing, cannot apply a data file correction");
                }
                else
                {
                    // The correction is the polynomial at the measured temperature minus its value
                    // at 22 °C, so a reading taken at exactly 22 °C is unchanged. Z's correction
                    // has its sign reversed when the Z axis was flipped above.
                    double bugFW = bugs.HasFWBug ? -1.0 : 1.0;
                    mag.X = mag.X - (Polyval(magTempComp.Px, temperature) - Polyval(magTempComp.Px, MagTempReferenceC));
                    mag.Y = mag.Y - (Polyval(magTempComp.Py, temperature) - Polyval(magTempComp.Py, MagTempReferenceC));
                    mag.Z = mag.Z - bugFW * (Polyval(magTempComp.Pz, temperature) - Polyval(magTempComp.Pz, MagTempReferenceC));
                }
            }

            return mag;
        }

        /// <summary>Simple single-variable polynomial evaluation (Horner's method).</summary>
        private static double Polyval(double[] coefficients, double x)
        {
            if (coefficients == null) return 0;
            double result = 0;
            // Coefficients run from the highest power down to the constant: {1, 2, 3} at x = 2
            // gives 1·4 + 2·2 + 3 = 11. A null array yields 0, which leaves that axis
            // uncompensated.
            for (int i = 0; i < coefficients.Length; i++)
                result = result * x + coefficients[i];

            return result;
        }

        /// <summary>
        /// Reads the magnetometer: V3 as signed Int16 counts at +40/+42/+44; the older layout
        /// as float32 at +104/+108/+112.
        /// </summary>
        private static MagReading ReadMagnetometer(byte[] data, int dataStart, bool isV3)
        {
            if (isV3)
            {
                return new MagReading
                {
                    X = BitConverter.ToInt16(data, dataStart + 40),
                    Y = BitConverter.ToInt16(data, dataStart + 42),
                    Z = BitConverter.ToInt16(data, dataStart + 44)
                };
            }

            return new MagReading
            {
                X = BitConverter.ToSingle(data, dataStart + 104),
                Y = BitConverter.ToSingle(data, dataStart + 108),
                Z = BitConverter.ToSingle(data, dataStart + 112)
            };
        }

        /// <summary>Writes the magnetometer reading back in type-appropriate form.</summary>
        private static void WriteMagnetometer(byte[] data, int dataStart, bool isV3, MagReading mag)
        {
            if (isV3)
            {
                // V3 fields are Int16 counts, so corrected values are rounded and saturated.
                WriteInt16Le(data, dataStart + 40, ClampToInt16(mag.X));
                WriteInt16Le(data, dataStart + 42, ClampToInt16(mag.Y));
                WriteInt16Le(data, dataStart + 44, ClampToInt16(mag.Z));
            }
            else
            {
                WriteFloat32Le(data, dataStart + 104, (float)mag.X);
                WriteFloat32Le(data, dataStart + 108, (float)mag.Y);
                WriteFloat32Le(data, dataStart + 112, (float)mag.Z);
            }
        }

        private static short ClampToInt16(double value)
        {
            // Math.Round defaults to round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4.
            // Values beyond the Int16 range saturate; for example, 40000 becomes 32767.
            double rounded = Math.Round(value);
            if (rounded > short.MaxValue) return short.MaxValue;
            if (rounded < short.MinValue) return short.MinValue;
            return (short)rounded;
        }

        /// <summary>
        /// Heading (degrees, 0–360) from a 3-axis magnetometer reading, tilt-compensated with pitch and roll.
        /// </summary>
        private static double ComputeHeading(MagReading mag, double pitch, double roll, Orientation orientation)
        {
            // mag is passed by value, so these negations do not reach the caller's reading.
            if (orientation == Orientation.Up)
            {
                // Upward facing: negate Y and Z
                mag.Y = -mag.Y;
                mag.Z = -mag.Z;
            }

            double sinPitch = Math.Sin(Deg2Rad(pitch));
            double cosPitch = Math.Cos(Deg2Rad(pitch));
            double sinRoll = Math.Sin(Deg2Rad(roll));
            double cosRoll = Math.Cos(Deg2Rad(roll));

            double ax = mag.X * cosPitch - mag.Y * sinPitch * sinRoll - mag.Z * sinPitch * cosRoll;
            double ay = mag.Y * cosRoll - mag.Z * sinRoll;
            // Atan2 returns (-180°, 180°]; for example, ay = 1 and ax = 0 give 90°. The result is
            // then wrapped to [0, 360).
            double headingRad = Math.Atan2(ay, ax);

            return NormalizeAngle(Rad2Deg(headingRad));
        }

        /// <summary>Writes heading back (V3 as U2 °×0.01, old layout as float32 degrees), wrapped to 0–360.</summary>
        private static void WriteHeading(byte[] data, int dataStart, bool isV3, double headingDeg)
        {
            double normalized = NormalizeAngle(headingDeg);
            if (isV3)
            {
                int headingHundredths = (int)Math.Round(normalized * 100);
                if (headingHundredths < 0) headingHundredths = 0;
                // 359.996° rounds to 36000 hundredths, which lies outside 0–359.99°, so it is
                // stored as 35999 instead.
                if (headingHundredths > 35999) headingHundredths = 35999;
                WriteUInt16Le(data, dataStart + 24, (ushort)headingHundredths);
            }
            else
            {
                // The older layout stores heading as float32 degrees at +48.
                WriteFloat32Le(data, dataStart + 48, (float)normalized);
            }
        }

        private static double Deg2Rad(double deg) => deg * Math.PI / 180.0;
        private static double Rad2Deg(double rad) => rad * 180.0 / Math.PI;

        private static double NormalizeAngle(double deg)
        {
            double wrapped = deg % 360.0;
            // C# % keeps the dividend's sign, so negatives need the extra 360. For example, -90
            // becomes 270 and 720 becomes 0.
            if (wrapped < 0) wrapped += 360.0;
            return wrapped;
        }

        /// <summary>
        /// Reads each cell's velocities as Int16 counts and converts them from ENU to XYZ
        /// (or from XYZ to ENU when <paramref name="enuToXyz"/> is false).
        /// </summary>
        private static double[][] ConvertCellsEnuXyz(byte[] data, int dataStart, bool isV3,
                                                     int offsetOfData, int nBeams, int nCells,
                                                     CoordinateSystem origSystem,
                                                     double heading, double pitch, double roll,
                                                     Orientation orientation,
                                                     bool enuToXyz)
        {
            var transform = new CoordinateTransformation
            {
                Heading = heading,
                Pitch = pitch,
                Roll = roll,
                OrientationDown = orientation == Orientation.Up,
                Xyzz2Enuu = nBeams == 4
            };

            var result = new double[nCells][];
            for (int cell = 0; cell < nCells; cell++)
            {
                double[] cellValue = ReadCellVelocity(data, dataStart, isV3, offsetOfData, nBeams, nCells, cell);
                var command = enuToXyz
                    ? transform.ToXyz(CoordinateSystem.ENU, (double[])cellValue.Clone(), nBeams)
                    : transform.ToEnu(CoordinateSystem.XYZ, (double[])cellValue.Clone(), nBeams);
                result[cell] = (double[])command.Clone();
            }
            return result;
        }

        /// <summary>Convert XYZ cells back to ENU using the corrected heading.</summary>
        private static double[][] ConvertCellsXyzEnu(double[][] xyzCells, int nBeams, int nCells,
                                                     double heading, double pitch, double roll,
                                                     Orientation orientation)
        {
            var transform = new CoordinateTransformation
            {
                Heading = heading,
                Pitch = pitch,
                Roll = roll,
                OrientationDown = orientation == Orientation.Up,
                Xyzz2Enuu = nBeams == 4
            };

            var result = new double[nCells][];
            for (int cell = 0; cell < nCells; cell++)
            {
                var clone = (double[])xyzCells[cell].Clone();
                double[] converted = transform.ToEnu(CoordinateSystem.XYZ, (double[])clone.Clone(), nBeams);
                result[cell] = (double[])converted.Clone();
            }
            return result;
        }
        private static double[] ReadCellVelocity(byte[] data, int dataStart, bool isV3, int offsetOfData,
                                                 int nBeams, int nCells, int cellIndex)
        {
            var result = new double[nBeams];
            int velocityStart = dataStart + offsetOfData;
            for (int b = 0; b < nBeams; b++)
            {
                // Velocities are stored beam-major as Int16: all cells of beam 0, then all of beam
                // 1, and so on. With 20 cells, beam 2 cell 3 sits at (2 × 20 + 3) × 2 = 86 bytes
                // past the data start.
                int velocityOffset = velocityStart + ((b * nCells) + cellIndex) * 2;
                result[b] = BitConverter.ToInt16(data, velocityOffset);
            }
            return result;
        }

        /// <summary>Writes corrected cell values back as signed Int16.</summary>
        private static void WriteVelocityCells(byte[] data, int dataStart, bool isV3, int offsetOfData,
                                               int nBeams, int nCells, CoordinateSystem origSystem,
                                               double[][] cells)
        {
            int velocityStart = dataStart + offsetOfData;
            for (int cell = 0; cell < nCells; cell++)
            {
                var cellValue = cells[cell];
                // A cell array shorter than nBeams writes only the values it has; the remaining
                // beams keep their original bytes.
                for (int b = 0; b < nBeams && b < cellValue.Length; b++)
                {
                    int velocityOffset = velocityStart + ((b * nCells) + cell) * 2;
                    WriteInt16Le(data, velocityOffset, ClampToInt16(cellValue[b]));
                }
            }
        }

        #endregion

        #region String data repair

        /// <summary>
        /// Rewrites the compass offsets embedded in an existing <c>String Data</c> block by negating them.
        /// </summary>
        private byte[] RepairSwSignBug(DataBlock block)
        {
            // Only the 10-byte String Data header is rewritten. Any other size is logged and the
            // block is passed through unchanged.
            if (block.HeaderSize != 10)
            {
                log.WarnFormat("Unexpected String Data Header size {0}; skipping SW sign repair.", block.HeaderSize);
                return null;
            }
            int headerSize = block.HeaderSize;                       // 10
            int payloadLen = block.Size - headerSize;
            if (payloadLen <= 1) return null;                  // 1-byte identifier prefix only

            // The identifier byte is kept so the repaired block is still recognised as
            // configuration.
            var originalIdentifier = block.RawBytes[headerSize];
            string data = Encoding.UTF8.GetString(block.RawBytes,
                                                  headerSize + 1,                       // skip the 1-byte identifier prefix
                                                  payloadLen - 1);

            int hx = ParseIntOrZero(StripQuotes(FindConfigSetting(data, "GETUSER", "HX")));
            int hy = ParseIntOrZero(StripQuotes(FindConfigSetting(data, "GETUSER", "HY")));
            int hz = ParseIntOrZero(StripQuotes(FindConfigSetting(data, "GETUSER", "HZ")));
            // All offsets zero means there is nothing to negate, so the block stays unchanged.
            // Each replacement below rewrites every KEY=<number> match in the whole text, on any
            // line, with the negated GETUSER value as an integer.
            if (hx == 0 && hy == 0 && hz == 0) return null;

            // Replace each offset with its negated value.
            data = Regex.Replace(data, @"HX=(-?\d+(\.\d+)?)",
                                 "HX=" + (-hx).ToString(CultureInfo.InvariantCulture));
            data = Regex.Replace(data, @"HY=(-?\d+(\.\d+)?)",
                                 "HY=" + (-hy).ToString(CultureInfo.InvariantCulture));
            data = Regex.Replace(data, @"HZ=(-?\d+(\.\d+)?)",
                                 "HZ=" + (-hz).ToString(CultureInfo.InvariantCulture));

            byte[] newBytes = Encoding.UTF8.GetBytes(data);
            // Re-add the 1-byte identifier prefix that was stripped above.
            byte[] newData = new byte[newBytes.Length + 1];
            newData[0] = originalIdentifier;
            Buffer.BlockCopy(newBytes, 0, newData, 1, newBytes.Length);
            // BuildStringBlock recomputes the size and checksums, so the new text may differ in
            // length; for example, "HX=12" becomes "HX=-12".
            return BuildStringBlock(block, newData);
        }

        /// <summary>
        /// Builds a brand-new String Data block carrying a single <c>0x1A</c>-prefixed identifier line.
        /// </summary>
        private byte[] BuildIdentifierStringBlock(DataBlock templateBlock, string identifierText)
        {
            byte[] infoBytes = Encoding.UTF8.GetBytes(identifierText);
            byte[] newData = new byte[infoBytes.Length + 1];
            // 0x1A is not one of the configuration identifiers 0x10–0x12. So on a later run these
            // blocks are neither negated by RunRepair nor taken as configuration by
            // ReadFirstStringDatasets.
            newData[0] = StringIdentifierByte;
            Buffer.BlockCopy(infoBytes, 0, newData, 1, infoBytes.Length);
            return BuildStringBlock(templateBlock, newData);
        }

        /// <summary>
        /// Clones the header of a String Data block and replaces the payload,
        /// recomputing the data size and both checksums.
        /// </summary>
        private static byte[] BuildStringBlock(DataBlock templateBlock, byte[] newData)
        {
            int hdrSize = templateBlock.HeaderSize;
            // This throws rather than skipping, so a configuration block with another header size
            // aborts the repair when an identifier is added.
            if (hdrSize != 10) throw new InvalidOperationException("Expected String Data Header size to be 10");

            // DataSize is a 16-bit field here, so newData must stay below 65536 bytes.
            var newRaw = new byte[hdrSize + newData.Length];
            Buffer.BlockCopy(templateBlock.RawBytes, 0, newRaw, 0, hdrSize);
            Buffer.BlockCopy(newData, 0, newRaw, hdrSize, newData.Length);

            // Header fields: [4..5] DataSize, [6..7] DataChecksum, [8..9] HeaderChecksum
            WriteUInt16Le(newRaw, 4, (ushort)newData.Length);

            ushort payloadChecksum = CalculateChecksum(newData, 0, newData.Length);
            WriteUInt16Le(newRaw, 6, payloadChecksum);

            // The size and data checksum are written first because this checksum over bytes 0–7
            // includes them.
            ushort headerChecksum = CalculateChecksum(newRaw, 0, hdrSize - 2);
            WriteUInt16Le(newRaw, 8, headerChecksum);

            return newRaw;
        }

        /// <summary>Recomputes payload and header checksums in place.</summary>
        /// <remarks>
        /// For a 10-byte header the data size is a UInt16 at offset 4 and the checksums are at 6 and 8;
        /// for other header sizes the data size is a UInt32 at offset 4 and the checksums are at 8 and 10.
        /// </remarks>
        private static void UpdateBlockChecksums(byte[] rawBlock, int headerSize)
        {
            // Blocks with a 10-byte header use a 16-bit data size. Other headers use a 32-bit
            // size, which shifts both checksums two bytes later; a 12-byte header, for example,
            // has them at 8 and 10.
            int b = headerSize == 10 ? 0 : 2;
            int dataOffset = headerSize == 10 ? (int)BitConverter.ToUInt16(rawBlock, 4) : (int)BitConverter.ToUInt32(rawBlock, 4);
            ushort payloadChecksum = CalculateChecksum(rawBlock, headerSize, dataOffset);
            WriteUInt16Le(rawBlock, 6 + b, payloadChecksum);

            // The header checksum covers everything but its own two bytes, including the data
            // checksum just written, so it must come last.
            ushort headerChecksum = CalculateChecksum(rawBlock, 0, headerSize - 2);
            WriteUInt16Le(rawBlock, 8 + b, headerChecksum);
        }

        /// <summary>Reuses Core's checksum so file repair matches the rest of the stack exactly.</summary>
        private static ushort CalculateChecksum(byte[] data, int offset, int size) =>
            CalsatraChecksum.CalculateCalsatraChecksum(data, offset, size) ?? 0;

        #endregion

        #region Binary helpers

        private struct CompassOffset
        {
            public int HX;
            public int HY;
            public int HZ;
        }

        /// <summary>
        /// As a value type, MagReading copies all three fields on assignment and parameter passing,
        /// which CorrectMagnetometer and ComputeHeading rely on.
        /// </summary>
        private struct MagReading
        {
            public double X;
            public double Y;
            public double Z;
        }

        /// <summary>Writes an unsigned 16-bit value in little-endian order at the given byte offset.</summary>
        private static void WriteUInt16Le(byte[] buffer, int offset, ushort value)
        {
            // Explicit byte writes make the output little-endian whatever the host's byte order.
            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        private static void WriteInt16Le(byte[] buffer, int offset, short value)
        {
            // Only the low byte of each shift is kept, so -2 writes FE FF.
            buffer[offset] = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        private static void WriteFloat32Le(byte[] buffer, int offset, float value)
        {
            // Always write little-endian regardless of host endianness.
            byte[] le = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian) Array.Reverse(le);
            Buffer.BlockCopy(le, 0, buffer, offset, 4);
        }

        #endregion

        #endregion

        #region Heading correction analysis

        /// <summary>
        /// Walks every velocity block in <paramref name="sourceFilePath"/>, computes the heading
        /// each block would receive under the magnetometer correction used by
        /// <see cref="RunRepair"/> (via <see cref="ComputeHeading"/>), and aggregates the
        /// original-vs-corrected delta into a <see cref="HeadingCorrectionSummary"/>.
        /// <para>Blocks with a magnetometer magnitude below 50 counts or pitch / roll beyond ±45°
        /// are excluded from the sample list. Compass offsets from the last
        /// <see cref="CheckForBugs"/> call are used.</para>
        /// <para>Set <paramref name="maxBlocks"/> &gt; 0 to stop after that many samples; the
        /// returned summary has <c>IsTruncated = true</c> in that case so the UI can label it as
        /// a preview.</para>
        /// </summary>
        public HeadingCorrectionSummary AnalyseHeadingCorrection(string sourceFilePath,
                                                                 BugCheckResult bugs,
                                                                 string customMagTempCompFile = null,
                                                                 int maxBlocks = 0,
                                                                 CancellationToken cancellationToken = default,
                                                                 IProgress<double> progress = null)
        {
            var samples = new List<HeadingCorrectionSample>();
            var summary = new HeadingCorrectionSummary
            {
                Samples = samples,
                MaxBlocks = maxBlocks
            };

            // Analysis runs synchronously on the calling thread.
            long totalBytes = new FileInfo(sourceFilePath).Length;
            long bytesScanned = 0;
            int blocksScanned = 0;
            progress?.Report(0);

            // A file with only the SW or z-cell bug returns an empty summary with no samples.
            if (!bugs.HasFWMagTempBug && !bugs.HasFWBug)
            {
                progress?.Report(100);
                return summary;
            }

            List<MagTempCompEntry> magTempCompData = null;
            MagTempCompEntry instrumentMagTempComp = null;
            if (bugs.HasFWMagTempBug)
            {
                magTempCompData = LoadMagTempCompData(customMagTempCompFile);
                if (magTempCompData == null)
                    throw new FileNotFoundException("A magnetometer JSON file is required but could not be found.");
            }

            var decoder = new AD2CPBlockDecoder();
            var compassOffset = new CompassOffset
            {
                HX = compassOffsetHX,
                HY = compassOffsetHY,
                HZ = compassOffsetHZ
            };

            int blockIndex = 0;
            foreach (var block in Builder.BlockEnumerableFromFile(sourceFilePath, 524288))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Progress is scanned bytes over file length, reported every 100 blocks. It is
                // capped at 99 so that 100 appears only when the scan completes.
                bytesScanned += block.RawBytes.Length;
                blocksScanned++;
                if (blocksScanned % 100 == 0 && totalBytes > 0)
                    progress?.Report(Math.Min(99, 100.0 * bytesScanned / totalBytes));

                if (!IsVelocityBlock(block.Type)) continue;
                // The header read only validates the layout; its values are not used here.
                if (!TryReadVelocityHeader(block, out _, out _, out _, out _)) continue;

                bool isV3 = IsVelocityDataV3(block.Type);
                byte[] rawBytes = block.RawBytes;
                int dataStart = block.HeaderSize;

                // The serial comes from the first velocity block with a valid header, even if that
                // block is later filtered out.
                if (!summary.InstrumentSerialNumber.HasValue)
                    summary.InstrumentSerialNumber = ReadVelocitySerialNumber(block);

                if (bugs.HasFWMagTempBug && magTempCompData != null && instrumentMagTempComp == null)
                {
                    uint serial = ReadVelocitySerialNumber(block);
                    instrumentMagTempComp = magTempCompData.Find(e => e.InstrumentSerialNumber == serial.ToString());
                    if (instrumentMagTempComp == null)
                        throw new InvalidOperationException($"No correction file entry found for instrument {serial}.");
                }

                // Pitch / roll / heading / temperature / orientation / magnetometer for this block,
                // from the decoded SensorData when available, else raw V3 reads.
                double pitch, roll, heading, magTemp;
                Orientation orientation;
                SensorData decodedSensorData = null;
                foreach (var data in decoder.Deserialize(block))
                {
                    if (data is AvgData avg) { decodedSensorData = avg.SensorData; break; }
                    if (data is BurstData burst) { decodedSensorData = burst.SensorData; break; }
                }

                if (decodedSensorData != null)
                {
                    pitch = decodedSensorData.Pitch ?? 0d;
                    roll = decodedSensorData.Roll ?? 0d;
                    heading = decodedSensorData.Heading ?? 0d;
                    magTemp = decodedSensorData.MagnetometerTemperature ?? 0d;
                    orientation = decodedSensorData.Status.Orientation;
                }
                else if (isV3)
                {
                    ReadV3SensorFields(rawBytes, dataStart,
                        out pitch, out roll, out heading, out magTemp, out orientation);
                }
                else
                {
                    // Non-V3 blocks the decoder does not map are skipped and not counted.
                    continue; // no decoded sensor snapshot for this type
                }

                var mag = ReadMagnetometer(rawBytes, dataStart, isV3);

                // The filter uses the uncorrected reading. A magnitude under 50 counts, or pitch
                // or roll beyond 45°, gives no sample.
                double magnitude = Math.Sqrt(mag.X * mag.X + mag.Y * mag.Y + mag.Z * mag.Z);
                if (magnitude < 50.0 || Math.Abs(pitch) > 45.0 || Math.Abs(roll) > 45.0)
                    continue;

                var corrected = CorrectMagnetometer(mag, magTemp, compassOffset, bugs, instrumentMagTempComp);
                double newHeading = ComputeHeading(corrected, pitch, roll, orientation);

                // The delta is wrapped into (-180, 180] so that crossing north reads as a small
                // change. For example, corrected 10° against original 350° gives -340, which
                // becomes +20.
                double delta = newHeading - heading;
                if (delta > 180.0) delta -= 360.0;
                if (delta <= -180.0) delta += 360.0;

                samples.Add(new HeadingCorrectionSample
                {
                    BlockIndex = blockIndex,
                    OriginalHeadingDeg = heading,
                    CorrectedHeadingDeg = newHeading,
                    DeltaDeg = delta
                });

                // blockIndex counts accepted samples, not file blocks. So BlockIndex is the sample
                // ordinal and maxBlocks limits samples; filtered or skipped blocks never count.
                blockIndex++;
                if (maxBlocks > 0 && blockIndex >= maxBlocks)
                {
                    summary.IsTruncated = true;
                    break;
                }
            }

            // With no samples, every statistic keeps its default.
            if (samples.Count > 0)
            {
                double sumAbs = 0, sumSq = 0, sumSin = 0, sumCos = 0;
                double min = double.MaxValue, max = double.MinValue;
                foreach (var s in samples)
                {
                    double absDelta = Math.Abs(s.DeltaDeg);
                    double rad = Deg2Rad(s.DeltaDeg);
                    sumAbs += absDelta;
                    sumSq += s.DeltaDeg * s.DeltaDeg;
                    sumSin += Math.Sin(rad);
                    sumCos += Math.Cos(rad);
                    if (s.DeltaDeg < min) min = s.DeltaDeg;
                    if (s.DeltaDeg > max) max = s.DeltaDeg;
                }

                // This is a circular mean taken through summed sines and cosines. So +179° and
                // -179° average to about ±180° rather than 0°.
                summary.MeanDeltaDeg = Rad2Deg(Math.Atan2(sumSin, sumCos));
                summary.MeanAbsDeltaDeg = sumAbs / samples.Count;
                if (samples.Count >= 2)
                {
                    double meanSq = sumSq / samples.Count;
                    // This is the RMS of the raw deltas about zero, not about the mean. It stays
                    // unset with fewer than two samples.
                    summary.RmsDeltaDeg = Math.Sqrt(meanSq);
                }
                summary.MinDeltaDeg = min;
                summary.MaxDeltaDeg = max;
            }

            progress?.Report(100);
            return summary;
        }

        #endregion
    }
}
