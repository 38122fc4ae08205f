/*
 * Flattens batches of profile and sensor records into named MATLAB variables, one variable per
 * field, each name starting with the shared prefix. Both methods treat the first record as a
 * template: its null or non-null fields decide which variables are written, and the whole batch is
 * then projected through AddData. Time, status and error variables are skipped when mdata already
 * holds them under the current prefix, so whichever method runs first for a prefix supplies them.
 * Units and descriptions are added on the first call only, guarded by the profileUnits and
 * sensorUnits flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.Models;
using csmatio.common;
using csmatio.io;
using csmatio.types;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.Export
{
	public partial class MatlabExporter : IDisposable, IExporter
	{
        /// <summary>
        /// Writes one batch of profile records, using the first record's beam count, cell count,
        /// coordinate system and present fields for the whole batch.
        /// </summary>
        private void AddProfileData(IEnumerable<ProfileData> dl)
        {
			var d = dl.FirstOrDefault();
			// Units and descriptions use the fixed "Profile_" key rather than prefix, and the flag
			// stays set, so later batches skip this.
			if (!profileUnits)
			{
				profileUnits = true;
				AddUnit("Profile_", d);
				AddDescription("Profile_", d);
			}

			// Time, Status, ExtStatus and Error may already have been written for this prefix, for
			// example by AddSensorData, so they are added only when absent.
			if (!mdata.ContainsKey(prefix + "Time"))
			{
				AddData(prefix + "Time", dl.Select(x => DateTimeToSerialMatlabTime(x.Timestamp)));
            }

            if (!mdata.ContainsKey(prefix + "Status"))
			{
				AddData(prefix + "Status", dl.Select(x => x.Status.UnderlyingStatus));
			}
			if (!mdata.ContainsKey(prefix + "ExtStatus"))
			{
				AddData(prefix + "ExtStatus", dl.Select(x => x.Status.UnderlyingStatus0));
			}

			if (!mdata.ContainsKey(prefix + "Error"))
			{
				AddData(prefix + "Error", dl.Select(x => x.Error.UnderlyingError));
			}
			// These per-record counters and geometry values are written unconditionally.
			// BeamToChannelMapping contributes one array per record, widened to ulong.
			AddData(prefix + "EnsembleCount", dl.Select(x => x.EnsembleCounter));
			AddData(prefix + "NBeams", dl.Select(x => (uint)x.NBeams));
			AddData(prefix + "NCells", dl.Select(x => (uint)x.NCells));
			AddData(prefix + "BeamToChannelMapping", dl.Select(x => x.BeamToChannelMapping.Select(y => (ulong)y).ToArray()));
			
			// Echo-sounder records export their frequency. All other records export ambiguity
			// velocity instead, so exactly one of the two variables is written.
			if (d.Echo != null)
			{
				AddData(prefix + "Frequency", dl.Select(x => x.EchoSounderFrequency));
			}
			else
			{
				AddData(prefix + "AmbiguityVel", dl.Select(x => x.AmbiguityVelocity));
			}            

			 int nBeams = d.NBeams, nCells = d.NCells;
             CoordinateSystem cs = d.OriginalCoordinateSystem;

            // The beam name tables are cloned so the single-beam renaming below changes only this
            // call's copies, not the shared arrays.
            var tempVelBeam = (string[])velBeam.Clone();
			var tempAmpBeam = (string[])ampBeam.Clone();
			var tempCorBeam = (string[])corBeam.Clone();

			if(nBeams == 1) // ex.altimeter => rename to ...5.
			{
				tempVelBeam[0] = "VelBeam5";
				tempAmpBeam[0] = "AmpBeam5";
				tempCorBeam[0] = "CorBeam5";
			}

			if (use3DArrays) //3D arrays
			{
				// Each variable becomes a records × beams × cells array; for example, 10 records
				// with 4 beams and 20 cells give 10×4×20. The velocity name reflects the recorded
				// coordinate system, while amplitude and correlation are always beam data.
				int[] dims = { dl.Count(), nBeams, nCells };
				if (d.Velocity != null)
				{
					switch (cs)
					{
						case CoordinateSystem.BEAM:
							AddData(prefix + "Velocity_Beam", dl.Select(x => x.Velocity).ToList(), dims);
							break;
						case CoordinateSystem.XYZ:
							AddData(prefix + "Velocity_XYZ", dl.Select(x => x.Velocity).ToList(), dims);
							break;
						case CoordinateSystem.ENU:
							AddData(prefix + "Velocity_ENU", dl.Select(x => x.Velocity).ToList(), dims);
							break;
						case CoordinateSystem.SDU:
							AddData(prefix + "Velocity_SDU", dl.Select(x => x.Velocity).ToList(), dims);
							break;
					}
				}
				if (d.Amplitude != null)
				{
					// Raw amplitude counts are converted to dB by RawDataConverter and stored as
					// float.
					AddData(prefix + "Amplitude_Beam", dl.Select(x => x.Amplitude.Select(y => (float)RawDataConverter.RawAmpToDb(y)).ToArray()).ToList(), dims);
				}
				if (d.Correlation != null)
				{
					AddData(prefix + "Correlation_Beam", dl.Select(x => x.Correlation).ToList(), dims);
				}
			}
			else
			{//vector version
				if (d.Velocity != null)
				{

                    // In the vector layout, each beam or component gets its own variable, holding
                    // one per-cell array for each record.
                    switch (cs)
                    {
                        case CoordinateSystem.BEAM:
                            for (int b = 0; b < nBeams; b++)
                                AddData(prefix + tempVelBeam[b], dl.Select(x => x.GetVelocity(b)));
                            break;
                        case CoordinateSystem.XYZ:
                            for (int b = 0; b < nBeams; b++)
                                AddData(prefix + ((nBeams > 3)?velXYZ[b]:velXYZ3[b]), dl.Select(x => x.GetVelocity(b)));
                            break;
                        case CoordinateSystem.ENU:
                            for (int b = 0; b < nBeams; b++)
                                AddData(prefix + ((nBeams > 3) ? velENU[b]: velENU3[b]), dl.Select(x => x.GetVelocity(b)));
                            break;
                        case CoordinateSystem.SDU:
                            // SDU always writes exactly two components, whatever nBeams is.
                            for (int i = 0; i < 2; i++)
                                AddData(prefix + velSDU[i], dl.Select(x => x.GetVelocity(i)));
                            break;
                    }
				}
				if (d.Amplitude != null)
				{
					for (int b = 0; b < nBeams; b++)
						AddData(prefix + tempAmpBeam[b], dl.Select(x => x.GetAmplitude(b).Select(y => (float)RawDataConverter.RawAmpToDb(y)).ToArray()));
				}
				if (d.Correlation != null)
				{
					for (int beam = 0; beam < nBeams; beam++)
						AddData(prefix + tempCorBeam[beam], dl.Select(x => x.GetCorrelation(beam)));
				}
            }

            // The AST fields are checked only when leading-edge altimeter data exists. Missing
            // float values become NaN, while quality and status default to zero.
            if (d.AltimeterDistanceLE != null)
            {
                AddData(prefix + "AltimeterDistanceLE", dl.Select(x => x.AltimeterDistanceLE.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AltimeterQualityLE", dl.Select(x => x.AltimeterQualityLE.GetValueOrDefault()));
                AddData(prefix + "AltimeterStatus", dl.Select(x => x.AltimeterStatus.GetValueOrDefault()));
				if (d.AltimeterDistanceAST != null)
				{
					AddData(prefix + "AltimeterDistanceAST", dl.Select(x => x.AltimeterDistanceAST.GetValueOrDefault(float.NaN)));
					AddData(prefix + "AltimeterQualityAST", dl.Select(x => x.AltimeterQualityAST.GetValueOrDefault()));
					AddData(prefix + "AltimeterTimeOffsetAST", dl.Select(x => x.AltimeterTimeOffsetAST.GetValueOrDefault(float.NaN)));
					AddData(prefix + "AltimeterPressure", dl.Select(x => x.AltimeterPressure.GetValueOrDefault(float.NaN)));
				}
			}
            if (d.AltimeterRawSamples != null)
            {
                // The raw-sample window length comes from the active profile configuration's
                // altimeter start and end. Without a BBP configuration or a matching profile
                // entry, awLen stays 0.
                int currentCfg = d.Status.ActiveConfiguration;
                double awLen = 0;
                if (config is BBPConfiguration bbp && bbp.Deployment.ProfileConfig?[currentCfg] is ProfileConfig pCfg)
                {
                    awLen = pCfg.AltimeterEnd - pCfg.AltimeterStart;
                }

                // Example: start 1 and end 3 give awLen 2; 2 × 10000 / sample distance 100 = 200
                // samples. A null or non-positive sample distance, or awLen 0, gives 0, which
                // means no limit.
                int maxSamples = d.AltimeterSampleDistance > 0 ? (int)Math.Floor((awLen * 10000) / d.AltimeterSampleDistance.Value) : 0;
                // The count is taken from the first record, capped by maxSamples when that is
                // positive.
                int nSamples = maxSamples > 0 ? Math.Min(maxSamples, d.AltimeterRawSamples.Count()) : d.AltimeterRawSamples.Count();
                // Every record is cut to the same nSamples so the rows line up. Missing samples
                // become NaN.
                var rawAn = dl.Select(x => x.AltimeterRawSamples.Take(nSamples).Select(y => y.GetValueOrDefault(float.NaN)).ToArray());
                // Raw altimeter samples are stored under the first amplitude-beam name, which is
                // AmpBeam5 when the batch has a single beam.
                AddData(prefix + tempAmpBeam[0], rawAn);
            }

            // Echo and PercentGood are exported only when the first record carries them.
            if (d.Echo != null)
                AddData(prefix + "Echo", dl.Select(x => x.GetEcho()));

            if (d.PercentGood != null)
				AddData(prefix + "PercentGood", dl.Select(x => x.GetPercentGood()));
        }

        /// <summary>
        /// Writes one batch of sensor records with the same template-record rule as AddProfileData,
        /// and units and descriptions under the fixed "Sensor_" key.
        /// </summary>
        private void AddSensorData(IEnumerable<SensorData> dl)
        {
			var d = dl.FirstOrDefault();

            if (!sensorUnits)
            {
                sensorUnits = true;

                AddUnit("Sensor_", d);
				AddDescription("Sensor_", d);
			}

            // These shared variables are skipped if AddProfileData already wrote them for this
            // prefix.
            if (!mdata.ContainsKey(prefix + "Time"))
            {		
				AddData(prefix + "Time", dl.Select(x => DateTimeToSerialMatlabTime(x.Timestamp)));
            }

			if (!mdata.ContainsKey(prefix + "Status"))
			{
				AddData(prefix + "Status",  dl.Select(x => x.Status.UnderlyingStatus));
			}
            if (!mdata.ContainsKey(prefix + "ExtStatus"))
            {
                AddData(prefix + "ExtStatus", dl.Select(x => x.Status.UnderlyingStatus0));
            }

            if (!mdata.ContainsKey(prefix + "Error"))
			{
				AddData(prefix + "Error", dl.Select(x => x.Error.UnderlyingError));
			}

			// The core sensor channels are always written, one value per record. A missing reading
			// becomes NaN so all columns keep the batch length.
			AddData(prefix + "Battery", dl.Select(x => x.Battery.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Heading", dl.Select(x => x.Heading.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Pitch", dl.Select(x => x.Pitch.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Roll", dl.Select(x => x.Roll.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Temperature", dl.Select(x => x.Temperature.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Soundspeed", dl.Select(x => x.SoundSpeed.GetValueOrDefault(float.NaN)));
			AddData(prefix + "Pressure", dl.Select(x => x.Pressure.GetValueOrDefault(float.NaN)));
            AddData(prefix + "PressureSensorTemperature", dl.Select(x => x.PressureSensorTemperature.GetValueOrDefault(float.NaN)));
            AddData(prefix + "RTCTemperature", dl.Select(x => x.RTCTemperature.GetValueOrDefault(float.NaN)));
            AddData(prefix + "MagnetometerTemperature", dl.Select(x => x.MagnetometerTemperature.GetValueOrDefault(float.NaN)));
            AddData(prefix + "TransmitEnergy", dl.Select(x => x.TransmitEnergy.GetValueOrDefault(float.NaN)));

			// Standard-deviation channels are each written only if the first record has that
			// value; later records lacking it get NaN.
			if(d.StdDevHeading != null)
			{
				AddData(prefix + "Headingstd", dl.Select(x => x.StdDevHeading.GetValueOrDefault(float.NaN)));
			}
			if(d.StdDevPitch != null)
			{
				AddData(prefix + "Pitchstd", dl.Select(x => x.StdDevPitch.GetValueOrDefault(float.NaN)));
			}
			if(d.StdDevRoll != null)
			{
				AddData(prefix + "Rollstd", dl.Select(x => x.StdDevRoll.GetValueOrDefault(float.NaN)));
			}
			if (d.StdDevPressure != null)
			{
				AddData(prefix + "Pressurestd", dl.Select(x => x.StdDevPressure.GetValueOrDefault(float.NaN)));
			}


			// Magnetometer and accelerometer values are exported as each record's vector.
			if (d.MagneticFlux != null)
			{
				AddData(prefix + "Magnetometer", dl.Select(x => x.MagneticFlux));
			}

			if (d.Acceleration != null)
			{
				AddData(prefix + "Accelerometer", dl.Select(x => x.Acceleration));
			}
            // The whole AHRS group depends only on the rotation matrix of the first record. The
            // quaternion and gyro values follow it, with NaN where a record lacks them.
            if (d.AhrsRotMatrix != null)
            {
                AddData(prefix + "AHRSRotationMatrix", dl.Select(x => x.AhrsRotMatrix));
                AddData(prefix + "AHRSQuaternionW", dl.Select(x => x.AhrsQuaternionW.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSQuaternionX", dl.Select(x => x.AhrsQuaternionX.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSQuaternionY", dl.Select(x => x.AhrsQuaternionY.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSQuaternionZ", dl.Select(x => x.AhrsQuaternionZ.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSGyroX", dl.Select(x => x.AhrsGyroX.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSGyroY", dl.Select(x => x.AhrsGyroY.GetValueOrDefault(float.NaN)));
                AddData(prefix + "AHRSGyroZ", dl.Select(x => x.AhrsGyroZ.GetValueOrDefault(float.NaN)));
            }

		}
	}
}
