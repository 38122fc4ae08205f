/*
 * Provides compass and velocity helpers, profile cell-position helpers, and UnitAttribute.
 * Bearings are degrees clockwise from north, so east = speed·sin(dir) and north = speed·cos(dir);
 * CoordinateTransformation uses CompassAngle and CompassToRad for its SDU conversions. Cell
 * positions assume cell n lies at blanking + n·cellSize, with cell 0 standing for position 0.
 */
using Calsatra.Core.Data.Models;
using System;
using System.Collections.Generic;

namespace Calsatra.Core.Data.Tools
{
    public static class DataHelper
    {
        /// <summary>
        /// Shifts by at most one turn. For example, -30 becomes 330 and 360 becomes 0, but 725 only
        /// becomes 365.
        /// </summary>
        public static double AdjCompass(double deg)
        {
            if (deg < 0)
            {
                deg += 360;
            }
            if (deg >= 360)
            {
                deg -= 360;
            }
            return deg;
        }

        /// <summary>
        /// Same single-turn shift as above; null is returned as null.
        /// </summary>
        public static double? AdjCompass(double? deg)
        {
            if (deg == null)
            {
                return null;
            }

            if (deg < 0)
            {
                deg = deg + 360;
            }
            if (deg >= 360)
            {
                deg = deg - 360;
            }
            return deg;
        }


        /// <summary>
        /// Mutates the passed object and returns it. Only a tenth of the offset is added, so 5
        /// gives 0.5.
        /// </summary>
        public static SensorData PressureOffsetAdj(this SensorData data, float offsetInDbar)
        {
            data.Pressure = data.Pressure + offsetInDbar/10;
            return data;
        }
        /// <summary>
        /// Turns a math angle (counter-clockwise from east) into a bearing: 0 gives 90, 90 gives 0
        /// and -90 gives 180. Inputs from -270 to 450 land in [0, 360), which covers the range
        /// Atan2 returns.
        /// </summary>
        public static double CompassAngle(double angle)
        {
            return (90 - angle + 360) % 360;
        }

        /// <summary>
        /// Inverse of CompassAngle, in radians: bearing 90 gives 0 and bearing 0 gives π/2.
        /// </summary>
        public static double CompassToRad(double compass)
        {
            return (90 - compass) / 180 * Math.PI;
        }

        /// <summary>
        /// For example, speed 2 at dir 90 gives east 2 and north close to 0.
        /// </summary>
        public static double East(double speed, double dir)
        {
            return Math.Sin(dir / 180.0 * Math.PI) * speed;
        }

        public static double North(double speed, double dir)
        {
            return Math.Cos(dir / 180.0 * Math.PI) * speed;
        }

        /// <summary>
        /// Returns null if either input is null.
        /// </summary>
        public static double? East(double? speed, double? dir)
        {
            if ((speed != null) && (dir != null))
            {
                return Math.Sin(((double)dir) / 180.0 * Math.PI) * ((double)speed);
            }
            else
            {
                return null;
            }
        }

        public static double? North(double? speed, double? dir)
        {
            if ((speed != null) && (dir != null))
            {
                return Math.Cos(((double)dir) / 180.0 * Math.PI) * ((double)speed);
            }
            else
            {
                return null;
            }
        }
        public static double CompassAngle(double east, double north)
        {
            return CompassAngle(Math.Atan2(north, east) / Math.PI * 180);
        }

        /// <summary>
        /// Gives the same result as CompassAngle(east, north).
        /// </summary>
        public static double Direction(double east, double north)
        {
            return CompassAngle(Math.Atan2(north, east) / Math.PI * 180);
        }

        public static double Speed(double east, double north)
        {
            return Math.Sqrt(east * east + north * north);
        }

        public static double Tilt(double pitch, double roll)
        {
            // Combined tilt from pitch and roll in degrees. For example, pitch 3 and roll 4 give
            // about 5.0.
            return Math.Acos(Math.Cos(pitch / 180.0 * Math.PI) * Math.Cos(roll / 180.0 * Math.PI)) / Math.PI * 180.0;
        }

        /// <summary>
        /// For example, blanking 0.5, cellSize 1 and cell 3 give 3.5.
        /// </summary>
        public static double Position(double blanking, double cellSize, int cell)
        {
            if (cell == 0)
            {
                return 0;
            }
            return blanking + cellSize * cell;
        }

        public static double BinPos(this ProfileData data, double blanking, double cellSize, int bin)
        {
            // FromBin turns the bin into a cell number first. CellPos ignores data and only
            // forwards to Position.
            return data.CellPos(blanking, cellSize, data.FromBin(bin));
        }

        public static double CellPos(this ProfileData data, double blanking, double cellSize, int cell)
        {
            return Position(blanking, cellSize, cell);
        }

        /// <summary>
        /// Both ends are inclusive. An endCell below startCell gives an empty list.
        /// </summary>
        public static List<Tuple<int, double>> Positions(double blanking, double cellSize, int endCell, int startCell = 1)
        {
            var list = new List<Tuple<int, double>>();
            for (var cell = startCell; cell <= endCell; cell++)
            {
                list.Add(new Tuple<int, double>(cell, Position(blanking, cellSize, cell)));
            }
            return list;
        }

        /// <summary>
        /// Rounds to the nearest cell centre, so cell n covers half a cell either side of its
        /// position. For example, with blanking 0.5 and cellSize 1, position 3.9 gives 3 and 4.0
        /// gives 4. Anything below 1.0 gives 0.
        /// </summary>
        public static int CellByPosition(double blanking, double cellSize, double position)
        {
            var cellStart = blanking + cellSize / 2;
            if (position < cellStart)
            {
                return 0;
            }
            return (int)Math.Floor((position - cellStart) / cellSize) + 1;
        }
        /// <summary>
        /// Cell n covers [blanking + n·cellSize, blanking + (n+1)·cellSize). For example, with
        /// blanking 0.5 and cellSize 1, position 4.49 gives 3 and anything below 1.5 gives 0.
        /// </summary>
        public static int CellByPositionFloor(double blanking, double cellSize, double position)
        {
            var cellStart = blanking + cellSize;
            if (position < cellStart)
            {
                return 0;
            }
            return (int)Math.Floor((position - cellStart) / cellSize) + 1;
        }

        /// <summary>
        /// first and last are the positions of cell 1 and cell cellCount. For example, with
        /// blanking 0.5, cellSize 1 and 10 cells, 1.0 to 1.5 is the first cell's lower part, (1.5,
        /// 10.5) is compound, and 10.5 to 11.0 is the last cell's upper part.
        /// </summary>
        public static CellArea GetCellArea(double blanking, int cellCount, double cellSize, double position)
        {
            var first = blanking + cellSize;
            var last = blanking + cellSize * cellCount;

            // With a single cell, first equals last, and this earlier test claims that position.
            if ((position >= first - cellSize / 2) && (position <= first))
            {
                return CellArea.FirstCellLowPartOrZCellStart;
            }
            else if ((position > first) && (position < last))
            {
                return CellArea.CompoundArea;
            }
            else if ((position >= last) && (position <= last + cellSize / 2))
            {
                return CellArea.LastCellUpperPart;
            }
            else
            {
                return CellArea.Invalid;
            }
        }

        public static CellArea GetCellAreaFroZCellData(double blanking, int cellCount, double cellSize, double position)
        {
            // This variant treats position 0 as the start and ends one cell earlier. With the
            // numbers above, last is 9.5, and negative positions are Invalid.
            var last = blanking + cellSize * (cellCount - 1);

            if (position == 0)
            {
                return CellArea.FirstCellLowPartOrZCellStart;
            }
            else if ((position > 0) && (position < last))
            {
                return CellArea.CompoundArea;
            }
            else if ((position >= last) && (position <= last + cellSize / 2))
            {
                return CellArea.LastCellUpperPart;
            }
            else
            {
                return CellArea.Invalid;
            }
        }
    }

    public class UnitAttribute : Attribute
    {
        public string Unit { get; set; }
        public UnitAttribute(string unit)
        {
            Unit = unit;
        }

    }
}
