/*
 * Turns lists of per-ping bottom-track and raw echo-sounder records into named MATLAB variables in
 * the exporter's shared mdata map, writing one series per field under the current prefix. Time,
 * Status and Error are added only when no earlier call has already stored them under that prefix,
 * so the first data set exported for a prefix supplies that timeline. The first record sets the
 * beam count, the coordinate system and which optional arrays are exported, and that choice is
 * applied to every record.
 */
using csmatio.io;
using csmatio.types;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.SeaConfig.Core.Export
{
    public partial class MatlabExporter : IDisposable, IExporter
    {
        /// <summary>
        /// Writes every bottom-track field for one prefix. Each per-beam array becomes one variable
        /// per beam, named from the instance's name tables such as velBeam or distBeam.
        /// </summary>
        private void AddBottomTrackData(IEnumerable<BottomTrackData> dl)
        {
            // Later lines read d's members directly, so this method expects dl to hold at least
            // one record.
            var d = dl.FirstOrDefault();

            // sensorUnits is an instance flag, so the Sensor_ units and descriptions are written
            // on the first call only, even when a later call uses another prefix.
            if (!sensorUnits)
            {
                sensorUnits = true;
                AddUnit("Sensor_", d);
                AddDescription("Sensor_", d);
            }

            // A shared key may already exist from another data set under the same prefix, so this
            // check keeps the first timeline instead of adding it a second time.
            if (!mdata.ContainsKey(prefix + "Time"))
            {
                AddData(prefix + "Time", dl.Select(x => DateTimeToSerialMatlabTime(x.Timestamp)));
            }

            if (!mdata.ContainsKey(prefix + "Status"))
            {
                AddData(prefix + "Status", dl.Select(x => x.Status.UnderlyingStatus));
            }

            if (!mdata.ContainsKey(prefix + "Error"))
            {
                AddData(prefix + "Error", dl.Select(x => x.Error.UnderlyingError));
            }

            // A missing nullable double becomes NaN before being narrowed to float, so gaps stay
            // visible in MATLAB instead of turning into zeros.
            AddData(prefix + "Battery", dl.Select(x => (float)(x.Battery ?? double.NaN)));
            AddData(prefix + "Heading", dl.Select(x => (float)(x.Heading ?? double.NaN)));
            AddData(prefix + "Pitch", dl.Select(x => (float)(x.Pitch ?? double.NaN)));
            AddData(prefix + "Roll", dl.Select(x => (float)(x.Roll ?? double.NaN)));
            AddData(prefix + "Temperature", dl.Select(x => (float)(x.Temperature ?? double.NaN)));
            AddData(prefix + "Soundspeed", dl.Select(x => (float)(x.SoundSpeed ?? double.NaN)));
            AddData(prefix + "Pressure", dl.Select(x => (float)(x.Pressure ?? double.NaN)));
            // These fields are already float?, so only the NaN fallback is needed.
            AddData(prefix + "RTCTemperature", dl.Select(x => x.RTCTemperature ?? float.NaN));
            AddData(prefix + "MagnetometerTemperature", dl.Select(x => x.MagnetometerTemperature ?? float.NaN));
            AddData(prefix + "TransmitEnergy", dl.Select(x => x.TransmitEnergy ?? float.NaN));
            AddData(prefix + "VelocityRange", dl.Select(x => x.VelocityRange ?? float.NaN));

            // Only the first record is checked to decide whether the magnetometer series is
            // exported.
            if (d.MagneticFlux != null)
            {
                AddData(prefix + "Magnetometer", dl.Select(x => x.MagneticFlux));
            }

            if (d.Acceleration != null)
            {
                AddData(prefix + "Accelerometer", dl.Select(x => x.Acceleration));
            }

            // nBeams bounds every per-beam loop below. Index i picks element i out of each
            // record's array.
            var nBeams = d.NBeams;
            var nCells = d.NCells;
            var coordinateSystem = d.OriginalCoordinateSystem;

            if (d.Velocity != null)
            {
                // The name table depends on the coordinate system and the beam count. For example,
                // XYZ with nBeams 4 uses velXYZ, and XYZ with nBeams 3 uses velXYZ3. Any
                // coordinate system not listed here exports no velocity.
                switch (coordinateSystem)
                {
                    case CoordinateSystem.BEAM:
                        for (var i = 0; i < nBeams; i++)
                        {
                            // ToArray forces the projection to run while i still holds this
                            // iteration's value. A lazy sequence would capture the loop variable
                            // and read it later.
                            AddData(prefix + velBeam[i], dl.Select(x => x.Velocity).Select(y => (float)y.GetValue(i)).ToArray());
                        }

                        break;
                    case CoordinateSystem.XYZ:
                        for (var i = 0; i < nBeams; i++)
                        {
                            AddData(prefix + (nBeams > 3 ? velXYZ : velXYZ3)[i],
                                dl.Select(x => x.Velocity).Select(y => (float)y.GetValue(i)).ToArray());
                        }

                        break;
                    case CoordinateSystem.ENU:
                        for (var i = 0; i < nBeams; i++)
                        {
                            AddData(prefix + (nBeams > 3 ? velENU : velENU3)[i],
                                dl.Select(x => x.Velocity).Select(y => (float)y.GetValue(i)).ToArray());
                        }

                        break;
                    case CoordinateSystem.SDU:
                        for (var i = 0; i < nBeams; i++)
                        {
                            AddData(prefix + (nBeams > 3 ? velSDU : velSDU3)[i],
                                dl.Select(x => x.Velocity).Select(y => (float)y.GetValue(i)).ToArray());
                        }

                        break;
                }
            }

            // The optional per-beam arrays below follow the same pattern: the first record decides
            // whether the field is exported, and nBeams sets how many columns come out of each
            // record.
            if (d.DistBeam != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + distBeam[i], dl.Select(x => x.DistBeam).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.FomBeam != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + fomBeam[i], dl.Select(x => x.FomBeam).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeDiff1Beam != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + dt1Beam[i], dl.Select(x => x.TimeDiff1Beam).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeDiff2Beam != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + dt2Beam[i], dl.Select(x => x.TimeDiff2Beam).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeVelEstBeam != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + timeVelEstBeam[i], dl.Select(x => x.TimeVelEstBeam).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            // These Cartesian arrays use the same beam-count table choice as the XYZ velocity
            // case, with velXYZ for more than three beams and velXYZ3 otherwise.
            if (d.VelXyz != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + (nBeams > 3 ? velXYZ : velXYZ3)[i], dl.Select(x => x.VelXyz).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }
            if (d.FomXyz != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + fomXYZ[i], dl.Select(x => x.FomXyz).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeDiff1Xyz != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + dt1Xyz[i], dl.Select(x => x.TimeDiff1Xyz).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeDiff2Xyz != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + dt2Xyz[i], dl.Select(x => x.TimeDiff2Xyz).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }

            if (d.TimeVelEstXyz != null)
            {
                for (var i = 0; i < nBeams; i++)
                {
                    AddData(prefix + timeVelEstXyz[i], dl.Select(x => x.TimeVelEstXyz).Select(y => (float)y.GetValue(i)).ToArray());
                }
            }
        }

        /// <summary>
        /// Writes raw echo-sounder samples for one prefix. rangeStart is added to every range bin
        /// so that the exported distances are offset by that start value.
        /// </summary>
        private void AddRawEchoSounderData(IEnumerable<RawEchoSounderData> dl, float rangeStart)
        {
            // Time, Status and Error are added only when missing, matching the bottom-track path.
            if (!mdata.ContainsKey(prefix + "Time"))
            {
                AddData(prefix + "Time", dl.Select(x => DateTimeToSerialMatlabTime(x.Timestamp)));
            }

            if (!mdata.ContainsKey(prefix + "Status"))
            {
                AddData(prefix + "Status", dl.Select(x => x.Status.UnderlyingStatus));
            }

            if (!mdata.ContainsKey(prefix + "Error"))
            {
                AddData(prefix + "Error", dl.Select(x => x.Error.UnderlyingError));
            }

            AddData(prefix + "StartIndex", dl.Select(x => x.StartSampleIndex));
            // A missing raw sample rate is exported as NaN.
            AddData(prefix + "SampleRate", dl.Select(x => x.RawSampleRate ?? float.NaN));
            AddData(prefix + "DataI", dl.Select(x => x.Intensity));
            AddData(prefix + "DataQ", dl.Select(x => x.Quality));
            // The ranges come from the first record only, on the basis that every ping shares the
            // same bins. For example, bins 0.5 and 1.0 with rangeStart 2 export as 2.5 and 3.0.
            AddData(prefix + "Range", dl.Select(x => x.Range.Select(y => y + rangeStart)).FirstOrDefault());
            AddData(prefix + "DataMagnitude", dl.Select(x => x.Magnitude));
        }
    }
}
