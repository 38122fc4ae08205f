/*
 * Builds a time-by-depth grid of current readings for a surface chart and answers point and slice
 * queries on it. LoadProfileData fetches profiles for a time window, sizes the grid at one column
 * per measurement interval and one row per cell, and sets the scale factors. Compose then fills
 * columns from the profiles, copies the previous filled column into short gaps and sets the value
 * range for the chosen quantity. GetValue reads the grid, while the slice and detail queries go
 * back to the profile list through the same time-to-column mapping. LoadProfileData must run
 * first, since the scale factors start as NaN and the grid as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using Calsatra.DataModels.Pd;

using MatrixLibrary;
using Matrix = MatrixLibrary.Matrix;
using Visifire.Charts;
using log4net;
using System.Windows;
using Microsoft.Win32;
using Calsatra.DataModels;

namespace Calsatra.SeaShow.GUI.Charts {
    // The class, that composes the surface

    public class CurrentSurface : DataPointBasedAbstratSurface {

        /// <summary>
        /// Sorted by timestamp on load, and new profiles are appended at the end; the scans that
        /// pick a profile for a column stop at the first entry past it, so they depend on this
        /// order.
        /// </summary>
        IList<ProfileData> profileDataList = new List<ProfileData>();

        /// <summary>
        /// Null with the parameterless constructor, in which case loading yields an empty list.
        /// </summary>
        DataLoader loader;

        /// <summary>
        /// Colour scale bounds set by Compose; they stay 0 and 1 until then.
        /// </summary>
        private double minZ;
        private double maxZ = 1;

        /// <summary>
        /// Time axis bounds held as DateTime; they are local times after LoadProfileData when
        /// localTime is set.
        /// </summary>
        Range<object> xRange;
        Range<double> yRange;

        // unit: m
        private double blankingDistance;

        private double cellSize;
        private int nCells;
        private int nBeams;

        private double measurementInterval;

        public int NoSamples;

        /// <summary>
        /// Longest run of empty columns that gets filled from the filled column before it.
        /// </summary>
        private int maxWaveOccupationOverCurrent;

        // Datatype for display
        private CurrentData currentData;

        // Do we want to convert data to localtime zone
        private bool localTime;

        /// <summary>
        /// Columns per day and rows per metre, NaN until LoadProfileData; a one-day window at 300 s
        /// gives xMul 288, and ten 1 m cells give yMul 1.
        /// </summary>
        private double xMul = double.NaN;
        private double yMul = double.NaN;

        /// <summary>
        /// Rows are cells and columns are time slots; NaN marks a slot with no data, and only row 0
        /// is checked to decide whether a column is empty.
        /// </summary>
        private Matrix currentMatrix = new Matrix(0, 0);
        public ProfileDataModel DefaultProfileDataModel = new ProfileDataModel();

        // replace the index of hoe with the index of normal data
        private Dictionary<int, int> virtualDataSource = new Dictionary<int, int>();

        private static readonly ILog log = LogManager.GetLogger(typeof(CurrentSurface));

        /// <summary>
        /// Reads the layout from the loader's configuration over the Init defaults and opens a
        /// one-day window ending at the current UTC time until LoadProfileData replaces it.
        /// </summary>
        public CurrentSurface(DataLoader loader) {
            Init();

            this.loader = loader;

            blankingDistance = loader.InstrumentConfiguration.GetBlankingDistance();
            cellSize = loader.InstrumentConfiguration.GetCellSize();
            measurementInterval = loader.InstrumentConfiguration.GetMeasurementInterval();

            int waveFrequency = loader.InstrumentConfiguration.GetWaveFrequency();
            int waveSamples = loader.InstrumentConfiguration.GetWaveSamples();
            int avgInterval = loader.InstrumentConfiguration.GetAverageInterval();

            nCells = loader.InstrumentConfiguration.GetNCells();
            nBeams = loader.InstrumentConfiguration.GetNBeams();

            // Wave samples over wave frequency is integer division; that plus the averaging
            // interval, divided by the measurement interval, is truncated and raised by one: 2048
            // samples at 2 Hz plus 120 s over 300 s gives 3.81, so 3 + 1 = 4 columns.
            maxWaveOccupationOverCurrent = (int)(((waveSamples / waveFrequency) + avgInterval) / measurementInterval) + 1;

            DateTime now = DateTime.UtcNow;

            xRange = new Range<object>() { Min = now.AddDays(-1), Max = now };
            // The depth axis runs from the centre of the first cell over nCells cell widths: 1 m
            // blanking, 1 m cells and 10 cells give 1.5 to 11.5 m.
            yRange = new Range<double>() { Min = blankingDistance + cellSize / 2, Max = blankingDistance + cellSize / 2 + nCells * cellSize };

        }

        /// <summary>
        /// Uses only the Init defaults and no loader, so loading yields no profiles.
        /// </summary>
        public CurrentSurface() {
            Init();
        }

        private void Init() {
            blankingDistance = 1;
            cellSize = 1;
            measurementInterval = 300;
            nCells = 10;
            nBeams = 3;
            maxWaveOccupationOverCurrent = 1;

            DateTime now = DateTime.UtcNow;

            xRange = new Range<object>() { Min = now.AddDays(-1), Max = now };
            yRange = new Range<double>() { Min = blankingDistance + cellSize / 2, Max = blankingDistance + cellSize / 2 + nCells * cellSize };
        }

        #region IDataPointProvider

        /// <summary>
        /// Maps time to a column and depth to a row by truncation, e.g. y 3.2 with Min 1.5 and yMul
        /// 1 gives row 1; outside the grid the result is NaN. A filled-in gap column returns its
        /// source column's value, or NaN when interpolation is false, so callers can hide gap data.
        /// </summary>
        public override double GetValue(object x, double y, bool interpolation = true) {
            int i = FindMatrixIndex((DateTime)x);
            int j = (int)((y - YRange.Min) * yMul);

            if (i < 0 || j < 0 || i >= currentMatrix.NoCols || j >= currentMatrix.NoRows)
                return double.NaN;

            if (virtualDataSource.ContainsKey(i)) {
                if (interpolation == true) { return currentMatrix[j, virtualDataSource[i]]; } else { return double.NaN; }
            }

            return currentMatrix[j, i];


        }

        /// <summary>
        /// Reads straight from the profiles rather than the grid, so it gives one point per profile
        /// with no gap filling; a depth outside the cells gives an empty list.
        /// </summary>
        public override IList<KeyValuePair<object, double>> GetDataPointsOnXZ(double y) {
            List<KeyValuePair<object, double>> dataPoints = new List<KeyValuePair<object, double>>();
            int cellIndex = (int)((y - yRange.Min) * yMul);
            if (cellIndex >= 0 && cellIndex < nCells) {
                foreach (var pd in profileDataList) {
                    DateTime time = pd.Timestamp;
                    double value = GetValueFromCurrentDataType(currentData, pd, cellIndex);
                    if (localTime == true) {
                        time = pd.Timestamp.ToLocalTime();
                    }
                    dataPoints.Add(new KeyValuePair<object, double>(time, value));
                }
            }

            return dataPoints;
        }

        /// <summary>
        /// Finds the column for the time, follows a gap mapping to its source column, and takes the
        /// last profile whose time lies in [Min + interval*index, Min + interval*(index+1)), only
        /// when the time is inside xRange. Each cell then yields a (value, distance) pair with
        /// distance blanking + cellSize*(j+1), e.g. 2 m for the first cell with 1 m blanking and 1
        /// m cells.
        /// </summary>
        public override IList<KeyValuePair<object, double>> GetDataPointsOnZY(DateTime time) {

            List<KeyValuePair<object, double>> dataPoints = new List<KeyValuePair<object, double>>();
            int dataIndex = FindMatrixIndex(time);
            if (virtualDataSource.ContainsKey(dataIndex)) { dataIndex = virtualDataSource[dataIndex]; }

            if (dataIndex >= 0 && dataIndex < currentMatrix.NoCols) {
                ProfileData dataToUse = null;

                DateTime endTime = ((DateTime)xRange.Min).AddSeconds(measurementInterval * (dataIndex + 1));
                DateTime startTime = ((DateTime)xRange.Min).AddSeconds(measurementInterval * dataIndex);

                // If ensemble is from 1650 to 1700, a sample at 1700 in display window is considered as from 1700 to 1705
                // So use display coordinates to figure out which ensembles to use       

                if (time >= (DateTime)xRange.Min && time < (DateTime)xRange.Max) {
                    foreach (var pd in profileDataList) {
                        DateTime pdTime = pd.Timestamp;
                        if (localTime == true) {
                            // Converts into the same zone as xRange so both sides of the
                            // comparison match.
                            pdTime = TimeZone.CurrentTimeZone.ToLocalTime(pd.Timestamp);
                        }
                        if (pdTime >= startTime) {
                            if (pdTime >= endTime) {
                                break;
                            }
                            dataToUse = pd;
                        }
                    }
                }

                if (dataToUse != null) {
                    for (int j = 0; j < nCells; j++) {
                        double value = GetValueFromCurrentDataType(currentData, dataToUse, j);
                        double distance = blankingDistance + cellSize + j * cellSize;

                        dataPoints.Add(new KeyValuePair<object, double>(value, distance));
                    }
                }

            }

            return dataPoints;
        }

        /// <summary>
        /// Distance is the cell centre, index / yMul + Min + cellSize/2, which gives 2 m for index
        /// 0 with 1 m cells and Min 1.5. Beams 0 to 2 fill the east, north and up fields, so at
        /// least three beams are expected.
        /// </summary>
        private ProfileDataModel GetFromProfileData(ProfileData pdToUse, int cellYIndex) {
            ProfileDataModel model = new ProfileDataModel();

            model.Time = pdToUse.Timestamp;
            model.Distance = cellYIndex / yMul + yRange.Min + cellSize / 2;

            double[] directionComponents = new double[nBeams];
            for (int i = 0; i < nBeams; i++) {
                directionComponents[i] = pdToUse.GetVelocity(i, cellYIndex).Value;
            }

            // Direction is computed from all beam components of this cell.
            model.Direction = CalDirection(pdToUse.OriginalCoordinateSystem, directionComponents);

            double amp = 0;
            for (int i = 0; i < nBeams; i++) {
                amp += pdToUse.GetAmplitude(i, cellYIndex).Value;
            }

            // Mean over all beams.
            model.Amplitude = amp / nBeams;

            model.SpeedEast = pdToUse.GetVelocity(0, cellYIndex).Value;
            model.SpeedNorth = pdToUse.GetVelocity(1, cellYIndex).Value;
            model.SpeedUp = pdToUse.GetVelocity(2, cellYIndex).Value;

            // Horizontal magnitude only; the up component is left out.
            model.Speed = CalSpeed(model.SpeedEast, model.SpeedNorth);

            model.Amplitude1 = pdToUse.GetAmplitude(0, cellYIndex).Value;
            model.Amplitude2 = pdToUse.GetAmplitude(1, cellYIndex).Value;
            model.Amplitude3 = pdToUse.GetAmplitude(2, cellYIndex).Value;

            return model;
        }

        /// <summary>
        /// Takes the latest timestamp and the last entry holding it, so it does not depend on list
        /// order; it always reads cell 0. An empty list returns the DefaultProfileDataModel
        /// instance itself, so a caller changing it changes later results.
        /// </summary>
        public ProfileDataModel GetLastProfileData() {
            if (profileDataList.Count != 0) {
                DateTime lastTime = profileDataList.Max(p => { return p.Timestamp; });

                ProfileDataModel model = GetFromProfileData(profileDataList.Last(p => p.Timestamp == lastTime), 0);
                if (localTime == true) {
                    model.Time = model.Time.ToLocalTime();
                }
                return model;
            }

            return DefaultProfileDataModel;
        }

        /// <summary>
        /// Same column lookup and interval scan as GetDataPointsOnZY, plus a check that the
        /// distance lies in YRange. On reaching a profile past the interval it returns the last one
        /// inside with the query time and distance; if the list ends first, it returns that one
        /// with the query time and the cell-centre distance. Otherwise the default model comes
        /// back.
        /// </summary>
        public ProfileDataModel GetProfileData(DateTime time, double distance) {
            int dataIndex = FindMatrixIndex(time);

            if (virtualDataSource.ContainsKey(dataIndex)) { dataIndex = virtualDataSource[dataIndex]; }

            if (dataIndex >= 0 && dataIndex < currentMatrix.NoCols) {
                ProfileData dataToUse = null;

                DateTime endTime = ((DateTime)xRange.Min).AddSeconds(measurementInterval * (dataIndex + 1));
                DateTime startTime = ((DateTime)xRange.Min).AddSeconds(measurementInterval * dataIndex);

                if (time >= (DateTime)xRange.Min && time < (DateTime)xRange.Max && distance >= YRange.Min && distance < YRange.Max) {
                    foreach (var pd in profileDataList) {
                        DateTime pdTime = pd.Timestamp;
                        if (localTime == true) {
                            pdTime = TimeZone.CurrentTimeZone.ToLocalTime(pd.Timestamp);
                        }
                        if (pdTime >= startTime) {
                            if (pdTime < endTime) {
                                dataToUse = pd;
                            } else {
                                if (dataToUse != null) {
                                    // Row by truncation, as in GetValue.
                                    int j = (int)((distance - YRange.Min) * yMul);

                                    ProfileDataModel model = GetFromProfileData(dataToUse, j);
                                    model.Time = time;
                                    model.Distance = distance;

                                    return model;
                                } else {
                                    break;
                                }
                            }
                        }
                    }

                    if (dataToUse != null) {
                        int j = (int)((distance - YRange.Min) * yMul);
                        ProfileDataModel model = GetFromProfileData(dataToUse, j);

                        model.Time = time;
                        return model;
                    }
                }
            }

            return DefaultProfileDataModel;
        }

        #endregion
        
        /// <summary>
        /// A new grid starts all NaN so every slot counts as empty until filled.
        /// </summary>
        private void InitMatrix(int row, int col) {
            currentMatrix = new Matrix(row, col);
            CleanMatrix();
        }

        private void CleanMatrix() {
            for (int i = 0; i < currentMatrix.NoCols; i++) {
                for (int j = 0; j < currentMatrix.NoRows; j++) {
                    currentMatrix[j, i] = double.NaN;
                }
            }
        }

        /// <summary>
        /// Truncates down except when the fraction exceeds 0.999, so a value meant to be whole but
        /// just short, like 4.9995, becomes 5 while 4.5 stays 4. Negative input goes to the floor,
        /// e.g. -0.5 to -1, which callers reject as outside the grid.
        /// </summary>
        private int RoundToInt(double d) {
            if ((d - (int)d) > 0.999) {
                return (int)Math.Ceiling(d);
            } else {
                return (int)Math.Floor(d);
            }
        }

        /// <summary>
        /// Each profile goes to the column its time maps to, and a later profile in the same column
        /// overwrites an earlier one: 00:12:30 in a day from 00:00 with xMul 288 gives 2.5, so
        /// column 2.
        /// </summary>
        private void PopulateProfileDataToSurface(CurrentData currentData) {

            foreach (var pd in profileDataList) {
                DateTime time = pd.Timestamp;
                if (localTime == true) {
                    time = TimeZone.CurrentTimeZone.ToLocalTime(pd.Timestamp);
                }
                double x = (time - (DateTime)xRange.Min).TotalDays * xMul;
                int j = RoundToInt(x);

                if (j >= 0 && j < currentMatrix.NoCols) {
                    for (int i = 0; i < nCells; i++) {
                        currentMatrix[i, j] = GetValueFromCurrentDataType(currentData, pd, i);
                    }
                }
            }

            FillBlankAreaWithVirtualData();
        }

        /// <summary>
        /// Speed is the horizontal magnitude and Amplitude the mean over beams; any other type
        /// throws NotSupportedException.
        /// </summary>
        public double GetValueFromCurrentDataType(CurrentData currentData, ProfileData pd, int i) {
            switch (currentData) {
                case CurrentData.Speed:
                    return CalSpeed(pd.GetVelocity(0, i).Value, pd.GetVelocity(1, i).Value);
                case CurrentData.Direction:
                    double[] directionComponents = new double[nBeams];
                    for (int j = 0; j < nBeams; j++) {
                        directionComponents[j] = pd.GetVelocity(j, i).Value;
                    }
                    return CalDirection(pd.OriginalCoordinateSystem, directionComponents);
                case CurrentData.VelocityEast:
                    return pd.GetVelocity(0, i).Value;
                case CurrentData.VelocityNorth:
                    return pd.GetVelocity(1, i).Value;
                case CurrentData.VelocityUp:
                    return pd.GetVelocity(2, i).Value;
                case CurrentData.Amplitude:
                    double amp = 0;
                    for (int j = 0; j < nBeams; j++) {
                        amp += pd.GetAmplitude(j, i).Value;
                    }
                    amp /= nBeams;
                    return amp;
                case CurrentData.Amplitude1:
                    return pd.GetAmplitude(0, i).Value;
                case CurrentData.Amplitude2:
                    return pd.GetAmplitude(1, i).Value;
                case CurrentData.Amplitude3:
                    return pd.GetAmplitude(2, i).Value;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// For each run of empty columns, measures its length up to the next filled column. Runs no
        /// longer than maxWaveOccupationOverCurrent get copies of the filled column before them and
        /// are recorded in virtualDataSource; longer runs and runs reaching the last column stay
        /// NaN. With limit 4, empty columns 11 to 13 between filled 10 and 14 all map to 10.
        /// </summary>
        private void FillBlankAreaWithVirtualData() {
            // Mappings from an earlier compose no longer match the refilled grid.
            virtualDataSource.Clear();

            int noCols = currentMatrix.NoCols;
            int noRows = currentMatrix.NoRows;

            // Starting at 0 means a short run at the very start is mapped to column 0.
            int prevValidDataIndex = 0;

            for (int j = 0; j < noCols; j++) {
                if (double.IsNaN(currentMatrix[0, j])) {

                    int counter = 1;

                    int blankStart = j;
                    int blankEnd = j + 1;

                    while (blankEnd < noCols) {
                        if (!double.IsNaN(currentMatrix[0, blankEnd])) {

                            if (counter <= maxWaveOccupationOverCurrent) {

                                for (; blankStart < blankEnd; blankStart++) {
                                    virtualDataSource.Add(blankStart, prevValidDataIndex);

                                    for (int r = 0; r < noRows; r++) {
                                        currentMatrix[r, blankStart] = currentMatrix[r, prevValidDataIndex];
                                    }
                                }
                            }

                            prevValidDataIndex = blankEnd;
                            break;
                        } else {
                            counter++;
                            blankEnd++;
                        }

                    }

                    // Jumps to the filled column ending the run; the loop increment moves past it,
                    // and prevValidDataIndex already points at it.
                    j = blankEnd;
                } else {
                    prevValidDataIndex = j;
                }
            }
        }

        // The loader needs to load profile data from file
        public void LoadProfileData(DateTime from, DateTime to, bool localTime = true) {
            // Kept for all later time conversions, so queries follow the zone chosen at the last
            // load.
            this.localTime = localTime;

            if (loader != null) {
                profileDataList = loader.GetSeries<ProfileData>(from, to).OrderBy(x => x.Timestamp).ToList();
            } else {
                profileDataList = new List<ProfileData>();
            }

            // The window length is truncated by the interval: one day at 300 s gives 288 columns,
            // and a window shorter than one interval gives none, after which every lookup misses.
            NoSamples = (int)((to - from).TotalSeconds / measurementInterval);
            InitMatrix(nCells, NoSamples);

            // The series was fetched with the original times; only the axis gets the converted
            // ones.
            if (localTime) {
                from = TimeZone.CurrentTimeZone.ToLocalTime(from);
                to = TimeZone.CurrentTimeZone.ToLocalTime(to);
            }

            xRange.Min = from;
            xRange.Max = to;

            // Three time ranges, the ensembles one, the display one and the matrix one
            // Map between time ranges and matrix ranges via these transforms
            xMul = currentMatrix.NoCols / (((DateTime)xRange.Max - (DateTime)xRange.Min).TotalDays);
            yMul = currentMatrix.NoRows / (YRange.Max - YRange.Min);
        }

        // The ViewManager needs to supply the current display
        public void Compose(CurrentData currentData) {
            // With no profiles only the type is stored, leaving the previous grid and Z range in
            // place.
            this.currentData = currentData;

            if (profileDataList.Count == 0) { return; }

            CleanMatrix();
            PopulateProfileDataToSurface(currentData);

            // min Z
            minZ = Min(currentMatrix);

            // max Z
            maxZ = Max(currentMatrix);
            // Min and Max skip NaN slots because comparisons with NaN are false. Non-negative
            // quantities then start at 0, direction is fixed at 0 to 360, and velocity components
            // become symmetric about zero using the larger magnitude, e.g. -0.8 and 0.5 become
            // -0.8 to 0.8.
            switch (currentData) {
                case CurrentData.Speed:
                case CurrentData.Amplitude:
                case CurrentData.Amplitude1:
                case CurrentData.Amplitude2:
                case CurrentData.Amplitude3:
                    minZ = 0;
                    break;
                case CurrentData.Direction:
                    minZ = 0;
                    maxZ = 360;
                    break;
                case CurrentData.VelocityNorth:
                case CurrentData.VelocityEast:
                case CurrentData.VelocityUp:
                    if (Math.Abs(minZ) > Math.Abs(maxZ)) {
                        maxZ = -minZ;
                    } else {
                        minZ = -maxZ;
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same mapping as PopulateProfileDataToSurface, so a time finds the column its
        /// profile was placed in; -1 means outside the grid.
        /// </summary>
        private int FindMatrixIndex(DateTime time) {
            double x = (time - (DateTime)xRange.Min).TotalDays * xMul;

            int i = RoundToInt(x);

            // NoCols-1 cause resside i from 0
            if (i >= 0 && i < currentMatrix.NoCols) {
                return i;
            }

            return -1;
        }

        /// <summary>
        /// For ENU, atan2(-east, north) in degrees is folded into a bearing clockwise from north in
        /// 0 to 360: east only gives -90 and so 90, west only gives 90 and so 270. Other systems
        /// throw.
        /// </summary>
        private double CalDirection(PdCoordinateSystem coorinateSystem, params double[] speedComponents) {
            switch (coorinateSystem) {
                case PdCoordinateSystem.ENU:
                    double d = Math.Atan2(-speedComponents[0], speedComponents[1]) * 180 / Math.PI;
                    if (d <= 0) {
                        return Math.Abs(d);
                    } else {
                        return 360 - d;
                    }
                case PdCoordinateSystem.XYZ:
                    throw new NotSupportedException("Invalid for XYZ system");
                case PdCoordinateSystem.BEAM:
                    throw new NotSupportedException("Invalid for beam system");
            }
            throw new Exception();
        }

        private double CalSpeed(double east, double north) {
            return Math.Sqrt(east * east + north * north);
        }

        public override Range<object> XRange {
            get { return xRange; }
        }

        public override Range<double> YRange {
            get { return yRange; }
        }

        /// <summary>
        /// A new range object on each call, built from the current bounds.
        /// </summary>
        public override Range<double> ZRange {
            get {
                return new Range<double>() { Min = minZ, Max = maxZ };
            }
        }

        /// <summary>
        /// Starts at double.MinValue, so an all-NaN grid leaves it there, just as Min leaves
        /// double.MaxValue.
        /// </summary>
        private double Max(Matrix d) {
            double max = double.MinValue;
            for (int i = 0; i < d.NoRows; i++) {
                for (int j = 0; j < d.NoCols; j++) {
                    if (d[i, j] > max) { max = d[i, j]; }
                }
            }

            return max;
        }

        private double Min(Matrix d) {
            double min = double.MaxValue;
            for (int i = 0; i < d.NoRows; i++) {
                for (int j = 0; j < d.NoCols; j++) {
                    if (d[i, j] < min) { min = d[i, j]; }
                }
            }

            return min;
        }

        /// <summary>
        /// Accepts only timestamps in [Min, Max) of xRange converted to UTC; the grid reflects them
        /// only after the next Compose.
        /// </summary>
        public void AddNewProfileData(ProfileData newData) {
            if (newData.Timestamp < ((DateTime)xRange.Max).ToUniversalTime()
                && newData.Timestamp >= ((DateTime)xRange.Min).ToUniversalTime()) {
                this.profileDataList.Add(newData);
            } else {
                log.Warn("Time of new data is bigger than range Max, surface not updated");
            }
        }
    }
}
