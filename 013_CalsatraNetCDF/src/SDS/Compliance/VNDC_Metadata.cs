/*
 * Declares fixed vocabularies: an enum of measurement, position and platform quantity names, a
 * three-state glider position tag, a static class of lowercase string constants for variable
 * names, and a three-level quality flag backed by uint. None of these types holds state or runs
 * logic, so their values matter only through the code that reads them.
 */
namespace Calsatra.NetCDF.SDS.Compliance
{
    /// <summary>
    /// Calling ToString() on a member returns its identifier exactly as spelled here, so renaming a
    /// member also changes that text.
    /// </summary>
    public enum StandardNames
    {
        platform_roll_angle,
        platform_orientation,
        platform_pitch_angle,
        sea_water_temperature,
        time,
        radial_sea_water_velocity_away_from_instrument,
        direction_of_sea_water_velocity,
        eastward_sea_water_velocity,
        northward_sea_water_velocity,
        upward_sea_water_velocity,
        sea_water_x_velocity,
        sea_water_y_velocity,
        sea_water_pressure,
        speed_of_sound_in_sea_water,
        water_volume_transport_into_sea_water_from_rivers,
        platform_course,
        latitude,
        longitude,
        plateform_velocity_wrt_ground
    }

    /// <summary>
    /// Unknown is the first member and so has value 0, which makes it the default for an unset
    /// field or a new array element.
    /// </summary>
    public enum GliderPositionType
    {
        Unknown,
        SOD,
        EOD
    }



    /// <summary>
    /// These are const fields, so C# copies their values into each assembly that uses them at
    /// compile time; after changing a value, recompile those assemblies too.
    /// </summary>
    public static class CalsatraVariable
    {
        public const string VelocityOverBeams = "velocity_beams";
        public const string VelocityOverXYZ = "velocity_xyz";
        public const string VelocityOverENU = "velocity_enu";
        public const string QCInfo = "info_qc";
        public const string XVelocity = "velocity_x";
        public const string YVelocity = "velocity_y";
        public const string ZVelocity = "velocity_z";
        public const string EVelocity = "velocity_e";
        public const string NVelocity = "velocity_n";
        public const string UVelocity = "velocity_u"; 
        public const string Direction = "direction";
        public const string Time = "time";
        public const string MilliSeconds = "milliseconds";
        public const string Amplitude = "amplitude";
        public const string Correlation = "correlation";
        public const string Distance = "distance";
        public const string Config = "config";
        public const string Temperature = "temperature";
        public const string Pitch = "pitch";
        public const string Heading = "heading";
        public const string Roll = "roll";
        public const string Battery = "battery";
        public const string Error = "error";
        public const string Status = "status";
        public const string Beam = "beam";
        public const string Cell = "cell";
        public const string BeamMapping = "beam_mapping";
        public const string Pressure = "pressure";
        public const string SoundSpeed = "sound_speed";
        public const string Analog2 = "analog2";
        public const string Analog1 = "analog1";
        public const string Stage1 = "stage1";
        public const string Stage2 = "stage2";
        public const string Discharge = "discharge";
        public const string QC = "qc";
        public const string BeamQC = "qc_beam";
        public const string CellQC = "qc_cell";
        public const string Velocity_SDU_LEVEL = "velocity_level_sdu";
        public const string QC_LEVEL_SDU = "qc_level_sdu";
        /// <summary>
        /// These Lag2 names mirror the velocity, amplitude and correlation names above, with "lag2"
        /// added to each.
        /// </summary>
        public const string VelocityLag2OverBeams = "velocity_lag2_beams";
        public const string VelocityLag2OverXYZ = "velocity_lag2_xyz";
        public const string VelocityLag2OverENU = "velocity_lag2_enu";
        public const string AmplitudeLag2 = "amplitude_lag2";
        public const string CorrelationLag2 = "correlation_lag2";
        public const string Course = "course";
        /// <summary>
        /// The values here are short forms ("lat", "lon") that do not follow the member names.
        /// </summary>
        public const string Latitude = "lat";
        public const string Longitude = "lon";
        /// <summary>
        /// Inside this class, the name GliderPositionType means this string constant and hides the
        /// enum with the same name, so code here must fully qualify the enum to use it.
        /// </summary>
        public const string GliderPositionType = "glider_position_type";
        public const string GliderSpeed = "glider_speed";
        public const string CSObjects = "cs_objects";
        public const string StationName = "station_name";
        public const string StationID = "station_id";

    }

    /// <summary>
    /// Good is 0, so the default value counts as good. A cast from any uint, such as 7, succeeds
    /// even though no member has that value.
    /// </summary>
    public enum QualityCondition : uint
    {
        Good = 0,
        Suspicion = 1,
        Bad = 2,
    }
}
