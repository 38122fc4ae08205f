/*
 * Maps a coordinate system to the same value for BEAM, ENU and XYZ, and rejects any other value
 * with an ArgumentException naming it.
 */
using System;

using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
	public class Config
	{ 
        public static CoordinateSystem ConvertCoordinateSystem(CoordinateSystem coord)
        {
            switch (coord)
            {
                case CoordinateSystem.BEAM: return CoordinateSystem.BEAM;
                case CoordinateSystem.ENU: return CoordinateSystem.ENU;
                case CoordinateSystem.XYZ: return CoordinateSystem.XYZ;
                default:
                    throw new ArgumentException(string.Format("Unable to find matching conversion for coordinate system : {0}", coord));
            }
        }
    }
}
