/*
 * Tests the CF DataSet file layer directly. The first test creates a file with an unlimited time
 * axis, a velocity variable, typed attributes and a saved object, commits it, and reopens it to
 * check values and types. It then adds a flag variable to the reopened file, overwrites one
 * record, and reopens again to check the stored integers. The second test starts a child process
 * while a file is open and checks that the file can still be reopened after it is closed.
 */
namespace Calsatra.Tests.NetCDF
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Calsatra.NetCDF.CF;
    using Xunit;

    public class DataSetTests
    {
        /// <summary>
        /// Flag values for the flag variable below; its names become the flag_meanings attribute.
        /// </summary>
        [Flags]
        public enum Bits : uint
        {
            A = 1,
            B = 2,
        }

        // The file layer the converters rest on: records appended along the unlimited time dimension,
        // attributes that come back as the CLR type they were given, a variable added to a reopened file
        // starting at record 0, and a slice overwritten in place.
        [Fact]
        public void AppendsReopensAddsVariablesAndOverwritesSlices()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nc");
            // The extra 1,234,560 ticks are 0.123456 s, so a sub-millisecond part must survive the
            // round trip.
            var t0 = new DateTime(2024, 3, 1, 12, 0, 0).AddTicks(1234560);
            try
            {
                using (var ds = DataSet.Open(path, ResourceOpenMode.Create))
                {
                    // With autocommit off, nothing reaches the file until Commit.
                    ds.IsAutocommitEnabled = false;
                    ds.AddCoordinateVariable<DateTime>("time");
                    ds.AddCoordinateVariable("cell", new[] { 0, 1, 2 });
                    var vel = ds.Add<double[,]>("velocity", "time", "cell");
                    var meta = ds.AddVariable<int>("config").Metadata;
                    meta["s"] = "text";
                    meta["d"] = 1.5;
                    meta["i"] = 7;
                    meta["b"] = true;
                    meta["raw"] = new byte[] { 1, 2 };
                    meta["m"] = new[] { 1.0, 2.0 };
                    meta["t"] = t0;
                    for (int r = 0; r < 3; r++)
                    {
                        // Each pass appends one time and one velocity row, so row r holds {r, r +
                        // 0.5, r + 0.25}.
                        ds.Variables["time"].Append(new[] { t0.AddSeconds(r) });
                        vel.Append(new double[] { r, r + 0.5, r + 0.25 });
                    }

                    ds.SaveObject("notes", new List<string> { "x", "y" });
                    ds.Commit();
                }

                using (var ds = DataSet.Open(path, ResourceOpenMode.Open))
                {
                    var meta = ds["config"].Metadata;
                    // Each attribute must come back as the CLR type it was given: the int as 7
                    // rather than 7.0, the byte array as bytes, and the DateTime with its ticks.
                    Assert.Equal(new object[] { "text", 1.5, 7, true, new byte[] { 1, 2 }, new[] { 1.0, 2.0 }, t0 },
                        new[] { "s", "d", "i", "b", "raw", "m", "t" }.Select(k => meta[k]).ToArray());
                    Assert.Equal(typeof(DateTime), ds["time"].TypeOfData);
                    Assert.Equal(2, ds.GetCoordinateVariable<DateTime>("time").FindIndex(t0.AddSeconds(2)));
                    Assert.Equal(new[] { 3, 3 }, ds["velocity"].GetShape());
                    Assert.Equal(new[] { 1.0, 1.5, 1.25 }, (double[])ds["velocity"].GetData(1, null));
                    // Walks 1 × 3 slices along dimension 0 from the origin; the last slice is row
                    // 2.
                    Assert.Equal(new[] { 2.0, 2.5, 2.25 }, new EnumerableVariable<double[]>(ds["velocity"], new int[2], new[] { 1, 3 }, 0).Last());
                    Assert.Equal(new[] { "x", "y" }, ds.GetObject<List<string>>("notes"));
                    Assert.False(ds.ContainObject("other"));

                    var qc = ds.AddFlagVariable<uint[], Bits>("qc", "time");
                    // The three values fill records 0 to 2 rather than 3 to 5, which the unchanged
                    // time length of 3 checked below confirms.
                    foreach (var q in new[] { 1u, 2u, 3u })
                        qc.Append(new[] { q });
                    // Overwrites record 1, changing its value from 2 to A (1).
                    qc.VarObj.PutData(new[] { 1 }, new[] { Bits.A });
                    // Records 1 and 2 now read A and 3 = A | B.
                    Assert.Equal(new[] { Bits.A, Bits.A | Bits.B }, (Bits[])qc.GetData(new[] { 1 }, new[] { 2 }));
                    Assert.Equal("A B", qc.VarObj.Metadata["flag_meanings"]);
                    Assert.Equal(3, ds["time"].GetShape()[0]);
                }

                using (var ds = DataSet.Open(path, ResourceOpenMode.Open))
                    Assert.Equal(new uint[] { 1, 1, 3 }, (uint[])ds["qc"].GetData());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // HDF5 locks the file while it is open: a child process started meanwhile (here by the same thread, in the
        // suite by another test) must not inherit the descriptor and the lock, or the file cannot be opened again.
        [Fact]
        public void ReopensWhileAChildStartedDuringTheWriteRuns()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nc");
            Process child = null;
            try
            {
                using (var ds = DataSet.Open(path, ResourceOpenMode.Create))
                {
                    ds.AddCoordinateVariable<DateTime>("time");
                    // The child is started while the file is still open, before Dispose closes it.
                    child = Process.Start("sleep", "30");
                }

                using (var ds = DataSet.Open(path, ResourceOpenMode.Open))
                    Assert.Equal(0, ds["time"].GetShape()[0]);
            }
            finally
            {
                // The child is killed, if it was started, before the file is deleted, whether or
                // not the test passed.
                child?.Kill();
                File.Delete(path);
            }
        }
    }
}
