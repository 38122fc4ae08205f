/*
 * Builds the NetCDF layout for one instrument's profile data: it stores the instrument
 * configuration, commits it, then reads the configuration back to size every axis and variable.
 * Index axes for beam and cell, and a distance-per-cell axis, are created first. Velocity,
 * amplitude, sensor series, status/error flags and the optional analog and correlation variables
 * are then declared against the time, beam/enu/xyz and cell dimensions. Variables are declared
 * here but no profile data is written, except for the fixed axis values.
 */
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Tools;
using Calsatra.NetCDF.SDS;
using Calsatra.NetCDF.SDS.Compliance;
using System;
using IInstrumentConfiguration = Calsatra.Core.Data.Pd.Models.IInstrumentConfiguration;

namespace Calsatra.NetCDF
{
    public static class Converter
    {
        public const double CelsiusToKelvin = 273.15;

        public static void SetUp( CF.DataSet cdf, IInstrumentConfiguration instrumentconfig )
        {
            cdf.SetConfig( instrumentconfig );
            cdf.AddVariable<int>( "cs_objects" );

            cdf.Commit();

            // Every dimension size below comes from this read-back configuration, so it is taken
            // only after Commit.
            var Config = cdf.GetConfig();

            cdf.AddCoordinateVariable<DateTime>( "time" );

            // Beam and cell axes are plain indices 0..N-1; for example NCells = 3 gives cell
            // values 0, 1, 2.
            var beamAxisValues = new int[Config.NBeams];
            var cellAxisValues = new int[Config.NCells];
            var distanceAxisValues = new double[Config.NCells];

            // Setup x-axis
            for ( int i = 0; i < beamAxisValues.Length; ++i )
                beamAxisValues[i] = i;

            // Setup r-axis
            for ( int i = 0; i < cellAxisValues.Length; ++i )
            {
                cellAxisValues[i] = i;
                // The distance axis holds, for each cell index, the range from the instrument
                // computed by DataHelper.Position from blanking distance and cell size.
                distanceAxisValues[i] = DataHelper.Position( Config.BlankingDistance, Config.CellSize, i );
            }

            // Setup coordinate variables
            cdf.AddCoordinateVariable("beam", beamAxisValues);
            cdf.AddCoordinateVariable("cell", cellAxisValues );

            var disVariable = cdf.Add<double[]>("distance", "cell");
            // Writes the whole distance array in one call, starting at index 0.
            disVariable.PutData( new int[] { 0 }, distanceAxisValues );
            disVariable.SetUnit("m");

            CF.Variable vel = null;
            switch ( Config.CoordinateSystem )
            {
                case Core.Data.Models.CoordinateSystem.ENU:
                    // The enu and xyz axes reuse the beam index values, so their length equals
                    // NBeams.
                    cdf.AddCoordinateVariable("enu", beamAxisValues );
                    vel = cdf.Add<double[,,]>("velocity_enu", "time", "enu", "cell" );
                    break;
                case Core.Data.Models.CoordinateSystem.XYZ:
                    cdf.AddCoordinateVariable("xyz", beamAxisValues );
                    vel = cdf.Add<double[,,]>("velocity_xyz", "time", "xyz", "cell" );
                    break;
                case Core.Data.Models.CoordinateSystem.BEAM:
                    vel = cdf.Add<double[,,]>( "velocity_beams", "time", "beam", "cell" );
                    break;
            }
            vel.SetStandardNameAndUnit( StandardNames.radial_sea_water_velocity_away_from_instrument );
            // Ties the cell dimension of the velocity to the distance variable, so readers get
            // metres rather than cell indices.
            vel.SetCoordinate( "cell", disVariable );   // Distance from instrument

            // Amplitude is always laid out by beam, whatever coordinate system the velocity uses.
            var apaVariable = cdf.Add<byte[,,]>("amplitude", "time", "beam", "cell");
            apaVariable.SetUnit("c");

            var batteryVariable = cdf.Add<double[]>("battery", "time");
            batteryVariable.SetUnit("volt");

            var temperatureVariable = cdf.Add<double[]>("temperature", "time");
            temperatureVariable.SetStandardNameAndUnit( StandardNames.sea_water_temperature );

            var headingVariable = cdf.Add<double[]>("heading", "time");
            headingVariable.SetStandardNameAndUnit( StandardNames.platform_orientation );

            var pitchVariable = cdf.Add<double[]>("pitch", "time");
            pitchVariable.SetStandardNameAndUnit( StandardNames.platform_pitch_angle );

            var rollVariable = cdf.Add<double[]>("roll", "time");
            rollVariable.SetStandardNameAndUnit( StandardNames.platform_roll_angle );

            var presVariable = cdf.Add<double[]>("pressure", "time");
            presVariable.SetStandardNameAndUnit( StandardNames.sea_water_pressure );

            // Flag variables take their flag meanings from the PdStatusBits and PdErrors enums.
            cdf.AddFlagVariable<int[], PdStatusBits>("status", "time");
            cdf.AddFlagVariable<ushort[], PdErrors>("error", "time");

            if (Config.HasAnalog1())
                cdf.Add<int[]>("analog1", "time");

            if (Config.HasAnalog2() )
                cdf.Add<int[]>("analog2", "time");

            var soundspeedVariable = cdf.Add<double[]>("sound_speed", "time");
            soundspeedVariable.SetStandardNameAndUnit( StandardNames.speed_of_sound_in_sea_water );

            var hr = instrumentconfig.IsHRFW;

            var correlation = false;
            // Correlation is declared when the board id contains "AD2CP" or the firmware is HR;
            // only HR firmware also turns on the lag-2 variables below.
            var hasCorrelation = ( Config.BoardId.Contains( "AD2CP" ) ? true : false );

            if ( hr )
            {
                hasCorrelation = true;
                correlation = true;
            }

            if( hasCorrelation )
            {
                var corVariable = cdf.Add<byte[,,]>("correlation", "time", "beam", "cell");
                corVariable.SetUnit("c");
            }

            if ( correlation )
            {
                CF.Variable velL2;
                switch( Config.CoordinateSystem)
                {
                    case Core.Data.Models.CoordinateSystem.ENU:
                        velL2 = cdf.Add<double[,]>("velocity_lag2_enu", "time", "enu");
                        break;
                    case Core.Data.Models.CoordinateSystem.XYZ:
                        velL2 = cdf.Add<double[,]>("velocity_lag2_xyz", "time", "xyz");
                        break;
                    case Core.Data.Models.CoordinateSystem.BEAM:
                        velL2 = cdf.Add<double[,]>("velocity_lag2_beams", "time", "beam");
                        break;
                }
                // Lag-2 amplitude and correlation have one value per beam per time step and no
                // cell dimension.
                var apaL2Variable = cdf.Add<byte[,]>("amplitude_lag2", "time", "beam");
                var corL2Variable = cdf.Add<byte[,]>("correlation_lag2", "time", "beam");

                apaL2Variable.SetUnit("c");
                corL2Variable.SetUnit("c");
            }
        }
    }
}
