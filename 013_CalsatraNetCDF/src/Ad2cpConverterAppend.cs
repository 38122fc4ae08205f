/*
 * Turns one averaged record into one new record of each netCDF variable made by SetUp. Beam and
 * cell counts come from the dataset's stored configuration, not from the record. Missing values
 * become NaN for doubles and 0 for bytes. Every variable is then appended along its first
 * dimension.
 */
using System;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.NetCDF.CF;
using Calsatra.NetCDF.SDS.Compliance;

namespace Calsatra.NetCDF
{
    public static partial class Ad2cpConverter
    {
        /// <summary>Appends one averaged record to the variables made by <see cref="SetUp"/>.</summary>
        private static void AppendData(DataSet cdf, AvgData data)
        {
            var profile = data.ProfileData;
            var sensor = data.SensorData;
            var config = cdf.GetConfig();
            int nBeams = config.NBeams;
            int nCells = config.NCells;

            // Sized from the file's configuration so every appended record matches the variable's
            // shape, whatever the record holds.
            var velocity = new double[nBeams, nCells];
            var amplitude = new byte[nBeams, nCells];
            var correlation = new byte[nBeams, nCells];
            for (int beam = 0; beam < nBeams; beam++)
            {
                for (int cell = 0; cell < nCells; cell++)
                {
                    // Beams past the record's own count are padded: with 4 configured beams and
                    // profile.NBeams 3, beam 3 gets NaN velocity and zero amplitude and
                    // correlation.
                    bool has = beam < profile.NBeams;
                    // The getters are called with cell + 1, so array cell 0 takes profile cell 1;
                    // a null result becomes NaN.
                    velocity[beam, cell] = (has ? profile.GetVelocity(beam, cell + 1) : null) ?? double.NaN;
                    amplitude[beam, cell] = (has ? profile.GetAmplitude(beam, cell + 1) : null) ?? 0;
                    correlation[beam, cell] = (has ? profile.GetCorrelation(beam, cell + 1) : null) ?? 0;
                }
            }

            string velocityName;
            // BEAM and XYZ pick their own variables; any other coordinate system writes to the ENU
            // variable.
            switch (config.CoordinateSystem)
            {
                case CoordinateSystem.BEAM:
                    velocityName = CalsatraVariable.VelocityOverBeams;
                    break;
                case CoordinateSystem.XYZ:
                    velocityName = CalsatraVariable.VelocityOverXYZ;
                    break;
                default:
                    velocityName = CalsatraVariable.VelocityOverENU;
                    break;
            }

            // A one-element array has the rank of the 1-D variable, so Append writes a single
            // element at the current end of the first dimension.
            cdf.Variables[CalsatraVariable.Time].Append(new[] { sensor.Timestamp });
            // The 2-D array is one rank below the variable, so Append writes it as a single record
            // in front of the beam and cell dimensions.
            cdf.Variables[velocityName].Append(velocity);
            cdf.Variables[CalsatraVariable.Amplitude].Append(amplitude);
            cdf.Variables[CalsatraVariable.Correlation].Append(correlation);
            // Casting to double? lets a null sensor value become NaN rather than fail.
            cdf.Variables[CalsatraVariable.Battery].Append(new[] { (double?)sensor.Battery ?? double.NaN });
            cdf.Variables[CalsatraVariable.Temperature].Append(new[] { (double?)sensor.Temperature ?? double.NaN });
            cdf.Variables[CalsatraVariable.Heading].Append(new[] { (double?)sensor.Heading ?? double.NaN });
            cdf.Variables[CalsatraVariable.Pitch].Append(new[] { (double?)sensor.Pitch ?? double.NaN });
            cdf.Variables[CalsatraVariable.Roll].Append(new[] { (double?)sensor.Roll ?? double.NaN });
            cdf.Variables[CalsatraVariable.Pressure].Append(new[] { (double?)sensor.Pressure ?? double.NaN });
            // The status and error words are decoded into their Pd bit sets and stored as int and
            // ushort.
            cdf.Variables[CalsatraVariable.Status].Append(new[] { (int)Core.Data.Pd.Models.InstrumentConfigurationExtension.GetPdStatusBits(sensor.Status) });
            cdf.Variables[CalsatraVariable.Error].Append(new[] { (ushort)Core.Data.Pd.Models.InstrumentConfigurationExtension.GetPdErrors(sensor.Error) });
            cdf.Variables[CalsatraVariable.SoundSpeed].Append(new[] { (double?)sensor.SoundSpeed ?? double.NaN });
        }
    }
}
