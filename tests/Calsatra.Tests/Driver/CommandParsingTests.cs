/*
 * Checks the AD2CP command layer. CommandBuilder forms GET and SET lines from attributed config
 * objects and leaves out parameters by firmware. BBPConfigurationParser reads a block of GET
 * replies into a configuration. DeploymentConfigParser turns SET command lists into a deployment
 * config and back, and FwVersionAttribute matches versions. Each test first sets the global
 * firmware and SEC versions through Firmware, because the keys the builder writes, and whether it
 * runs at all, depend on them.
 */
namespace Calsatra.Tests.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Parser;
    using Calsatra.Driver.AD2CP.Parser.Command;
    using Xunit;

    // Helper.FirmwareVersion / SecVersion are global: every test that sets them runs in this collection.
    [Collection("Driver.Helper")]
    public class CommandParsingTests
    {
        /// <summary>
        /// Sets both global versions before any builder or parser call. sec defaults to 0.0, and
        /// the 2205.0 case shows that this leaves out the SEC-gated FWMINOR.
        /// </summary>
        private static void Firmware(string fw, string sec = "0.0")
        {
            Helper.FirmwareVersion = new Version(fw);
            Helper.SecVersion = new Version(sec);
        }

        [Fact]
        public void CommandBuilder_FormsGetAndSetLinesFromTheAttributes()
        {
            // 2213.0 is new enough for every parameter asserted here, including NSTT, which needs
            // 2200.2.
            Firmware("2213.0");
            var plan = new PlanConfig { ProfileInterval = 600, ProfileEnabled = true, Salinity = 35.5f, Filename = "Deploy", Frequency = 1000 };

            // The second argument becomes the plan index in the command name, so 1 gives SETPLAN1.
            // The boolean is written as 1. NSTT=0 appears although the plan never set it, so a
            // parameter left unset is still written, with its default value.
            var set = CommandBuilder.Set(plan, 1).ToString();
            Assert.StartsWith("SETPLAN1,MIAVG=600,AVG=1,", set);
            Assert.Contains(",SA=35.5,", set);
            Assert.Contains(",FN=\"Deploy\",", set);
            Assert.Contains(",NSTT=0", set);

            // prefix GET with the key list; the reply fills the object
            var read = new PlanConfig();
            // Get returns a command object that prints the request and, through ParseNamed, writes
            // each key=value of a reply into the object passed in. A reply that leaves out
            // requested keys such as DIAVG still fills the keys it has.
            var get = CommandBuilder.Get(read);
            Assert.StartsWith("GETPLAN,MIAVG,AVG,DIAVG,", get.ToString());
            // Quoted strings lose their quotes, so "X" becomes X, and AVG=1 reads back as true.
            get.ParseNamed("GETPLAN,MIAVG=300,AVG=1,SA=34.2,FN=\"X\",FREQ=500");
            Assert.Equal(300, read.ProfileInterval);
            Assert.True(read.ProfileEnabled);
            Assert.Equal(34.2f, read.Salinity);
            Assert.Equal("X", read.Filename);
            Assert.Equal(500, read.Frequency);

            // postfix and get-only command forms
            Assert.StartsWith("BOARDSENSGET,", CommandBuilder.Get(new BBPSensors()).ToString());
            // A get-only type prints just its prefix and keys, with no GET in front.
            Assert.Equal("ID,SN,STR", CommandBuilder.Get(new BBPId()).ToString());

            // DisplayFormat is used for numbers where the property has one
            Assert.Contains(",CS=0.123,", CommandBuilder.Set(new ProfileConfig { CellSize = 0.12345f }).ToString());
        }

        [Fact]
        public void CommandBuilder_LeavesOutParametersTheFirmwareLacks()
        {
            // NSTT needs 2200.2: absent on 2200.1
            Firmware("2200.1");
            // A PlanConfig with all defaults, since only the set of keys that 2200.1 allows is
            // checked.
            Assert.DoesNotContain("NSTT", CommandBuilder.Set(new PlanConfig()).ToString());

            // ANALOG2 needs Signature 2206; FWMINOR needs SEC firmware 2707
            Firmware("2205.0");
            var hw = CommandBuilder.Get(new BBPHw()).ToString();
            Assert.DoesNotContain("ANALOG2", hw);
            Assert.DoesNotContain("FWMINOR", hw);

            // Raising both versions brings both keys back: ANALOG2 at the end of the list and
            // FWMINOR before another key.
            Firmware("2213.0", "2707.0");
            hw = CommandBuilder.Get(new BBPHw()).ToString();
            Assert.Contains(",ANALOG2", hw);
            Assert.Contains(",FWMINOR,", hw);

            // no firmware known yet: refused
            Firmware("0.0");
            Assert.Throws<ArgumentException>(() => CommandBuilder.Set(new PlanConfig()));
        }

        [Fact]
        public void BBPConfigurationParser_ReadsGetAllText()
        {
            Firmware("2213.0");
            // Lines are joined with CRLF, and the trailing empty entry makes the text end with
            // CRLF.
            var text = string.Join("\r\n",
                "ID,STR=\"Signature1000\",SN=101234",
                "GETHW,BOOT=5,FW=2213,FPGA=172,DIGITAL=\"F\",INTERFACE=\"D\",ANALOG=\"E\",SENSOR=\"D\"",
                "GETPLAN,MIAVG=600,AVG=1,SA=35,FN=\"Data.ad2cp\",FREQ=1000",
                "GETAVG,NC=20,CS=1,BD=0.5,CY=\"ENU\",AI=120,BW=\"NARROW\"",
                "GETAVG1,NC=40,CS=2,BD=0.1,CY=\"BEAM\",AI=60,BW=\"BROAD\"",
                "GETAVG2,NC=nonsense",
                "XFAVG,ROWS=3,COLS=3,M11=1,M12=0,M13=0,M21=0,M22=1,M23=0,M31=0,M32=0,M33=-1",
                "BEAMCFGLIST,BEAM=1,THETA=25.00,PHI=0.00,FREQ=1000,BW=25,BRD=1,HWBEAM=1,ZNOM=60.00",
                "BEAMCFGLIST,BEAM=2,THETA=25.00,PHI=-90.00,FREQ=1000,BW=25,BRD=1,HWBEAM=2,ZNOM=60.00",
                "");

            // Each line is routed by its prefix. ID and GETHW fill Details, and GETPLAN and the
            // GETAVG family fill Deployment, with the numeric suffix picking the array slot. XFAVG
            // fills a transform matrix and each BEAMCFGLIST adds one beam entry.
            var config = new BBPConfigurationParser().ParseConfig(text);

            Assert.Equal((uint)101234, config.Details.Id.SerialNumber);
            Assert.Equal("Signature1000", config.Details.Id.InstrumentName);
            Assert.Equal(2213, config.Details.Hardware.FWVersion);
            Assert.Equal("Data.ad2cp", config.Deployment.PlanConfig[0].Filename);
            // the bad AVG2 line is skipped, the plans before it stay
            Assert.Equal(2, config.Deployment.ProfileConfig.Length);
            Assert.Equal(20, config.Deployment.ProfileConfig[0].NCells);
            Assert.Equal(Bandwidth.NARROW, config.Deployment.ProfileConfig[0].BandwidthSelection);
            Assert.Equal(60, config.Deployment.ProfileConfig[1].AverageInterval);
            // M33 is the zero-based [2,2] entry of the 3 by 3 matrix.
            Assert.Equal(-1.0, config.AvgTransMatrices[0].Matrix[2, 2]);
            // Phi comes back as a double, in the order of the BEAMCFGLIST lines.
            Assert.Equal(new[] { 0.0, -90.0 }, config.Details.BeamConfigurations.Select(b => b.Phi));

            // a DVL's current profile interval may be a fraction of a second
            Firmware("1002.0");
            // TRIG and SR only complete the line; the assertion checks CP alone.
            Assert.Equal(0.5f, new BBPConfigurationParser().ParseConfig("GETDVL,CP=0.5,TRIG=\"INTSR\",SR=8\r\n").Dvl.DvlConfig.ProfileInterval);
        }

        [Fact]
        public void DeploymentConfigParser_TurnsDeployCommandsIntoAConfigAndBack()
        {
            Firmware("2213.0");
            var commands = new[]
            {
                "SETDEFAULT,ALL",
                "SETPLAN,MIAVG=600,AVG=1,BURST=1,MIBURST=3600,SA=35,FN=\"Harbour\",FREQ=500",
                "SETAVG,NC=30,CS=2,BD=0.5,CY=\"XYZ\",AI=120,NB=4",
                "SETBURST1,NC=10,CS=0.5,NS=1024",
                "SAVE,ALL",
            };

            // Each SET line fills the object its name selects. SETDEFAULT and SAVE are accepted
            // without changing any asserted value.
            var config = DeploymentConfigParser.ConvertFromCommands(commands);

            Assert.Equal("Harbour", config.PlanConfig[0].Filename);
            Assert.Equal(3600, config.PlanConfig[0].BurstInterval);
            Assert.Equal(30, config.ProfileConfig[0].NCells);
            // Only SETBURST1 is given, yet the array has two slots: the suffix sets the size and
            // the unused slot 0 stays null.
            Assert.Equal(2, config.BurstConfig.Length);
            Assert.Null(config.BurstConfig[0]);
            Assert.Equal(10, config.BurstConfig[1].NCells);

            // ... and back: the SET lines of the config read in again give the same values
            config.BurstConfig[0] = new BurstConfig();
            // The lines from ConvertToSetCommand go straight back into ConvertFromCommands,
            // closing the round trip.
            var again = DeploymentConfigParser.ConvertFromCommands(DeploymentConfigParser.ConvertToSetCommand(config));
            Assert.Equal(600, again.PlanConfig[0].ProfileInterval);
            Assert.Equal(2f, again.ProfileConfig[0].CellSize);
            Assert.Equal(10, again.BurstConfig[1].NCells);
        }

        [Fact]
        public void DeploymentConfigParser_UnknownCommands()
        {
            Firmware("2213.0");
            var commands = new[] { "SETPLAN,MIAVG=600", "SETNONSENSE,A=1" };

            // By default an unrecognised command makes the conversion fail; the test accepts any
            // exception type.
            Assert.ThrowsAny<Exception>(() => DeploymentConfigParser.ConvertFromCommands(commands));

            var unknown = new List<string>();
            // With the list passed by ref and the flag set, unknown lines are collected instead of
            // failing, and the known SETPLAN line is still applied.
            var config = DeploymentConfigParser.ConvertFromCommands(commands, ref unknown, true);
            Assert.Equal(new[] { "SETNONSENSE,A=1" }, unknown);
            Assert.Equal(600, config.PlanConfig[0].ProfileInterval);
        }

        [Fact]
        public void FwVersionAttribute_ByFamilyAndRange()
        {
            // Comma-separated minimum versions. The test expects 2300.0 to pass against 2203.10
            // while 2203.3 and 7017.1 fail, so equal majors compare minors, and versions from an
            // unlisted family fail.
            var attr = new FwVersionAttribute("2203.10,3043.0,7017.2,8000.0");
            Assert.True(attr.IsValid(new Version("2203.10")));
            Assert.True(attr.IsValid(new Version("2300.0")));
            Assert.False(attr.IsValid(new Version("2203.3")));   // minor 3 < 10
            Assert.True(attr.IsValid(new Version("3043.0")));
            Assert.False(attr.IsValid(new Version("7017.1")));
            Assert.False(attr.IsValid(new Version("4100.0")));   // DVL family not listed
            Assert.False(attr.IsValid(new Version("10001.0")));  // LC-ADCP is not AWAC/Signature

            // A dash gives an inclusive range: both ends pass, 4040.1 just above the top fails,
            // and 2213.0 outside it fails.
            var range = new FwVersionAttribute("4000.0-4040.0");
            Assert.True(range.IsValid(new Version("4000.0")));
            Assert.True(range.IsValid(new Version("4040.0")));
            Assert.False(range.IsValid(new Version("4040.1")));
            Assert.False(range.IsValid(new Version("2213.0")));
        }
    }
}
