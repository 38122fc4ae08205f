/*
 * Converts AD2CP driver types into their Pd counterparts (orientation, error flags and status
 * bits) and builds an InstrumentConfiguration from a BBPConfiguration. The analog helpers test
 * only the profile analog mask. A configuration built from a BBPConfiguration sets that mask to 0,
 * so it reports no analogs.
 */
using System;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Orientation = Calsatra.Driver.AD2CP.DataModel.Orientation;

namespace Calsatra.Core.Data.Pd.Models
{
	public static class InstrumentConfigurationExtension
	{
		public static PdOrientation GetPdOrientation(Orientation orientation)
		{
			// The driver's orientation setting: fixed "down" settings (and AHRS, as before) give DOWN, the rest UP.
			switch (orientation)
			{
				case Orientation.ZDOWN:
					return PdOrientation.DOWN;
				case Orientation.XDOWN:
					return PdOrientation.DOWN;
				case Orientation.YDOWN:
					return PdOrientation.DOWN;
				case Orientation.AHRS3D:
					return PdOrientation.DOWN;
				default:
					return PdOrientation.UP;
			}
		}

		/// <summary>
		/// Starts from None and ORs in one Pd flag per matched group: BadPressureSensorData gives
		/// InvalidProfileData, TagBit gives InvalidSensorData, and any of the listed sensor
		/// failures gives TagBit. Several failures together still add TagBit only once.
		/// </summary>
		public static PdErrors GetPdErrors(this InstrumentError error)
		{
			var e = PdErrors.None;

			if (error.Error.HasFlag(InstrumentErrorTypes.BadPressureSensorData))
			{
				e |= PdErrors.InvalidProfileData;
			}

			if (error.Error.HasFlag(InstrumentErrorTypes.TagBit))
			{
				e |= PdErrors.InvalidSensorData;
			}

			if (error.Error.HasFlag(InstrumentErrorTypes.CompassFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.TiltSensorFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.MotionFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.TemperatureSensorFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.AdcTempSensorFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.MainTemperatureSensorFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.PressureSensorFail) ||
			    error.Error.HasFlag(InstrumentErrorTypes.PressureAdcTempSensorFail))
			{
				e |= PdErrors.TagBit;
			}

			return e;
		}

		/// <summary>
		/// Only the down orientation is carried over and every other status field is ignored, so
		/// the result is either None or OrientationDown.
		/// </summary>
		public static PdStatusBits GetPdStatusBits(this InstrumentStatus status)
		{
			var b = PdStatusBits.None;

			if (status.Orientation == Calsatra.Core.Data.Models.Orientation.Down)
			{
				b |= PdStatusBits.OrientationDown;
			}

			return b;
		}

		/// <summary>
		/// Returns true exactly when the Analog1 bit is set in EnabledAnalogs; EnabledAnalogsWave
		/// is not consulted.
		/// </summary>
		public static bool HasAnalog1(this IInstrumentConfiguration config)
		{
			if ((config.EnabledAnalogs & PdAnalogs.Analog1) == 0)
			{
				return false;
			}

			return true;
		}

		public static bool HasAnalog2(this IInstrumentConfiguration config)
		{
			if ((config.EnabledAnalogs & PdAnalogs.Analog2) == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads only the first entry of ProfileConfig, PlanConfig and AvgTransMatrices, so each
		/// must hold at least one element or indexing throws. Wave settings are fixed at 3600, 1024
		/// and 1 with waves disabled, and RawData is null.
		/// </summary>
		public static IInstrumentConfiguration ToInstrumentConfig(this IInstrumentConfiguration config,
			BBPConfiguration bbpconfig, bool isZCell)
		{
			return new InstrumentConfiguration()
			{
				BoardId = bbpconfig.Details.Hardware.DigitalBoardRev,
				HeadId = bbpconfig.Details.Id.SerialNumber.ToString(),
				Frequency = bbpconfig.Details.Sensors.Frequency,
				AverageInterval = TimeSpan.FromSeconds(bbpconfig.Deployment.ProfileConfig[0].AverageInterval),
				MeasurementInterval = TimeSpan.FromSeconds(bbpconfig.Deployment.PlanConfig[0].ProfileInterval),
				NCells = bbpconfig.Deployment.ProfileConfig[0].NCells,
				NBeams = bbpconfig.Deployment.ProfileConfig[0].NBeams,
				BeamToXYZMatrix = bbpconfig.AvgTransMatrices[0].Matrix.Flatten<double>().ToJagged(),

				Orientation = GetPdOrientation(bbpconfig.Details.Instrument.Orientation),
				CellSize = bbpconfig.Deployment.ProfileConfig[0].CellSize,
				BlankingDistance = bbpconfig.Deployment.ProfileConfig[0].BlankingDistance,
				IsWavesEnabled = false,
				WaveInterval = 3600,
				WaveSamples = 1024,
				WaveFrequency = 1,
				CoordinateSystem = bbpconfig.Deployment.ProfileConfig[0].CoordSystem,
				Salinity = bbpconfig.Deployment.PlanConfig[0].Salinity,
				EnabledAnalogs = 0,
				EnabledAnalogsWave = 0,
				IsHRFW = false,
				IsZCell = isZCell,
				IsAD2CP = false,
				RawData = null
			};
		}
	}
}
