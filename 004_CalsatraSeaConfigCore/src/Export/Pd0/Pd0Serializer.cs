/*
 * Builds binary ensemble messages from an instrument configuration plus either one profile record
 * or one bottom-track record. Each message has a header with id 0x7F7F, a table of 16-bit offsets
 * (one per data block), the data blocks themselves, two zero padding bytes and a 16-bit byte-sum
 * checksum. The fixed leader, variable leader and bottom-track parts are filled into structs and
 * turned into bytes with SerializeMessage, while the per-cell profile arrays are written directly
 * with a BinaryWriter. The order inside each Serialize overload matters: all blocks are built
 * first, the header counts are then finalized and serialized, the message is assembled, and only
 * at the end are the length bytes patched and the checksum computed over everything before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsatra.Driver.AD2CP.DataModel;
using System.Runtime.InteropServices;
using Calsatra.Core.Data.Models;
using Calsatra.AD2CP.Shared;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>
    /// Holds no fields, so each call works only on its arguments and on local buffers it creates
    /// itself.
    /// </summary>
    public static class Pd0Serializer
    {
        /// <summary>
        /// Returns the struct's marshaled bytes. It copies the value into a temporary unmanaged
        /// block and then back into a managed array, so the layout is the one the marshaler
        /// produces for T.
        /// </summary>
        public static byte[] SerializeMessage<T>(T msg) where T: struct
        {
            // Marshal.SizeOf gives the marshaled size, which sets the length of the returned array
            // and can differ from the struct's managed size.
            int structSize = Marshal.SizeOf(msg);
            var bytes = new Byte[structSize];

            var buff = Marshal.AllocHGlobal(structSize);
            Marshal.StructureToPtr(msg, buff, true);
            Marshal.Copy(buff, bytes, 0, structSize);
            // The unmanaged block is not garbage collected, so it is released here once its
            // contents have been copied into the managed array.
            Marshal.FreeHGlobal(buff);

            return bytes;
        }


        /// <summary>
        /// Builds one ensemble from a profile record. It always writes the fixed and variable
        /// leaders and adds a velocity, correlation, amplitude or percent-good block only when that
        /// array is present. The low 16 bits of ensembleCounter become the ensemble number and bits
        /// 16 to 23 go into the variable leader's MSB byte.
        /// </summary>
        public static byte[] Serialize(BBPConfiguration config, SensorData sensor, ProfileData profile, int ensembleCounter = 0)
        {
            // NDataTypes and Size are only starting values here. They are raised below as blocks
            // are added, so the header must not be serialized until every block exists.
            var header = new Pd0Header()
            {
                Id = 0x7F7F,
                NDataTypes = 0,
                Size = 6
            };

            int profileSlot = 0; // There max be multiple profile configuration, but currently only exports first slot

            var dataStructs = new List<byte[]>();

            // A null bottom-track argument makes BuildFixedLeader take the up/down acceleration
            // test from the sensor record and keep the beam and cell counts from the
            // configuration.
            dataStructs.Add(SerializeMessage(BuildFixedLeader(config, sensor, null, profileSlot)));
            header.NDataTypes++;

            dataStructs.Add(SerializeMessage(BuildVariableLeader(config, sensor, profileSlot, ensembleCounter)));
            header.NDataTypes++;

            // Optional blocks are added in a fixed order: velocity, correlation, amplitude,
            // percent good. The offset table written below follows this list order, so reordering
            // these checks changes where each block sits in the message.
            if (profile.Velocity != null)
            {
                dataStructs.Add(BuildVelocityData(profile));
                header.NDataTypes += 1;
            }

            if (profile.Correlation != null)
            {
                dataStructs.Add(BuildCorrelationData(profile));
                header.NDataTypes += 1;
            }

            if (profile.Amplitude != null)
            {
                dataStructs.Add(BuildAmplitudeData(profile));
                header.NDataTypes += 1;
            }

            if (profile.PercentGood != null)
            {
                dataStructs.Add(BuildPercentGoodData(profile));
                header.NDataTypes += 1;
            }

            // Each block adds its own length plus 2 bytes for its offset entry. For example, a
            // starting Size of 6 with blocks of 59 and 65 bytes grows to 6+61+67 = 134, then 136
            // after the padding step.
            for(int i = 0;i< dataStructs.Count;i++)
            {
                header.Size += (ushort)(sizeof(ushort) + dataStructs[i].Length); // Adress offsets
            }
            header.Size += 2; // End padding

            // The header is serialized only now, because SerializeMessage copies the field values
            // at call time. Bytes made earlier would miss the final NDataTypes and Size.
            var headerBytes = SerializeMessage(header);

            ushort checksum = 0x0;
            ushort padding = 0x0;
            byte[] completeMsg;

            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    // Build header
                    msgWriter.Write(headerBytes);

                    // The first block begins right after the header and the offset table. For
                    // example, a 6-byte header with three blocks of 59, 65 and 82 bytes gives
                    // offsets 12, 71 and 136. Each offset is cast to ushort, so anything past
                    // 65535 keeps only its low 16 bits.
                    int addressOffset = headerBytes.Length + dataStructs.Count * sizeof(ushort);

                    // Create data type address offsets
                    for(int i=0;i< dataStructs.Count; i++)
                    {
                        msgWriter.Write((ushort)addressOffset);
                        addressOffset += dataStructs[i].Length;
                    }

                    // Blocks are written in the same order as their offsets, so each offset points
                    // at the block written at that position.
                    for (int i = 0; i < dataStructs.Count; i++)
                    {
                        msgWriter.Write(dataStructs[i]);
                    }

                    // The padding and a zero checksum are written now so the array already has its
                    // final length. The checksum bytes are replaced once the sum is known.
                    msgWriter.Write(padding);
                    msgWriter.Write(checksum);
                }
                completeMsg = msgStream.ToArray();
            }

            // The length counts every byte except the trailing two checksum bytes. For example, a
            // 300-byte array gives msgSize 298.
            var msgSize = completeMsg.Length - 2; // Remove the 2-byte placeholder CRC16

            // Bytes 2 and 3 of the serialized header are overwritten with msgSize, low byte first.
            // Only 16 bits are kept, so a length above 65535 wraps.
            completeMsg[2] = (byte)( msgSize       & 0xFF);
            completeMsg[3] = (byte)((msgSize >> 8) & 0xFF);

            // The checksum is the sum of all bytes before the last two, reduced to 16 bits by the
            // ushort cast. For example, a byte sum of 70000 gives 70000 - 65536 = 4464 (0x1170).
            checksum = (ushort)completeMsg.Take(completeMsg.Length - 2).Sum(x => (ushort)x);

            // Stored low byte first, so 0x1170 ends the message as 0x70, 0x11.
            completeMsg[completeMsg.Length - 2] = (byte)( checksum       & 0xFF);
            completeMsg[completeMsg.Length - 1] = (byte)((checksum >> 8) & 0xFF);

            return completeMsg;
        }


        /// <summary>
        /// Builds one bottom-track ensemble. It always has exactly three blocks: fixed leader,
        /// variable leader and bottom track. The header Size starts at 3 here rather than 6, and
        /// the rest of the assembly matches the profile overload.
        /// </summary>
        public static byte[] Serialize(BBPConfiguration config, BottomTrackData bottomtrack, int ensembleCounter = 0)
        {
            var header = new Pd0Header()
            {
                Id = 0x7F7F,
                NDataTypes = 0,
                Size = 3
            };

            int profileSlot = 0; // There max be multiple profile configuration, but currently only exports first slot

            var dataStructs = new List<byte[]>();

            // A null sensor argument makes BuildFixedLeader read the acceleration from this record
            // and replace the configured beam and cell counts with the record's NBeams and NCells.
            dataStructs.Add(SerializeMessage(BuildFixedLeader(config, null, bottomtrack, profileSlot)));
            header.NDataTypes++;

            // This calls the BottomTrackData overload of BuildVariableLeader, which writes zeros
            // for the fields this record does not carry.
            dataStructs.Add(SerializeMessage(BuildVariableLeader(config, bottomtrack, profileSlot, ensembleCounter)));
            header.NDataTypes++;

            // The bottom-track struct goes through the same marshaling as the leaders, so its
            // length is its marshaled size.
            dataStructs.Add(SerializeMessage(BuildBottomTrackData(bottomtrack)));
            header.NDataTypes++;

            // With three blocks, Size becomes 3 plus, for each block, 2 offset bytes and its
            // length, plus 2 for the end padding.
            for (int i = 0; i < dataStructs.Count; i++)
            {
                header.Size += (ushort)(sizeof(ushort) + dataStructs[i].Length); // Adress offsets
            }
            header.Size += 2; // End padding

            var headerBytes = SerializeMessage(header);

            ushort checksum = 0x0;
            ushort padding = 0x0;
            byte[] completeMsg;

            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    // Build header
                    msgWriter.Write(headerBytes);

                    int addressOffset = headerBytes.Length + dataStructs.Count * sizeof(ushort);

                    // Create data type address offsets
                    for (int i = 0; i < dataStructs.Count; i++)
                    {
                        msgWriter.Write((ushort)addressOffset);
                        addressOffset += dataStructs[i].Length;
                    }

                    for (int i = 0; i < dataStructs.Count; i++)
                    {
                        msgWriter.Write(dataStructs[i]);
                    }

                    msgWriter.Write(padding);
                    msgWriter.Write(checksum);
                }
                completeMsg = msgStream.ToArray();
            }

            // Length patching and checksum work exactly as in the profile overload: bytes 2 and 3
            // receive the length without the checksum, then the 16-bit byte sum is stored low byte
            // first.
            var msgSize = completeMsg.Length - 2; // Remove the 2-byte placeholder CRC16

            completeMsg[2] = (byte)(msgSize & 0xFF);
            completeMsg[3] = (byte)((msgSize >> 8) & 0xFF);

            checksum = (ushort)completeMsg.Take(completeMsg.Length - 2).Sum(x => (ushort)x);

            completeMsg[completeMsg.Length - 2] = (byte)(checksum & 0xFF);
            completeMsg[completeMsg.Length - 1] = (byte)((checksum >> 8) & 0xFF);

            return completeMsg;
        }


        /// <summary>
        /// Writes id 0x0100 and then, for each cell, four 16-bit velocities (one per beam slot).
        /// The block is therefore 2 + NCells × 8 bytes, and with zero cells it holds only the id.
        /// </summary>
        static byte[] BuildVelocityData(ProfileData profile)
        {
            byte[] data;
            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    msgWriter.Write((ushort)0x0100); // Header id
                    for (int nc = 0; nc < profile.NCells; nc++)
                    {
                        for (int b = 0; b < 4; b++) // Maximum number of supported beams
                        {
                            // Cells are passed to GetVelocity as 1-based indices. Each value is
                            // scaled by 1000, so 0.25 becomes 250, and a missing value becomes 0.
                            // Beam slots at or above NBeams get -32768.
                            msgWriter.Write(b < profile.NBeams ? (Int16)(1000 * (float)profile.GetVelocity(b, nc + 1).GetValueOrDefault(0f)) : (Int16)(-32768));
                        }
                    }
                }
                data = msgStream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Writes id 0x0200 and then, for each cell, four one-byte correlations, giving 2 + NCells
        /// × 4 bytes.
        /// </summary>
        static byte[] BuildCorrelationData(ProfileData profile)
        {
            byte[] data;
            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    msgWriter.Write((ushort)0x0200); // Header id
                    for (int nc = 0; nc < profile.NCells; nc++)
                    {
                        for (int b = 0; b < 4; b++) // Maximum number of supported beams
                        {
                            // The value is scaled by 2.55 and truncated by the byte cast, so 100
                            // becomes 255 and 50 becomes 127 (from 127.5). Missing values and beam
                            // slots beyond NBeams give 0.
                            msgWriter.Write(b < profile.NBeams ? (byte)(2.55f * profile.GetCorrelation(b, nc + 1).GetValueOrDefault((byte)0)) : (byte)0);
                        }
                    }
                }
                data = msgStream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Writes id 0x0300 and then, for each cell, four amplitude bytes copied unscaled. Missing
        /// values and beam slots beyond NBeams give 0.
        /// </summary>
        static byte[] BuildAmplitudeData(ProfileData profile)
        {
            byte[] data;
            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    msgWriter.Write((ushort)0x0300); // Header id
                    for (int nc = 0; nc < profile.NCells; nc++)
                    {
                        for (int b = 0; b < 4; b++) // Maximum number of supported beams
                        {
                            msgWriter.Write(b < profile.NBeams ? profile.GetAmplitude(b, nc + 1).GetValueOrDefault((byte)0) : (byte)0);
                        }
                    }
                }
                data = msgStream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Writes id 0x0400 and then, for each cell, four percent-good bytes, giving 2 + NCells × 4
        /// bytes.
        /// </summary>
        static byte[] BuildPercentGoodData(ProfileData profile)
        {
            byte[] data;
            using (var msgStream = new MemoryStream())
            {
                using (var msgWriter = new BinaryWriter(msgStream))
                {
                    msgWriter.Write((ushort)0x0400); // Header id
                    for (int nc = 0; nc < profile.NCells; nc++)
                    {
                        for (int b = 0; b < 4; b++) // Maximum number of supported beams
                        {
                            // GetPercentGood takes only the cell index, so every beam slot below
                            // NBeams gets the same value for that cell. A missing value becomes
                            // 100, and slots beyond NBeams get 0.
                            msgWriter.Write(b < profile.NBeams ? profile.GetPercentGood(nc + 1).GetValueOrDefault((byte)100) : (byte)0);
                        }
                    }
                }
                data = msgStream.ToArray();
            }
            return data;
        }

        /// <summary>
        /// Fills the bottom-track struct from one record. Configuration-like fields get fixed
        /// constants. Per-beam range, velocity, correlation, amplitude and percent good come from
        /// the record by one of two rules chosen by DvlStatus.Valid. The reference-layer fields
        /// come from the water-track window when water-track velocity is present.
        /// </summary>
        static Pd0BottomTrack BuildBottomTrackData(BottomTrackData bottomtrack)
        {
            // Copy the Pd0Bottomtrack struct from a ptr like this since the msg contains its own size
            IntPtr msgPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Pd0BottomTrack)));
            var btMsg = (Pd0BottomTrack)Marshal.PtrToStructure(msgPtr, typeof(Pd0BottomTrack));

            // These settings are constants, not values read from the configuration.
            btMsg.BottomTrackId = 0x600;
            btMsg.PingsPerEnsemble = 1;
            btMsg.DelayBeforeReAcquire = 0;
            btMsg.CorrectionMagnitudeMin = 220;
            btMsg.EvaluationAmplitudeMin = 30;
            btMsg.PercentGoodMin = 0;
            btMsg.Mode = 5; // 5 is code for low resolution/long range
            btMsg.ErrorVelocityMax = 1000;
            btMsg.Reserved1 = (uint)0x0;


            // A Valid value of zero selects the branch that uses all four beams unconditionally.
            // Any nonzero value selects the branch where each beam's range, velocity and percent
            // good depend on that beam's flag.
            if (bottomtrack.DvlStatus.Valid == 0)
            {
                // New firmware, doesn't support 'Good Beam' flags, assume 4 beam

                int[] bt_beam_range_cm = new int[4] {
                    (int)Math.Round(100 * bottomtrack.DistBeam[0].Value),
                    (int)Math.Round(100 * bottomtrack.DistBeam[1].Value),
                    (int)Math.Round(100 * bottomtrack.DistBeam[2].Value),
                    (int)Math.Round(100 * bottomtrack.DistBeam[3].Value)
                };
                // Ranges are scaled by 100 and rounded, and negative results are clamped to 0. For
                // example, 1.234 gives 123 and -0.5 gives 0.
                uint[] bt_beam_range = new uint[4] {
                    (uint)(bt_beam_range_cm[0] > 0 ? bt_beam_range_cm[0] : 0),
                    (uint)(bt_beam_range_cm[1] > 0 ? bt_beam_range_cm[1] : 0),
                    (uint)(bt_beam_range_cm[2] > 0 ? bt_beam_range_cm[2] : 0),
                    (uint)(bt_beam_range_cm[3] > 0 ? bt_beam_range_cm[3] : 0)
                };

                // Pack range values into LSB and MSB part
                btMsg.RangeLsb[0] = (UInt16)(bt_beam_range[0] & 0xFFFF);
                btMsg.RangeLsb[1] = (UInt16)(bt_beam_range[1] & 0xFFFF);
                btMsg.RangeLsb[2] = (UInt16)(bt_beam_range[2] & 0xFFFF);
                btMsg.RangeLsb[3] = (UInt16)(bt_beam_range[3] & 0xFFFF);

                // The range is split into a low 16-bit part and a high byte. For example, 70000
                // gives RangeLsb 4464 and RangeMsb 1.
                btMsg.RangeMsb[0] = (byte)(bt_beam_range[0] >> 16);
                btMsg.RangeMsb[1] = (byte)(bt_beam_range[1] >> 16);
                btMsg.RangeMsb[2] = (byte)(bt_beam_range[2] >> 16);
                btMsg.RangeMsb[3] = (byte)(bt_beam_range[3] >> 16);

                int[] bt_beam_velocity = new int[4] {
                    (int)(-Math.Round(1000 * bottomtrack.Velocity[0].Value)),
                    (int)(-Math.Round(1000 * bottomtrack.Velocity[1].Value)),
                    (int)(-Math.Round(1000 * bottomtrack.Velocity[2].Value)),
                    (int)(-Math.Round(1000 * bottomtrack.Velocity[3].Value))
                };

                // Velocities are scaled by 1000 and negated, so 0.5 becomes -500. Any result with
                // a magnitude of 32768 or more is replaced by -32768 instead of being wrapped by
                // the short cast.
                btMsg.Velocity[0] = (short)(Math.Abs(bt_beam_velocity[0]) < 32768 ? bt_beam_velocity[0] : -32768);
                btMsg.Velocity[1] = (short)(Math.Abs(bt_beam_velocity[1]) < 32768 ? bt_beam_velocity[1] : -32768);
                btMsg.Velocity[2] = (short)(Math.Abs(bt_beam_velocity[2]) < 32768 ? bt_beam_velocity[2] : -32768);
                btMsg.Velocity[3] = (short)(Math.Abs(bt_beam_velocity[3]) < 32768 ? bt_beam_velocity[3] : -32768);

                // Correlation is rescaled from 0 to 100 onto 0 to 255 and rounded, so 80 gives
                // 204. A null correlation array gives 0 for every beam.
                btMsg.Correlation[0] = (byte)(bottomtrack.Correlation != null ? Math.Round( (bottomtrack.Correlation[0] * 255.0) / 100) : 0);
                btMsg.Correlation[1] = (byte)(bottomtrack.Correlation != null ? Math.Round( (bottomtrack.Correlation[1] * 255.0) / 100) : 0);
                btMsg.Correlation[2] = (byte)(bottomtrack.Correlation != null ? Math.Round( (bottomtrack.Correlation[2] * 255.0) / 100) : 0);
                btMsg.Correlation[3] = (byte)(bottomtrack.Correlation != null ? Math.Round( (bottomtrack.Correlation[3] * 255.0) / 100) : 0);

                // Amplitude is copied as is, or 0 for every beam when the array is null.
                btMsg.EvalAmp[0] = (byte)(bottomtrack.Amplitude != null ? bottomtrack.Amplitude[0] : 0);
                btMsg.EvalAmp[1] = (byte)(bottomtrack.Amplitude != null ? bottomtrack.Amplitude[1] : 0);
                btMsg.EvalAmp[2] = (byte)(bottomtrack.Amplitude != null ? bottomtrack.Amplitude[2] : 0);
                btMsg.EvalAmp[3] = (byte)(bottomtrack.Amplitude != null ? bottomtrack.Amplitude[3] : 0);

                // Since the new firmware does not support the goodness flags, assume 100 percent.
                btMsg.PercentGood[0] = (byte)(100);
                btMsg.PercentGood[1] = (byte)(100);
                btMsg.PercentGood[2] = (byte)(100);
                btMsg.PercentGood[3] = (byte)(100);
            }
            else
            {
                // Old firmware (conventional 4 beam or internal 3 beam interpreted as 4 beam)
                ushort[] bt_beam_range = new ushort[4] {
                (ushort)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam1DistValid) ? Math.Round(100 * bottomtrack.DistBeam[0].Value) : 0),
                (ushort)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam2DistValid) ? Math.Round(100 * bottomtrack.DistBeam[1].Value) : 0),
                (ushort)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam3DistValid) ? Math.Round(100 * bottomtrack.DistBeam[2].Value) : 0),
                (ushort)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam4DistValid) ? Math.Round(100 * bottomtrack.DistBeam[3].Value) : 0) 
            };

                // Pack range values into LSB and MSB part
                btMsg.RangeLsb[0] = (UInt16)(bt_beam_range[0] & 0xFFFF);
                btMsg.RangeLsb[1] = (UInt16)(bt_beam_range[1] & 0xFFFF);
                btMsg.RangeLsb[2] = (UInt16)(bt_beam_range[2] & 0xFFFF);
                btMsg.RangeLsb[3] = (UInt16)(bt_beam_range[3] & 0xFFFF);

                btMsg.RangeMsb[0] = (byte)(bt_beam_range[0] >> 16);
                btMsg.RangeMsb[1] = (byte)(bt_beam_range[1] >> 16);
                btMsg.RangeMsb[2] = (byte)(bt_beam_range[2] >> 16);
                btMsg.RangeMsb[3] = (byte)(bt_beam_range[3] >> 16);

                // A beam whose velocity flag is clear gets -32768. Otherwise the value is scaled
                // by 1000 and negated as in the other branch, but without the magnitude test
                // before the Int16 cast.
                btMsg.Velocity[0] = (Int16)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam1VelValid) ? -Math.Round(1000 * bottomtrack.Velocity[0].Value) : -32768);
                btMsg.Velocity[1] = (Int16)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam2VelValid) ? -Math.Round(1000 * bottomtrack.Velocity[1].Value) : -32768);
                btMsg.Velocity[2] = (Int16)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam3VelValid) ? -Math.Round(1000 * bottomtrack.Velocity[2].Value) : -32768);
                btMsg.Velocity[3] = (Int16)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam4VelValid) ? -Math.Round(1000 * bottomtrack.Velocity[3].Value) : -32768);
                
                // Uses the same 255/100 rescaling as the first branch.
                btMsg.Correlation[0] = (byte)Math.Round((bottomtrack.Correlation[0] * 255.0) / 100);
                btMsg.Correlation[1] = (byte)Math.Round((bottomtrack.Correlation[1] * 255.0) / 100);
                btMsg.Correlation[2] = (byte)Math.Round((bottomtrack.Correlation[2] * 255.0) / 100);
                btMsg.Correlation[3] = (byte)Math.Round((bottomtrack.Correlation[3] * 255.0) / 100);

                btMsg.EvalAmp[0] = bottomtrack.Amplitude[0];
                btMsg.EvalAmp[1] = bottomtrack.Amplitude[1];
                btMsg.EvalAmp[2] = bottomtrack.Amplitude[2];
                btMsg.EvalAmp[3] = bottomtrack.Amplitude[3];

                // Percent good follows the velocity flag rather than the distance flag: 100 when
                // the beam's velocity is valid, otherwise 0.
                btMsg.PercentGood[0] = (byte)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam1VelValid) ? 100 : 0);
                btMsg.PercentGood[1] = (byte)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam2VelValid) ? 100 : 0);
                btMsg.PercentGood[2] = (byte)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam3VelValid) ? 100 : 0);
                btMsg.PercentGood[3] = (byte)(bottomtrack.DvlStatus.Valid.HasFlag(DvlValidTypes.Beam4VelValid) ? 100 : 0);
            }

            // A null WaterTrackVelocity array selects empty reference-layer fields: zero layer
            // bounds and a velocity of -32768 in every slot.
            if (bottomtrack.WaterTrackVelocity == null)
            {
                // Water track is not turned on
                btMsg.RefLayerMin = 0;
                btMsg.RefLayerNear = 0;
                btMsg.RefLayerFar = 0;
                btMsg.MaxDepth = 0;
                for (int i = 0; i < 4; i++)
                {
                    btMsg.RefLayerVelocity[i] = (short)(-32768);
                    btMsg.RefCorrelation[i] = 0;
                    btMsg.RefInt[i] = 0;
                    btMsg.RefPercentGood[i] = 0;
                }
            }
            else // Fill in water track data
            {
                // The window start and end are averaged over all four beams. For example, starts
                // of 2.0, 2.2, 2.4 and 2.6 average to 2.3, which becomes RefLayerNear 23 after
                // scaling by 10.
                float avg_near_cell = 0;
                float avg_far_cell = 0;

                for(int i = 0; i < 4; i++)
                {
                    avg_near_cell += bottomtrack.WindowStart[i].Value;
                    avg_far_cell += bottomtrack.WindowEnd[i].Value;
                }
                avg_near_cell /= 4;
                avg_far_cell /= 4;

                // RefLayerMin is the scaled average window length. With an average start of 2.3
                // and end of 4.5 it is round(10 × 2.2) = 22, and RefLayerFar is 45.
                btMsg.RefLayerMin = (ushort)(Math.Round(10 * (avg_far_cell - avg_near_cell)));
                btMsg.RefLayerNear = (ushort)(Math.Round(10 * (avg_near_cell)));
                btMsg.RefLayerFar = (ushort)(Math.Round(10 * (avg_far_cell)));
                btMsg.MaxDepth = (ushort)0x0; // Currently not supported in non-cross platform model
                // Water-track velocities use the same scale by 1000 and negation as the
                // bottom-track velocities, with no substitution for out-of-range values.
                btMsg.RefLayerVelocity[0] = (short)(-Math.Round(1000 * bottomtrack.WaterTrackVelocity[0].Value));
                btMsg.RefLayerVelocity[1] = (short)(-Math.Round(1000 * bottomtrack.WaterTrackVelocity[1].Value));
                btMsg.RefLayerVelocity[2] = (short)(-Math.Round(1000 * bottomtrack.WaterTrackVelocity[2].Value));
                btMsg.RefLayerVelocity[3] = (short)(-Math.Round(1000 * bottomtrack.WaterTrackVelocity[3].Value));
                btMsg.RefCorrelation[0] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefCorrelation[1] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefCorrelation[2] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefCorrelation[3] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefInt[0] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefInt[1] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefInt[2] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefInt[3] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefPercentGood[0] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefPercentGood[1] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefPercentGood[2] = (byte)0x0; // Currently not supported in non-cross platform model
                btMsg.RefPercentGood[3] = (byte)0x0; // Currently not supported in non-cross platform model
            }

            // These fields are zero in both firmware branches and whether or not water track is
            // present.
            btMsg.RssiAmp[0] = (byte)0x0; // Currently not supported in non-cross platform model
            btMsg.RssiAmp[1] = (byte)0x0; // Currently not supported in non-cross platform model
            btMsg.RssiAmp[2] = (byte)0x0; // Currently not supported in non-cross platform model
            btMsg.RssiAmp[3] = (byte)0x0; // Currently not supported in non-cross platform model
            btMsg.Gain = (byte)0x0; // Currently not supported in non-cross platform model
            btMsg.Reserved2 = (uint)0x0; // Currently not supported in non-cross platform model


            // btMsg is a separate struct value produced by PtrToStructure, so freeing the
            // unmanaged block here leaves the returned value intact.
            Marshal.FreeHGlobal(msgPtr);

            return btMsg;
        }


        /// <summary>
        /// Fills the fixed leader from the configuration slot pIdx. Geometry comes from the profile
        /// settings when profiling is enabled and from the burst settings otherwise. A bottom-track
        /// record then overrides the beam and cell counts, and the sensor flags are built from the
        /// instrument's sensor list.
        /// </summary>
        static Pd0FixedLeader BuildFixedLeader(BBPConfiguration config, SensorData sensor, BottomTrackData bottomtrack, int pIdx)
        {
            // FWVersion is split into its high byte (version) and low byte (revision). For
            // example, 0x0215 gives version 2 and revision 0x15.
            var msg = new Pd0FixedLeader()
            {
                Id = 0,
                CpuFWVersion = (byte)((config.Details.Hardware.FWVersion >> 8) & 0xFF),
                CpuFWRevision = (byte)(config.Details.Hardware.FWVersion & 0xFF),
            };

            // Frequencies that share a case share a configuration word. Any frequency not listed
            // leaves SystemConfiguration unchanged.
            switch (config.Details.Sensors.Frequency)
            {
                case 55:
                case 75:
                    msg.SystemConfiguration = 0x0108;
                    break;
                case 100:
                case 250:
                    msg.SystemConfiguration = 0x110A;
                    break;
                case 500:
                    msg.SystemConfiguration = 0x130B;
                    break;
                case 1000:
                    msg.SystemConfiguration = 0x130C;
                    break;
            }

            // Add cell measurement flag
            if (sensor != null)
            {
                // A non-null sensor record takes precedence, so the bottom-track acceleration is
                // examined only when sensor is null. Bit 0x0080 is set when the third acceleration
                // component is positive.
                if (sensor.Acceleration[2] > 0.0f)
                {
                    msg.SystemConfiguration |= 0x0080;
                }
            }
            else if (bottomtrack != null)
            {
                if (bottomtrack.Acceleration[2] > 0.0f)
                {
                    msg.SystemConfiguration |= 0x0080;
                }
            }

            msg.RealSimulatedFlag = 0x00;
            msg.LagLength = 0x00;
            msg.CoordinateTransform = 0x0000;

            // If profiling data is available, use profiling data OW use burst settings
            if (config.Deployment.PlanConfig[pIdx].ProfileEnabled)
            {
                // Lengths are scaled by 100 and truncated by the ushort cast. For example, a cell
                // size of 2.0 gives 200.
                msg.NBeams = (byte)config.Deployment.ProfileConfig[pIdx].NBeams;
                msg.NCells = (byte)config.Deployment.ProfileConfig[pIdx].NCells;
                msg.PingsPerEnsemble = config.Deployment.ProfileConfig[pIdx].NPings;
                msg.DepthCellLength = (ushort)(config.Deployment.ProfileConfig[pIdx].CellSize * 100);
                msg.BlankingAfterTransmit = (ushort)(config.Deployment.ProfileConfig[pIdx].BlankingDistance * 100);
                // Bin1Distance is the blanking distance plus half a cell on the same ×100 scale.
                // For example, blanking 0.5 with cell size 2.0 gives 50 + 100 = 150.
                msg.Bin1Distance = (ushort)(config.Deployment.ProfileConfig[pIdx].BlankingDistance * 100 + config.Deployment.ProfileConfig[pIdx].CellSize * 50);
                // Power level is offset by 128 before the byte cast, so a level of 0 becomes 128
                // and -20 becomes 108.
                msg.SystemPower = (byte)(config.Deployment.ProfileConfig[pIdx].PowerLevel + 128);

                // BEAM, XYZ and ENU map to 0x0000, 0x000D and 0x001D. Any other system keeps the
                // 0x0000 set earlier.
                switch (config.Deployment.ProfileConfig[pIdx].CoordSystem)
                {
                    case CoordinateSystem.BEAM:
                        msg.CoordinateTransform = 0x0000;
                        break;
                    case CoordinateSystem.XYZ:
                        msg.CoordinateTransform = 0x000D;
                        break;
                    case CoordinateSystem.ENU:
                        msg.CoordinateTransform = 0x001D;
                        break;
                    default: break;
                }
            }
            else
            {
                // The burst path always reports four beams. Everything else is read from the burst
                // slot in the same way as in the profile path.
                msg.NBeams = (byte)4;
                msg.NCells = (byte)config.Deployment.BurstConfig[pIdx].NCells;
                msg.PingsPerEnsemble = config.Deployment.BurstConfig[pIdx].NPings;
                msg.DepthCellLength = (ushort)(config.Deployment.BurstConfig[pIdx].CellSize * 100);
                msg.BlankingAfterTransmit = (ushort)(config.Deployment.BurstConfig[pIdx].BlankingDistance * 100);
                msg.Bin1Distance = (ushort)(config.Deployment.BurstConfig[pIdx].BlankingDistance * 100 + config.Deployment.BurstConfig[pIdx].CellSize * 50);
                msg.SystemPower = (byte)(config.Deployment.BurstConfig[pIdx].PowerLevel + 128);

                switch (config.Deployment.BurstConfig[pIdx].CoordSystem)
                {
                    case CoordinateSystem.BEAM:
                        msg.CoordinateTransform = 0x0000;
                        break;
                    case CoordinateSystem.XYZ:
                        msg.CoordinateTransform = 0x000D;
                        break;
                    case CoordinateSystem.ENU:
                        msg.CoordinateTransform = 0x001D;
                        break;
                }
            }

            // For bottom-track exports, the record's beam and cell counts replace the configured
            // ones from either path.
            if(bottomtrack!= null)
            {
                msg.NBeams = (byte)bottomtrack.NBeams;
                msg.NCells = (byte)bottomtrack.NCells;
            }

            msg.ProfilingMode = 1; // 1 is code for narrowband (not used in Pd0 supported products)

            msg.CpuBoardSerialNo = config.Details.Id.InstrumentName; // The field limits it to 8 chars, documentation inconclusive if spaces should be added at end.
            msg.SystemBandwidth = (ushort)0x01; // Wideband
            msg.InstrumentSerialNo = config.Details.Id.SerialNumber.ToString();
            msg.FalseTargetTreshold = (byte)0x00;
            msg.LowCorrelationTreshold = (byte)0x00;
            msg.PercentGoodMinimum = (byte)0x00;
            msg.ErrorVelocityMaximum = (ushort)5000; // 5000 is code for off
            msg.TppMinutes = (byte)0x00; // Currently not supported in the non cross platform model
            msg.TppSeconds = (byte)0x00; // Currently not supported in the non cross platform model
            msg.TppHundredths = (byte)0x00; // Currently not supported in the non cross platform model
            msg.HeadingBias = (ushort)0x0000;

            // Set sensor source and availability
            msg.SensorSource = 0x00;
            // In this first pass, bit 0x40 is set when the sound velocity is below 0.0001, and the
            // other bits come from the instrument's sensor flags.
            if (config.Deployment.PlanConfig[pIdx].SoundVelocity < 0.0001f)
            {
                msg.SensorSource |= 0x40;
            }

            if (config.Details.Sensors.HasPressure)
            {
                msg.SensorSource |= 0x20;
            }

            if (config.Details.Sensors.HasTemperature)
            {
                msg.SensorSource |= 0x01;
            }

            if (config.Details.Sensors.HasCompass)
            {
                msg.SensorSource |= 0x10;
            }

            if(config.Details.Sensors.HasMagnetometer)
            {
                msg.SensorSource |= 0x0C;
            }

            // Sensor Availability is conventionally equal to Sensor Source, Add AD2CP needed stuff

            msg.SensorAvialable = msg.SensorSource;

            msg.WPReferenceLayerAverage = (ushort)257; // 257 is code for not available
            msg.FalseTargetTreshold = (byte)0xFF; // 255 is code for not available
            msg.BaseFrequencyIndex = (byte)0x00; // 0 is code for not available
            // The beam angle is looked up from the transducer frequency and truncated to a byte.
            msg.BeamAngle = (byte)BBPShared.GetBeamAngle(config.Details.Sensors.Frequency);

            // Rest of logic is done regardless of whether profiling or burst

            if (config.Deployment.PlanConfig[pIdx].SoundVelocity.Equals(0f)) // Set AD2CP needed flags
            {
                // This second pass ORs more bits into the value copied from SensorSource, so
                // earlier bits stay set.
                msg.SensorAvialable |= 0x40;
            }

            if (config.Details.Sensors.HasPressure)
            {
                msg.SensorAvialable |= 0x20;
            }

            if (config.Details.Sensors.HasTemperature)
            {
                msg.SensorAvialable |= 0x01;
            }

            if (config.Details.Sensors.HasCompass)
            {
                msg.SensorAvialable |= 0x10;
            }

            if (config.Details.Sensors.HasMagnetometer)
            {
                msg.SensorAvialable |= 0xC0;
            }

            // Both fields end up as the union of both passes. For example, a magnetometer alone
            // contributes 0x0C from the first pass and 0xC0 from the second, giving 0xCC, and 0x40
            // is set whenever the sound velocity is below 0.0001.
            msg.SensorSource = msg.SensorAvialable;

            msg.TppSeconds = 0; // Code for Tpp Automatic Defined

            return msg;
        }

        /// <summary>
        /// Builds the variable leader from a sensor record. Values scaled to fixed units come from
        /// nullable readings that default to 0 when missing, and the same timestamp fills both
        /// clock structures.
        /// </summary>
        static Pd0VariableLeader BuildVariableLeader(BBPConfiguration config, SensorData sensor, int pIdx, int eCounter)
        {
            // The ensemble counter is split into a 16-bit number and a high byte, so 70000 gives
            // 4464 and 1. Year 2000+n is stored as n, and hundredths are milliseconds divided by
            // 10, so 987 ms gives 98. Heading, pitch, roll and temperature are scaled by 100, so a
            // heading of 90.5 becomes 9050. Standard deviations are scaled by 10, and the sound
            // speed is truncated to whole units.
            var msg = new Pd0VariableLeader()
            {
                Id = 0x80,
                EnsembleNumber = (UInt16)(eCounter & 0xFFFF),
                RtcClock = new RtcClockFormat()
                {
                    Year = (byte)(sensor.Timestamp.Year - 2000),
                    Month = (byte)(sensor.Timestamp.Month),
                    Day = (byte)(sensor.Timestamp.Day),
                    Hour = (byte)(sensor.Timestamp.Hour),
                    Minute = (byte)(sensor.Timestamp.Minute),
                    Second = (byte)(sensor.Timestamp.Second),
                    Hundredths = (byte)(sensor.Timestamp.Millisecond / 10)
                },
                EnsembleMsb = (byte)((eCounter >> 16) & 0xFF),
                SpeedOfSound = (UInt16)(sensor.SoundSpeed.GetValueOrDefault()),
                DepthOfTransducer = (ushort)(sensor.Pressure.GetValueOrDefault() * 10), // Depth of transducer in decimeters, depth taken from pressure
                Heading = (ushort)(sensor.Heading.GetValueOrDefault() * 100),
                Pitch = (short)(sensor.Pitch.GetValueOrDefault() * 100),
                Roll = (short)(sensor.Roll.GetValueOrDefault() * 100),
                Salinity = (ushort)config.Deployment.PlanConfig[pIdx].Salinity,
                Temperature = (short)(sensor.Temperature.GetValueOrDefault() * 100),
                HeadingStdDev = (byte)(sensor.StdDevHeading.GetValueOrDefault() * 10),
                PitchStdDev = (byte)(sensor.StdDevPitch.GetValueOrDefault() * 10),
                RollStdDev = (byte)(sensor.StdDevRoll.GetValueOrDefault() * 10),
                Pressure = (UInt32)(sensor.Pressure.GetValueOrDefault() * 1000), // Action unit is dBar, so it is 1000 times larger than the argument
                PressureVariance = (UInt32)(sensor.StdDevPressure.GetValueOrDefault() * 1000), // Action unit is dBar, so it is 1000 times larger than the argument
                RtcClock2000 = new RtcClock2000Format()
                {
                    Century = (byte)(sensor.Timestamp.Year / 100),
                    Year = (byte)(sensor.Timestamp.Year - 2000), // Note: Documentation implies that the year field should contain the remainder of the year / 100, but the LUCA software software expects otherwise.
                    Month = (byte)(sensor.Timestamp.Month),
                    Day = (byte)(sensor.Timestamp.Day),
                    Hour = (byte)(sensor.Timestamp.Hour),
                    Minute = (byte)(sensor.Timestamp.Minute),
                    Second = (byte)(sensor.Timestamp.Second),
                    Hundredths = (byte)(sensor.Timestamp.Millisecond / 10)
                }
            };

            return msg;
        }

        /// <summary>
        /// Variant for bottom-track records. Clock, attitude, temperature, pressure and sound speed
        /// are filled the same way as in the sensor overload.
        /// </summary>
        static Pd0VariableLeader BuildVariableLeader(BBPConfiguration config, BottomTrackData bottomtrack, int pIdx, int eCounter)
        {
            // Heading, pitch and roll standard deviations and the pressure variance are written as
            // 0 rather than read from the record, and the depth and pressure both come from the
            // record's Pressure value.
            var msg = new Pd0VariableLeader()
            {
                Id = 0x80,
                EnsembleNumber = (UInt16)(eCounter & 0xFFFF),
                RtcClock = new RtcClockFormat()
                {
                    Year = (byte)(bottomtrack.Timestamp.Year - 2000),
                    Month = (byte)(bottomtrack.Timestamp.Month),
                    Day = (byte)(bottomtrack.Timestamp.Day),
                    Hour = (byte)(bottomtrack.Timestamp.Hour),
                    Minute = (byte)(bottomtrack.Timestamp.Minute),
                    Second = (byte)(bottomtrack.Timestamp.Second),
                    Hundredths = (byte)(bottomtrack.Timestamp.Millisecond / 10)
                },
                EnsembleMsb = (byte)((eCounter >> 16) & 0xFF),
                SpeedOfSound = (UInt16)(bottomtrack.SoundSpeed.GetValueOrDefault()),
                DepthOfTransducer = (ushort)(bottomtrack.Pressure.GetValueOrDefault() * 10), // Depth of transducer in decimeters, depth taken from pressure
                Heading = (ushort)(bottomtrack.Heading.GetValueOrDefault() * 100),
                Pitch = (short)(bottomtrack.Pitch.GetValueOrDefault() * 100),
                Roll = (short)(bottomtrack.Roll.GetValueOrDefault() * 100),
                Salinity = (ushort)config.Deployment.PlanConfig[pIdx].Salinity,
                Temperature = (short)(bottomtrack.Temperature.GetValueOrDefault() * 100),
                HeadingStdDev = (byte)0, // Not supported in bottomtrack data packet
                PitchStdDev = (byte)0, // Not supported in bottomtrack data packet
                RollStdDev = (byte)0, // Not supported in bottomtrack data packet
                Pressure = (UInt32)(bottomtrack.Pressure.GetValueOrDefault() * 1000), // Action unit is dBar, so it is 1000 times larger than the argument
                PressureVariance = (UInt32)0, // Not supported in bottomtrack data packet
                RtcClock2000 = new RtcClock2000Format()
                {
                    Century = (byte)(bottomtrack.Timestamp.Year / 100),
                    Year = (byte)(bottomtrack.Timestamp.Year - 2000), // Note: Documentation implies that the year field should contain the remainder of the year / 100, but the LUCA software software expects otherwise.
                    Month = (byte)(bottomtrack.Timestamp.Month),
                    Day = (byte)(bottomtrack.Timestamp.Day),
                    Hour = (byte)(bottomtrack.Timestamp.Hour),
                    Minute = (byte)(bottomtrack.Timestamp.Minute),
                    Second = (byte)(bottomtrack.Timestamp.Second),
                    Hundredths = (byte)(bottomtrack.Timestamp.Millisecond / 10)
                }
            };

            return msg;
        }
    }
}
