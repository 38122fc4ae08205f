/*
 * Turns a PdConfig into the instrument configuration model, gives its beam-to-XYZ matrix in jagged
 * and DataMatrix form, and loads a PdConfig from a stream in two ways. ReadPdConfig scans data
 * blocks until hardware, head and user configuration blocks have all been seen. QuickGetConfig
 * instead parses a fixed-length header from the start of the stream. ToInstrumentConfig reads the
 * Length of all three raw configuration arrays, so they must all be set, as ReadPdConfig does
 * before returning a config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Pd.Serializer;
using Calsatra.Driver;
using IInstrumentConfiguration = Calsatra.Core.Data.Pd.Models.IInstrumentConfiguration;
using InstrumentConfiguration = Calsatra.Core.Data.Pd.Models.InstrumentConfiguration;

namespace Calsatra.Core.Data.Pd.Extensions
{
	public static class PdConfigExtensions
	{
		public static IInstrumentConfiguration ToInstrumentConfig(this PdConfig config)
		{
			// Interval getters return seconds, which are turned into TimeSpan values here; sizes
			// and distances are narrowed to float before being stored.
			var ic = new InstrumentConfiguration
			{
				AverageInterval = TimeSpan.FromSeconds(config.GetAverageInterval()),
				BeamToXYZMatrix = config.Beam2XyzArray(),
				BlankingDistance = (float) config.GetBlankingDistance(),
				BoardId = config.GetBoardId(),
				CellSize = (float) config.GetCellSize(),
				CoordinateSystem = (CoordinateSystem) config.GetCoordinateSystem(),
                EnabledAnalogs = (PdAnalogs)config.GetEnabledAnalogsForProfile(),
                EnabledAnalogsWave = (PdAnalogs)config.GetEnabledAnalogsForWaves(),
				Frequency = config.GetFrequency(),
				HeadId = config.GetHeadId(),
				IsWavesEnabled = config.IsWavesEnabled(),
				MeasurementInterval = TimeSpan.FromSeconds(config.GetMeasurementInterval()),
				NBeams = config.GetNBeams(),
				NCells = config.GetNCells()
			};

			ic.Orientation = config.GetOrientationUp() ? PdOrientation.UP : PdOrientation.DOWN;
			ic.Salinity = (float) config.GetSalinity();
			ic.WaveFrequency = (float) config.GetWaveFrequency();
			ic.WaveInterval = config.GetWaveInterval();
			ic.WaveSamples = config.GetWaveSamples();

			ic.IsHRFW = config.IsHrFW();
			ic.IsZCell = config.IsZCell();

			ic.IsAD2CP = config.IsAD2CP();

			var hardwareConfig = config.GetHardwareConfig();
			var headConfig = config.GetHeadConfig();
			var userConfig = config.GetUserConfig();

			// RawData holds the hardware bytes, then the head bytes, then the user bytes. With
			// lengths 10, 20 and 30, the head part starts at 10, the user part starts at 30, and
			// the buffer is 60 bytes long.
			var data = new byte[hardwareConfig.Length + headConfig.Length + userConfig.Length];

			Array.Copy(hardwareConfig, 0, data, 0, hardwareConfig.Length);
			Array.Copy(headConfig, 0, data, hardwareConfig.Length, headConfig.Length);
			Array.Copy(userConfig, 0, data, headConfig.Length + hardwareConfig.Length, userConfig.Length);

			ic.RawData = data;

			return ic;
		}

		/// <summary>
		/// Builds a jagged NBeams×NBeams copy by reading element [i, j] of the Beam2Xyz matrix into
		/// row i, column j, so each row is its own new array.
		/// </summary>
		public static double[][] Beam2XyzArray(this PdConfig config)
		{
			var nbeams = config.GetNBeams();

			var b2x = new double[nbeams][];

			for (var i = 0; i < nbeams; i++)
			{
				b2x[i] = new double[nbeams];
			}

			var barray = config.Beam2Xyz();

			for (var i = 0; i < nbeams; i++)
			{
				for (var j = 0; j < nbeams; j++)
				{
					b2x[i][j] = barray[i, j];
				}
			}

			return b2x;
		}

		/// <summary>
		/// Has the same square shape as Beam2Xyz, but each element of the flat array from
		/// GetBeamToXYZMatrix is narrowed to float, in its original order, before the DataMatrix is
		/// built.
		/// </summary>
		public static DataMatrix<float> Beam2XyzFloat(this PdConfig config)
		{
			var ncolumns = config.GetNBeams();

			var array = config.GetBeamToXYZMatrix();

			var l = new List<float>();

			foreach (var d in array)
			{
				l.Add((float) d);
			}

			return new DataMatrix<float>(ncolumns, ncolumns, l.ToArray());
		}

		public static DataMatrix<double> Beam2Xyz(this PdConfig config)
		{
			var ncolumns = config.GetNBeams();

			return new DataMatrix<double>(ncolumns, ncolumns, config.GetBeamToXYZMatrix());
		}

		/// <summary>
		/// Stops at the first block after which all three configuration parts are known; if a
		/// subtype repeats before that point, the later block replaces the earlier one.
		/// </summary>
		public static PdConfig ReadPdConfig(this Stream stream)
		{
			var e = new StreamSourceBlockEnumerable(Builder.BuildDefaultReader(), stream, 5120);

			byte[] user = null, hardware = null, head = null;
			PdConfig config = null;

			var pos = 0L;

			foreach (var dataBlock in e)
			{
				if (dataBlock.Type.MainType == MainType.BaseData)
				{
					if (dataBlock.Type.SubType == DataBlockTypes.HardwareConfig.SubType)
					{
						hardware = dataBlock.Detach();
					}
					else if (dataBlock.Type.SubType == DataBlockTypes.HeadConfig.SubType)
					{
						head = dataBlock.Detach();
					}
					else if (dataBlock.Type.SubType == DataBlockTypes.UserConfig.SubType)
					{
						user = dataBlock.Detach();
					}
				}

				if (user == null || head == null || hardware == null)
				{
					continue;
				}

				config = new PdConfig();

				config.SetHardwareConfig(hardware);
				config.SetHeadConfig(head);
				config.SetUserConfig(user);

				pos = dataBlock.Position;

				break;
			}

			// The stream is left at the Position of the block that completed the set. If the
			// stream ends first, pos stays 0, the stream rewinds to the start and null is
			// returned.
			stream.Seek(pos, SeekOrigin.Begin);

			return config;
		}

		/// <summary>
		/// Reads only the first 784 bytes, in one Read call; a short read or a failed IsValid check
		/// yields null, and the caller's stream position is restored whenever the method returns.
		/// </summary>
		public static PdConfig QuickGetConfig(this Stream stream)
		{
			PdConfig config = null;

			var origin = stream.Position;

			stream.Seek(0, SeekOrigin.Begin);

			var configLen = 784;

			var buffer = new byte[configLen];

			if (stream.Read(buffer, 0, configLen) == configLen)
			{
				var d = new PdConfig(buffer);

				if (d.IsValid())
				{
					config = d;
				}
			}

			stream.Seek(origin, SeekOrigin.Begin);

			return config;
		}
	}
}
