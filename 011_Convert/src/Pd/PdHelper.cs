/*
 * Helpers for angles in degrees and for mapping cell numbers to distances and back.
 */
using System;
using System.Collections.Generic;
namespace Calsatra.Convert.Pd
{
    public static class PdHelper
    {
        /// <summary>
        /// Turns a counterclockwise-from-east angle into a clockwise-from-north bearing: 0 gives 90
        /// and 180 gives 270, and adding 360 keeps the remainder non-negative.
        /// </summary>
        public static double CompassAngle(double angle)
        {
            return (90 - angle + 360) % 360;
        }

        public static double CompassAngle(double east, double north)
        {
            return CompassAngle(Math.Atan2(north, east) / Math.PI * 180);
        }

        public static double Tilt(double pitch, double roll)
        {
            // Pitch 0 with roll 30 gives a tilt of 30.
            return Math.Acos(Math.Cos(pitch / 180 * Math.PI) * Math.Cos(roll / 180 * Math.PI)) / Math.PI * 180.0;
        }

        public static double Position(double blanking, double cellSize, int cell)
        {
            if (cell == 0)
            {
                return 0.0;
            }
            else
            {
                return blanking + cellSize * cell;
            }
        }

        public static List<Tuple<int, double>> Positions(double blanking, double cellSize, int endCell, int startCell = 1)
        {
            List<Tuple<int, double>> positions = new List<Tuple<int, double>>();
            // The range is inclusive and the list is empty when endCell is below startCell.
            for (int cell = startCell; cell <= endCell; cell++)
            {
                positions.Add(new Tuple<int, double>(cell, Position(blanking, cellSize, cell)));
            }

            return positions;
        }

        public static int CellByPosition(double blanking, double cellSize, double position)
        {
            // Cell n spans half a cell on either side of blanking + n * cellSize, so with blanking
            // 0.5 and cellSize 1, position 2.5 gives cell 2 and anything below 1.0 gives 0.
            double startDistance = blanking + cellSize / 2;
            if (position < startDistance)
            {
                return 0;
            }

            return (int)Math.Floor((position - startDistance) / cellSize) + 1;
        }
    }
}
