// Calsatra.Driver.AD2CP.BBP/IBBPCommandDriver.cs

using System;
using System.Collections.Generic;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.Link;
using System.Net;

namespace Calsatra.Driver.AD2CP.BBP
{
    /// <summary>
    /// Setting group used by save and default commands.
    /// </summary>
    public enum SettingType
    {
        /// <summary>
        /// All settings.
        /// </summary>
        ALL = 0,
        /// <summary>
        /// Instrument settings.
        /// </summary>
        INST = 1,
        /// <summary>
        /// Plan settings.
        /// </summary>
        PLAN = 2,
        /// <summary>
        /// Time settings.
        /// </summary>
        TM = 3,
        /// <summary>
        /// Average settings.
        /// </summary>
        AVG = 4,
        /// <summary>
        /// Burst settings.
        /// </summary>
        BURST = 5,
        /// <summary>
        /// High resolution burst settings.
        /// </summary>
        BURSTHR = 6,
        /// <summary>
        /// User settings.
        /// </summary>
        USER = 7,
        /// <summary>
        /// Configuration settings.
        /// </summary>
        CONFIG = 8,
    }

    /// <summary>
    /// Network clock synchronization protocol.
    /// </summary>
    public enum TimeSyncType
    {
        /// <summary>
        /// No synchronization.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// PTP synchronization.
        /// </summary>
        PTP = 1,
        /// <summary>
        /// NTP synchronization.
        /// </summary>
        NTP = 2,
    }

    /// <summary>
    /// Verification used when downloading data.
    /// </summary>
    public enum VerificationType
    {
        /// <summary>
        /// CRC verification.
        /// </summary>
        CRC = 0,
        /// <summary>
        /// Checksum verification.
        /// </summary>
        Checksum = 1,
    }

    /// <summary>
    /// FPGA behaviour between measurement cycles.
    /// </summary>
    public enum WaitModeSetting
    {
        /// <summary>
        /// FPGA is not powered.
        /// </summary>
        FPGANotPowered = 0,
        /// <summary>
        /// FPGA goes to suspend mode.
        /// </summary>
        FPGASuspendedMode = 2,
    }

    /// <summary>
    /// This interface defines the access to all the base functions of the recorder.
    /// </summary>
    public interface IBBPCommandDriver
    {
        /// <summary>
        /// Reference to the link
        /// </summary>
        ILink Link { get; }
        /// <summary>
        /// Breaks the current command.
        /// </summary>
        /// <returns></returns>
        bool Break();

        /// <summary>
        /// Breaks the current command.
        /// </summary>
        /// <param name="res">Command result</param>
        /// <returns></returns>
        bool Break(out CommandResult res);

        /// <summary>
        /// Save the calibration settings parameter.
        /// </summary>
        void CalSave();

        /// <summary>
        ///to enable or disable sensors sampling
        /// </summary>
        /// <param name="sensors">sensors enabling</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void BoardSensSet(BBPSensors sensors, bool save = false);

        /// <summary>
        ///to get sensors sampling status
        /// </summary>
        /// <returns>The sensors</returns>
        BBPSensors BoardSensGet();



        /// <summary>
        /// The setting of temperature calibration parameters (@GETCAL TEMP@)
        /// </summary>
        /// <returns></returns>
        TempCalParameters CalTempGet();

        /// <summary>
        /// Sets the temperature calibration.
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalTempSet(TempCalParameters par, bool save = false);


        /// <summary>
        /// Gets the Tilt calibration
        /// </summary>
        /// <returns></returns>
        TiltCalParameters CalTiltGet();

        /// <summary>
        /// Sets the Tilt calibration
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalTiltSet(TiltCalParameters par, bool save = false);



        /// <summary>
        /// Settings for accelerometer temperature compensation parameters
        /// </summary>
        /// <returns></returns>
        AcclCalParameters CalAcclGet();

        /// <summary>
        /// Sets the accelerometer calibration.
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly </param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalAcclSet(AcclCalParameters par, bool save = false);


        /// <summary>
        /// Gets the gyro calibration.
        /// </summary>
        /// <returns></returns>
        AcclCalParameters CalGyroGet();

        /// <summary>
        /// Sets the gyro calibration.
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly </param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalGyroSet(AcclCalParameters par, bool save = false);


        /// <summary>
        /// Gets the rotations acceleration calibration.
        /// </summary>
        /// <returns>The rotations accelerometer.</returns>
        AcclRotCalParameters CalRotAcclGet();

        /// <summary>
        /// Gets the rotations gyro calibration.
        /// </summary> 
        /// <returns>The rotations gyro.</returns>
        AcclRotCalParameters CalRotGyroGet();

        /// <summary>
        /// Sets the rotations accelerometer calibration.
        /// </summary>
        /// <param name="par">Parameter.</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalRotAcclSet(AcclRotCalParameters par, bool save = false);

        /// <summary>
        /// Sets the rotations gyro calibration.
        /// </summary>
        /// <param name="par">Parameter.</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalRotGyroSet(AcclRotCalParameters par, bool save = false);



        /// <summary>
        /// Gets the compass cal.
        /// </summary>
        /// <returns>The compass cal.</returns>
        CompassCalParameters CalCompGet();

        /// <summary>
        /// Sets the compass cal.
        /// </summary>
        /// <param name="par">Par.</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalCompSet(CompassCalParameters par, bool save = false);





        /// <summary>
        /// Gets the echo cal.
        /// </summary>
        /// <returns>The echo cal.</returns>
        CalEchoParameters CalEchoGet();


        /// <summary>
        /// Sets the echo cal.
        /// </summary>
        /// <param name="par">Par.</param>
        /// <param name="save">Save the configuration to NVOL</param>
        void CalEchoSet(CalEchoParameters par, bool save = false);



        /// <summary>
        /// Adds the Log.
        /// </summary>
        /// <param name="logFile">Log file.</param>
        /// <param name="message">Message.</param>
        void AddLog(string logFile, string message);

        /// <summary>
        /// Adds the Log.
        /// </summary>
        /// <param name="logFile">Log file.</param>
        /// <param name="message">Message.</param>
        /// <param name="dateTime">Date time.</param>
        void AddLog(string logFile, string message, string dateTime);


        /// <summary>
        /// Clears the Log.
        /// </summary>
        /// <param name="logFile">Log file.</param>
        void ClearLog(string logFile);


        /// <summary>
        /// Save log to file
        /// </summary>
        /// <param name="logFile">Log file.</param>
        void SaveLog(string logFile);

        /// <summary>
        /// Save log to file
        /// </summary>
        /// <param name="logFile">Log file.</param>
        /// <param name="logFileDest">Log file dest.</param>
        void SaveLog(string logFile, string logFileDest);


        /// <summary>
        /// Save log header to file
        /// </summary>
        /// <param name="logFile">Log file.</param>
        void SaveHeadFile(string logFile);


        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <returns>The log.</returns>
        /// <param name="logFile">Log file.</param>
        List<LogItem> ReadLog(string logFile);


        /// <summary>
        /// Adds the license.
        /// </summary>
        /// <param name="license">License.</param>
        void AddLicense(string license);

        /// <summary>
        /// Deletes the license.
        /// </summary>
        /// <param name="license">License.</param>
        void DeleteLicense(string license);

        /// <summary>
        /// Lists the licenses.
        /// </summary>
        /// <returns>The licenses.</returns>
        List<LicenseItem> ListLicenses();

        /// <summary>
        /// List of slottable sensor assemblies
        /// </summary>
        /// <returns></returns>
        List<SlottableItem> ListSlottable();


        /// <summary>
        /// Returns a list of all logfiles currently stored on the recorder.
        /// </summary>
        /// <returns>The files.</returns>
        List<string> ListFiles();




        /// <summary>
        /// Lists files (Extended version).
        /// </summary>
        /// <returns>The files ext.</returns>
        List<RecorderFileInfo> ListFilesExt();




        /// <summary>
        /// Initiate download of a file from storage.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="filename">Filename.</param>
        /// <param name="offset">Offset.</param>
        /// <param name="size">Size.</param>
        /// <param name="verification">Type of verification</param>
        byte[] DownloadData(string filename, int offset, int size, VerificationType verification = VerificationType.CRC);



        /// <summary>
        /// Settings save.
        /// </summary>
        /// <param name="sc">Setting type</param>
        void Save(SettingType sc);

        /// <summary>
        /// Set the default setting.
        /// </summary>
        /// <param name="sc">Setting type</param>
        void SetDefault(SettingType sc);


        /// <summary>
        /// Gets the instrument setup.
        /// </summary>
        /// <returns>The instrument setup.</returns>
        BBPId Id();

        /// <summary>
        /// Sets the instrument.
        /// </summary>
        /// <param name="id">Configuration.</param>
        void IdSet(BBPIdSet id);


        /// <summary>
        /// Gets the instrument state.
        /// </summary>
        /// <returns>The state.</returns>
        BBPStateEx GetState();



        /// <summary>
        /// Gets the hardware properties of the instrument.
        /// </summary>
        /// <returns>The hw.</returns>
        BBPHw GetHW();



        /// <summary>
        /// Get the seasonal configuration
        /// </summary>
        /// <returns></returns>
        SeasonConfig GetSeason();

        /// <summary>
        /// idx defaults to 0, as in every indexed getter and setter here, so a caller that omits it
        /// reads profile configuration 0; SetCp and GetCpLim use the same default.
        /// </summary>
        ProfileConfig GetCp(Int32 idx = 0);

        /// <summary>
        /// Gets the Plan.
        /// </summary>
        /// <returns>The Plan.</returns>
        PlanConfig GetPlan(int idx = 0);

        /// <summary>
        /// Gets the Burst.
        /// </summary>
        /// <returns>The Burst.</returns>
        BurstConfig GetBurst(int idx = 0);

        /// <summary>
        /// Gets the BurstHr.
        /// </summary>
        /// <returns>The BurstHr.</returns>
        BurstHrConfig GetBurstHr(int idx = 0);

        /// <summary>
        /// Gets the SonarEcho.
        /// </summary>
        /// <returns>The SonarEcho.</returns>
        EchoSounderConfig GetEchoSounder(int idx = 0);

        /// <summary>
        /// Gets the BottomTrack.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns>The BottomTrack.</returns>
        BTConfig GetBT(int idx = 0);


        /// <summary>
        /// Gets the Time Average.
        /// </summary>
        /// <returns>The Time Average.</returns>
        TmAvgConfig GetTmAvg(int idx = 0);

        /// <summary>
        /// Gets the Time Bottom Track.
        /// </summary>
        /// <returns>The Time Bottom Track.</returns>
        TmBottomTrackConfig GetTmBottomTrack(int idx = 0);

        /// <summary>
        /// Takes no index, so there is one alternate configuration; it is written back through
        /// SetAlternate, whose name differs from this getter.
        /// </summary>
        AlternateConfig GetAlternateConfig();


        /// <summary>
        /// Takes no index, unlike most configuration getters; SetLadcp writes the same LadcpConfig
        /// type back, and GetLadcpLim returns its limits.
        /// </summary>
        LadcpConfig GetLadcpConfig();



        /// <summary>
        /// idx defaults to 0; SetSpectrum takes the same index, so a read-modify-write should pass
        /// the same idx to both.
        /// </summary>
        SpectrumConfig GetSpectrum(int idx = 0);

        /// <summary>
        /// Takes no index; SetAdditionalOnlineDataFormats writes the same type back. This interface
        /// has no matching limits getter for it.
        /// </summary>
        AdditionalOnlineDataFormats GetAdditionalOnlineDataFormats();

        /// <summary>
        /// idx defaults to 0; GetWaveProcessingLim and SetWaveProcessing use the same default, so
        /// omitting idx everywhere keeps all three on index 0.
        /// </summary>
        WaveProcessingConfig GetWaveProcessing(int idx = 0);

        /// <summary>
        /// idx defaults to 0; pass the same idx to SetTmWave and GetTmWaveLim when working with a
        /// configuration other than index 0.
        /// </summary>
        TmWaveConfig GetTmWave(int idx = 0);

        /// <summary>
        /// To read the current values of the pressure sensor without polling @GET PRESSURE INFO@
        /// </summary>
        /// <returns></returns>
        PressureInfo ReadPressureInfo();

        /// <summary>
        /// Takes no index; SetImm writes an ImmConfig back and GetImmLim returns its limits.
        /// </summary>
        ImmConfig GetImm();



        /// <summary>
        /// Takes no save flag, unlike the calibration setters; Save(SettingType) is the separate
        /// call this interface offers for storing settings. idx defaults to 0.
        /// </summary>
        void SetCp(ProfileConfig config, int idx = 0);

        /// <summary>
        /// idx defaults to 0, matching GetPlan and GetPlanLim; there is no save flag on this
        /// setter.
        /// </summary>
        void SetPlan(PlanConfig config, int idx = 0);


        /// <summary>
        /// idx defaults to 0, matching GetBurst and GetBurstLim; to change one field, read with
        /// GetBurst at the same idx first.
        /// </summary>
        void SetBurst(BurstConfig burstConfig, int idx = 0);

        /// <summary>
        /// idx defaults to 0, matching GetBurstHr and GetBurstHrLim; this is separate from SetBurst
        /// and takes its own config type.
        /// </summary>
        void SetBurstHr(BurstHrConfig burstHrConfig, int idx = 0);


        /// <summary>
        /// Sets the EchoSounder.
        /// </summary>
        void SetEchoSounder(EchoSounderConfig echoSounderConfig, int idx = 0);

        /// <summary>
        /// Takes no index, mirroring GetSeason; there is no limits getter for the seasonal
        /// configuration in this interface.
        /// </summary>
        void SetSeason(SeasonConfig config);

        /// <summary>
        /// Pairs with GetAlternateConfig and GetAlternateLim; takes no index and no save flag.
        /// </summary>
        void SetAlternate(AlternateConfig alternateConfig);




        /// <summary>
        /// idx defaults to 0, matching GetTmAvg and GetTmAvgLim.
        /// </summary>
        void SetTmAvg(TmAvgConfig tmAvgConfig, int idx = 0);

        /// <summary>
        /// idx defaults to 0, matching GetTmBottomTrack and GetTmBottomTrackLim.
        /// </summary>
        void SetTmBottomTrack(TmBottomTrackConfig tmBottomTrackConfig, int idx = 0);

        /// <summary>
        /// Sets the BottomTrack.
        /// </summary>
        void SetBT(BTConfig btConfig, int idx = 0);

        /// <summary>
        /// Sets the BottomTrack Internal-LAN Information.
        /// </summary>
        void SetBTHW(BTHWConfig bthwConfig);

        /// <summary>
        /// Sets the LADCP.
        /// </summary>
        /// <param name="ladcpConfig">LADCP configuration</param>
        void SetLadcp(LadcpConfig ladcpConfig);


        /// <summary>
        /// idx defaults to 0, matching GetSpectrum; this interface has no spectrum limits getter.
        /// </summary>
        void SetSpectrum(SpectrumConfig config, int idx = 0);

        /// <summary>
        /// Sets the AdditionalOnlineDataFormats.
        /// </summary>
        void SetAdditionalOnlineDataFormats(AdditionalOnlineDataFormats additionalOnlineDataFormats);

        /// <summary>
        /// idx defaults to 0, matching GetWaveProcessing and GetWaveProcessingLim.
        /// </summary>
        void SetWaveProcessing(WaveProcessingConfig waveProcessingConfig, int idx = 0);

        /// <summary>
        /// idx defaults to 0, matching GetTmWave and GetTmWaveLim.
        /// </summary>
        void SetTmWave(TmWaveConfig tmWaveConfig, int idx = 0);


        /// <summary>
        /// Takes no index, mirroring GetImm; ImmConfigLimits from GetImmLim describe the accepted
        /// values.
        /// </summary>
        void SetImm(ImmConfig config);



        /// <summary>
        /// Get the local time.
        /// </summary>
        /// <returns>The local time.</returns>
        DateTime GetTime();

        /// <summary>
        /// Sets the recorder time.
        /// </summary>
        /// <param name="time">Time.</param>
        void SetTime(DateTime time);

        /// <summary>
        /// Tags the specified comment on the wave file.
        /// </summary>
        /// <param name="comment">Comment.</param>
        /// <param name="clk">sub-second time added to states in the WAV file</param>
        void Tag(string comment, int clk);



        /// <summary>
        /// Instrument begins to measure from the last instruct received.
        /// </summary>
        void WakeUp();


        /// <summary>
        /// To wake up the BBP by sending breaks for a maximum time
        /// </summary>
        /// <param name="wait"></param>
        /// <returns><c>true</c> if the BBP woke up; otherwise, <c>false</c>.</returns>
        bool WakeUp(bool wait);


        /// <summary>
        /// Power down after last measurement is finished.
        /// </summary>
        void PowerDown();

        /// <summary>
        /// If set to FPGASuspendedMode the FPGA will go to suspend mode between measurement cycles.
        /// </summary>
        void WaitMode(WaitModeSetting waitModeSetting);

        /// <summary>
        /// Takes no time and returns nothing. Deploy, by contrast, takes a UTC start time and
        /// returns an int.
        /// </summary>
        void Start();

        /// <summary>
        /// Start measurement after specified time.  Time is UTC
        /// </summary>
        /// <returns>The time to pendind start.</returns>
        /// <param name="time">Time.</param>
        int Deploy(DateTime time);


        /// <summary>
        /// Gets the Plan Limits.
        /// </summary>
        /// <param name="idx">The Profiling limits index.</param>
        /// <returns>The PlanLimits.</returns>
        PlanConfigLimits GetPlanLim(int idx = 0);

        /// <summary>
        /// Gets the Profiling Limits.
        /// </summary>
        /// <param name="idx">The Profiling limits index.</param>
        /// <returns>The PlanLimits.</returns>
        ProfileConfigLimits GetCpLim(int idx = 0);

        /// <summary>
        /// Gets the Burst Limits.
        /// </summary>
        /// <param name="idx">The Profiling limits index.</param>
        /// <returns>The ProfilingLimits.</returns>
        BurstConfigLimits GetBurstLim(int idx = 0);

        /// <summary>
        /// Gets the BurstHr Limits.
        /// </summary>
        /// <param name="idx">The Profiling limits index.</param>
        /// <returns>The ProfilingLimits.</returns>
        BurstHrConfigLimits GetBurstHrLim(int idx = 0);

        /// <summary>
        /// Gets the SonarEcho Limits.
        /// </summary>
        /// <param name="idx">The Profiling limits index.</param>
        /// <returns>The ProfilingLimits.</returns>
        EchoSounderConfigLimits GetEchoSounderLim(int idx = 0);

        /// <summary>
        /// Gets the BottomTrack Limits.
        /// </summary>
        /// <param name="idx">The BottomTrack limits index.</param>
        /// <returns>The BottomTrackLimits.</returns>
        BTConfigLimits GetBTLim(int idx = 0);

        /// <summary>
        /// Gets the BottomTrack Internal-LAN Information.
        /// </summary>
        BTHWConfig GetBTHW();


        /// <summary>
        /// Gets the Time Avg Limits.
        /// </summary>
        /// <param name="idx">The timeavg limits index.</param>
        /// <returns>The TimeAvgLimits.</returns>
        TmAvgConfigLimits GetTmAvgLim(int idx = 0);

        /// <summary>
        /// Gets the Time Burst Limits.
        /// </summary>
        /// <param name="idx">The timebottomtrack limits index.</param>
        ///<returns>The TmBottomTrackLimits.</returns>
        TmBottomTrackConfigLimits GetTmBottomTrackLim(int idx = 0);

        /// <summary>
        /// Gets the alternate limits.
        /// </summary>
        AlternateConfigLimits GetAlternateLim();

        /// <summary>
        /// Gets the LADCP limits.
        /// </summary>
        LadcpConfigLimits GetLadcpLim();

        /// <summary>
        /// Gets the MISC limits.
        /// </summary>
        MiscConfigLimits GetMiscLim();

        /// <summary>
        /// Gets the wave processing limits.
        /// </summary>
        WaveProcessingConfigLimits GetWaveProcessingLim(int idx = 0);

        /// <summary>
        /// idx defaults to 0; use the same idx as GetTmWave and SetTmWave so that the limits
        /// describe that configuration.
        /// </summary>
        TmWaveConfigLimits GetTmWaveLim(int idx = 0);

        /// <summary>
        /// Takes no index, like GetImm and SetImm.
        /// </summary>
        ImmConfigLimits GetImmLim();


        /// <summary>
        /// Takes no index; SetDvl writes the same DvlConfig type back, and GetDvlLim returns its
        /// limits.
        /// </summary>
        DvlConfig GetDvl();

        /// <summary>
        /// Takes no index and no save flag. DVL user parameters go through SetDvlUserConfig, which
        /// has its own save flag.
        /// </summary>
        void SetDvl(DvlConfig dvlConfig);


        /// <summary>
        /// Separate from GetDvl: it returns a DvlProfileConfig, with limits from GetDvlProfileLim.
        /// </summary>
        DvlProfileConfig GetDvlProfile();

        /// <summary>
        /// Takes no index and no save flag; pairs with GetDvlProfile.
        /// </summary>
        void SetDvlProfile(DvlProfileConfig dvlProfileConfig);



        /// <summary>
        /// Limits for DvlConfig as read by GetDvl; this getter takes no index.
        /// </summary>
        DvlConfigLimits GetDvlLim();

        /// <summary>
        /// Limits for DvlProfileConfig as read by GetDvlProfile; this getter takes no index.
        /// </summary>
        DvlProfileConfigLimits GetDvlProfileLim();



        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <returns>The error.</returns>
        string GetErrorStr();

        /// <summary>
        /// Returns the last error code.
        /// </summary>
        /// <returns>The error.</returns>
        string GetError();

        /// <summary>
        /// Sends the command to recorder
        /// </summary>
        /// <param name="cmd">Command command.</param>
        void Execute(Parser.Command.BaseCommand cmd);

        /// <summary>
        /// Sends the command with result to recorder
        /// </summary>
        /// <param name="cmd">Command command.</param>
        string ExecuteWithResult(Parser.Command.BaseCommand cmd);

        /// <summary>
        /// Sends the commands with results to recorder
        /// </summary>
        /// <param name="cmd">Command command.</param>
        List<string> ExecuteWithResults(Parser.Command.BaseCommand cmd);

        /// <summary>
        /// Returns the current instrument configuration setup
        /// </summary>
        /// <returns></returns>
        BBPInstrumentConfig GetInstrumentSetup();

        /// <summary>
        ///  Loads the configuration from nonvolatile memory, returns last loaded file count
        /// </summary>
        int LOADNVOL();

        /// <summary>
        /// Stores the current configuration (and file count FC) into user nonvolatile memory
        /// </summary>
        /// <param name="FC"></param>
        void STORENVOL(int FC);

        /// <summary>
        /// Sets the instrument configuration
        /// </summary>
        /// <param name="config">User Configuration</param>
        void SetInstrumentSetup(BBPInstrumentConfig config);

        /// <summary>
        /// Returns the general parameters configuration.
        /// </summary>
        /// <returns></returns>
        BBPUserConfig GetUserSetup();

        /// <summary>
        /// Sets the general instrument configuration.
        /// </summary>
        /// <param name="config">user configuration</param>
        void SetUserSetup(BBPUserConfig config);

        /// <summary>
        /// The setting of pressure calibration parameters
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly</param>
        ///<param name="save">Save the configuration to NVOL</param>
        void CalPressSet(PressureCalParameters par, bool save = false);

        ///<summary>
        /// Display of pressure sensor configuration (@GETCAL PRESSURE@)
        /// </summary>
        PressureCalParameters CalPressGet();
        /// <summary>
        ///  Settings For Pressure Calibration
        /// </summary>
        PressureCoeffCalParameters CalPressCoeffGet();

        /// <summary>
        /// The settings pressure ( @SET CALCOEFF PRESSURE) sensor configuration
        /// </summary>
        /// <param name="par">The parameter is used to store calibration calibration data directly</param>
        ///<param name="save">Save the configuration to NVOL</param>
        void CalPressCoeffSet(PressureCoeffCalParameters par, bool save = false);


        /// <summary>
        /// Sets beam geometry and transformation parameters.
        /// </summary>
        /// <param name="beamImp">The parameter is used to store calibration calibration data directly (@BEAMIMPCAL@)</param>
        ///<param name="save">Save the configuration to NVOL</param>
        void BeamImpParamSet(BeamImpParameters beamImp, bool save = false);


        /// <summary>
        /// Sets beam geometry and transformation parameters.
        /// </summary>
        /// <param name="beamConfiguration"></param>
        ///<param name="save">Save the configuration to NVOL</param>
        void SetBeamConfiguration(BeamConfiguration beamConfiguration, bool save = false);

        /// <summary>
        /// Lists the beam configurations present in the cal directory.
        /// </summary>
        /// <returns></returns>
        List<BeamConfiguration> ListBeamConfigurations();

        /// <summary>
        /// Sets beam geometry and transformation parameters
        /// </summary>
        /// <param name="beamImp"></param>
        ///<param name="save">Save the configuration to NVOL</param>
        void SetBeamImpParameters(BeamImpParameters beamImp, bool save = false);

        /// <summary>
        /// Lists the beam impedance cal parameters present in the cal directory.
        /// </summary>
        /// <returns></returns>
        List<BeamImpParameters> ListBeamImpParameters();

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        /// <returns></returns>
        UserParameters GetUserParameters();

        /// <summary>
        /// Sets user (dynamic) parameters.
        /// </summary>
        /// <param name="config"></param>
        ///<param name="save">Save the configuration to NVOL</param>
        void SetUserParameters(UserParameters config, bool save = false);


        /// <summary>
        /// Gets the DVL User Parameters
        /// </summary>
        DvlUserConfig GetDvlUserConfig();

        /// <summary>
        /// Sets DVL user parameters.
        /// </summary>
        /// <param name="config">DvlUserConfig DVL configuration</param>
        ///<param name="save">Save the configuration to NVOL</param>
        void SetDvlUserConfig(DvlUserConfig config, bool save = false);

        /// <summary>
        /// READ only.
        /// </summary>
        /// <returns></returns>
        PowerHw GetPowerHw();

        /// <summary>
        /// changing the PowerOutEnabled and PowerInEnabled flags.
        /// </summary>
        /// <param name="powerHw"></param>
        void SetPowerHw(PowerHw powerHw);

        /// <summary>
        /// Returns a AD data structure like on BBP
        /// </summary>        
        /// <returns></returns>
        AD GetAd();

        /// <summary>
        /// Formats the default storage location of the instrument
        /// </summary>
        void Format();

        /// <summary>
        /// Erase (QUICK) the specified storage.
        /// </summary>        
        void Erase();

        /// <summary>
        /// Returns the available settings and informations on the BBP
        /// </summary>     
        /// <returns></returns>
        AllConfiguration GetAll();

        /// <summary>
        /// Returns the available settings and informations on the BBP in string format
        /// </summary>     
        /// <returns></returns>
        string GetAllStr();

        /// <summary>
        /// Returns the available settings and information on the BBP
        /// </summary>     
        /// <returns></returns>
        string GetHwStr();

        /// <summary>
        /// Returns BBP state.
        /// </summary>
        /// <returns></returns>
        RecorderState GetRecorderState();

        /// <summary>
        /// Appends a number of bytes to the specific secondary partition
        /// </summary>        
        /// <param name="filName">File name</param>                
        /// <param name="data">Data File name</param>      
        void AddLine(string filName, string data);

        /// <summary>
        /// Formats the secondary partition
        /// </summary>       
        void SecFormat2();

        /// <summary>
        /// Partitions the secondary partition
        /// </summary>   
        /// <param name="size">Size</param>          
        void SecPartition2(int size);

        /// <summary>
        /// Partitions from the secodnary partition edge
        /// </summary>   
        /// <param name="size">Size</param>          
        void SecPartition2edge(int size);

        /// <summary>
        /// List secondary partition
        /// </summary>          
        /// <returns name="List">The list of secondary partition</returns>               
        List<string> ListPartitions();

        /// <summary>
        /// Emulates BT from file.
        /// </summary>
        /// <param name="rawFileName">Raw file name.</param>
        /// <param name="blankingDistance">Blanking distance.</param>
        /// <param name="dataFormat">Data format.</param>
        void EmulateBT(string rawFileName, float? blankingDistance = null, ushort? dataFormat = null);

        /// <summary>
        /// Gets the secondary misc information.
        /// </summary>
        SecMisc GetSecMisc();


        /// <summary>
        /// Gets the value of the pressure sensor without polling.
        /// </summary>
        /// <returns>The abs pressure in dBar.</returns>
        double ReadAbsPressure();


        /// <summary>
        /// Trigger a measurement on the BBP/AWAC from the DVL and trigger the recording of compass and pressure data. 
        /// The DVL must be configured in slave mode. (It can still be configured in master mode, but then this command would be ignored).
        /// </summary>
        void Trigger();

        /// <summary>
        /// Used to enable or disable use of PTP for instrument synchronization. 
        /// This command is only enabled if BBP has a PTP enable license. The default state is disabled.
        /// </summary>
        /// <param name="Enable">If set to <c>true</c> enable measurement.</param>
        void EnableDisablePTP(bool Enable);

        /// <summary>
        /// Determines if BBP is connected to a PTP capable network
        /// This command is only enabled if BBP has a PTP enable license
        /// </summary>
        /// <returns><c>true</c> if this instance is PTP enabled; otherwise, <c>false</c>.</returns>
        bool IsPTPEnabled();

        /// <summary>
        /// Force a reboot of the networking unit.
        /// </summary>
        void NetReboot();

        /// <summary>
        /// Network clock synchronization protocol. 0=synchronization is disabled.
        /// 1=PTP is enabled or 2=NTP is enabled.
        /// </summary>
        /// <param name="synctype">The synctype.</param>
        void NetSetTimeSyncType(TimeSyncType synctype);

        /// <summary>
        /// Network clock synchronization protocol. 0=synchronization is disabled.
        /// 1=PTP is enabled or 2=NTP is enabled.
        /// </summary>
        TimeSyncType NetGetTimeSyncType();

        /// <summary>
        /// The IP Address of the NTP server to be used for time 
        /// synchronization or IP Address of the synchronized clock using PTP
        /// </summary>
        /// <param name="ip">The ip.</param> 
        void NetSetNtpServerAdress(IPAddress ip);

        /// <summary>
        /// The IP Address of the NTP server to be used for time synchronization 
        /// or IP Address of the synchronized clock using PTP
        /// </summary>
        IPAddress NetGetNtpServerAdress();



    }
}
