/*
 * Turns deployment configuration objects into LINQ to XML summary groups, and renders a finished
 * summary document to text with an XSLT stylesheet. Every group is an element named by the caller,
 * holding a Name child and a run of Item elements, each with a Caption and a Value, all built by
 * MakeItem. The profile, burst and plan builders copy settings straight from the configs. The
 * consequence builders ask a PerformanceEstimator for power, memory, precision and range figures
 * and format them. Callers gather these groups into an XDocument and pass it to one of the
 * XmlToHtml overloads, whose stylesheet decides the output layout.
 */
using System;


using System.IO;



using Calsatra.Driver.AD2CP.DataModel;

using Calsatra.Driver.AD2CP.Instrument;



using Calsatra.Windows.PerformanceEstimator;


using Calsatra.SeaConfig.Core;

using Calsatra.SeaConfig.Core.Model;

using System.Xml.Linq;

using Calsatra.Core;

using System.Windows;




using System.Windows.Media;


using System.Xml;

using System.Xml.Xsl;




namespace Calsatra.SeaConfig.Core.Misc

{
    public static class ConfigurationXMLHelp

    {



        /// <summary>
        /// Each value is the property's plain ToString, so numbers and enums appear unrounded in
        /// the current culture's default form. The Measurement load row comes from a
        /// ConfigParameterExtension that the caller has already initialised for this profile.
        /// </summary>
        public static XElement CreateProfileSummary55(string groupName, string title, PlanConfig planConfig, ProfileConfig profileConfig, ConfigParameterExtension configParameterExtension)

        {

            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Frequency", planConfig.Frequency.ToString()),

                MakeItem("Long range mode", profileConfig.BandwidthSelection.ToString()),

                MakeItem("Number of cells", profileConfig.NCells.ToString()),

                MakeItem("Cell size (m)", profileConfig.CellSize.ToString()),

                MakeItem("Power level (dB)", profileConfig.PowerLevel.ToString()),

                MakeItem("Velocity range (m/s)", profileConfig.VelocityRange.ToString()),

                MakeItem("Blanking distance (m)", profileConfig.BlankingDistance.ToString()),

                MakeItem("Measurement interval (s)", planConfig.ProfileInterval.ToString()),

                MakeItem("Average interval (s)", profileConfig.AverageInterval.ToString()),

                MakeItem("Measurement load", configParameterExtension.MeasurementLoad.ToString()));



        }



        /// <summary>
        /// index selects both the estimator figures and the ProfileConfig entry, so it must be a
        /// valid index into deployConfig.ProfileConfig. The format strings fix the precision:
        /// "0.000" gives three decimals (0.4567 becomes "0.457"), "0.00" gives two, and "00" rounds
        /// to a whole number padded to at least two digits, so a range of 7.6 m shows as "08".
        /// </summary>
        public static XElement CreateConsequenceSummary55(string groupName, string title, BBPInfo bbpInfo, DeploymentConfig deployConfig, int index)

        {

            // A new estimator is built on each call, with the same fixed arguments used by every
            // builder in this class, so the figures agree across summary groups.
            var pe = PerformanceEstimator.With(bbpInfo, deployConfig, 18, false, true);



            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Power usage (Watt)", String.Format("{0:0.000}", (pe.GetPowerUsageAvg(index, 1.0f, false, false)))),

                MakeItem("Memory usage (MB/h)", String.Format("{0:0.00}", pe.GetMemoryUsageAvg(index, 1.0f))),

                MakeItem("Horizontal vel.prec. (cm/s)", String.Format("{0:0.00}", pe.GetHorizontalVelocityPrecision(index))),

                MakeItem("Vertical vel.prec. (cm/s)", String.Format("{0:0.00}", pe.GetVerticalVelocityPrecision(index))),

                MakeItem("Estimated range (m)", String.Format("{0:00}", pe.GetNominalRange(index))),

                MakeItem("Configured range (m)", String.Format("{0:00}", pe.GetMeasurementRange(index))),

                MakeItem("Multiplex beams", deployConfig.ProfileConfig[index].MultiplexorSelection.ToString()),

                MakeItem("Number of pings", deployConfig.ProfileConfig[index].NPings.ToString()));

        }



        /// <summary>
        /// Same layout as CreateProfileSummary55, but without the Frequency and Long range mode
        /// rows, and with the Altimeter, Bottomtrack and Icetrack flags added at the end.
        /// </summary>
        public static XElement CreateProfileSummary500(string groupName, string title, PlanConfig planConfig, ProfileConfig profileConfig, ConfigParameterExtension configParameterExtension)

        {

            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Number of cells", profileConfig.NCells.ToString()),

                MakeItem("Cell size (m)", profileConfig.CellSize.ToString()),

                MakeItem("Power level (dB)", profileConfig.PowerLevel.ToString()),

                MakeItem("Velocity range (m/s)", profileConfig.VelocityRange.ToString()),

                MakeItem("Blanking distance (m)", profileConfig.BlankingDistance.ToString()),

                MakeItem("Measurement interval (s)", planConfig.ProfileInterval.ToString()),

                MakeItem("Average interval (s)", profileConfig.AverageInterval.ToString()),

                MakeItem("Measurement load", configParameterExtension.MeasurementLoad.ToString()),

                MakeItem("Altimeter", profileConfig.Altimeter.ToString()),

                MakeItem("Bottomtrack", profileConfig.BottomTrack.ToString()),

                MakeItem("Icetrack", profileConfig.IceTrack.ToString()));



        }



        /// <summary>
        /// Mirrors CreateConsequenceSummary55, except that both Beam 5 rows hold the literal "N/A"
        /// and there is no Multiplex beams row. index must still address
        /// deployConfig.ProfileConfig.
        /// </summary>
        public static XElement CreateProfileConsequenceSummary500(string groupName, string title, BBPInfo bbpInfo, DeploymentConfig deployConfig, int index)

        {

            var pe = PerformanceEstimator.With(bbpInfo, deployConfig, 18, false, true);



            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Power usage (Watt)", String.Format("{0:0.000}", (pe.GetPowerUsageAvg(index, 1.0f, false, false)))),

                MakeItem("Memory usage (MB/h)", String.Format("{0:0.00}", pe.GetMemoryUsageAvg(index, 1.0f))),

                MakeItem("Horizontal vel.prec. (cm/s)", String.Format("{0:0.00}", pe.GetHorizontalVelocityPrecision(index))),

                MakeItem("Vertical vel.prec. (cmm/s)", String.Format("{0:0.00}", pe.GetVerticalVelocityPrecision(index))),

                MakeItem("Beam 5 mode", "N/A"),

                MakeItem("Beam 5 vel.prec.","N/A"),

                MakeItem("Estimated range (m)", String.Format("{0:00}", pe.GetNominalRange(index))),

                MakeItem("Configured range (m)", String.Format("{0:00}", pe.GetMeasurementRange(index))),

                MakeItem("Number of pings", deployConfig.ProfileConfig[index].NPings.ToString()));

        }



        /// <summary>
        /// Burst settings come from burstConfig, but the burst interval comes from planConfig, so
        /// the caller must pass the plan and extension that belong to this burst.
        /// </summary>
        public static XElement CreateBurstSummary(string groupName, string title, PlanConfig planConfig, BurstConfig burstConfig, ConfigParameterExtension configParameterExtension)

        {

            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Number of cells", burstConfig.NCells.ToString()),

                MakeItem("Cell size (m)", burstConfig.CellSize.ToString()),

                MakeItem("Blanking distance (m)", burstConfig.BlankingDistance.ToString()),

                MakeItem("Power level (dB)", burstConfig.PowerLevel.ToString()),

                MakeItem("Velocity range (m/s)", burstConfig.VelocityRange.ToString()),

                MakeItem("Burst measurement interval (s)", planConfig.BurstInterval.ToString()),

                MakeItem("Sampling rate (Hz)", burstConfig.SamplingRate.ToString()),

                MakeItem("Number of samples", burstConfig.NSamples.ToString()),

                MakeItem("Measurement load", configParameterExtension.MeasurementLoad.ToString()),

                MakeItem("Altimeter", burstConfig.Altimeter.ToString()),

                MakeItem("Bottom track", burstConfig.BottomTrack.ToString()),

                MakeItem("Vel. range beam 5 (m/s)", burstConfig.VelocityRange5.ToString()),

                MakeItem("Number of beams", burstConfig.NBeams.ToString()));

        }



        /// <summary>
        /// Only the first burst is summarised: every estimator call and both BurstConfig reads use
        /// index 0, so deployConfig.BurstConfig must be non-null and non-empty. The Beam 5 velocity
        /// precision is written with plain ToString, not with a fixed number of decimals like the
        /// other figures.
        /// </summary>
        public static XElement CreateBurstConsequenceSummary(string groupName, string title, BBPInfo bbpInfo, DeploymentConfig deployConfig)

        {

            var pe = PerformanceEstimator.With(bbpInfo, deployConfig, 18, false, true);



            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Power usage (Watt)", String.Format("{0:0.000}", pe.GetPowerUsageBurst(0, 1.0f, false))),

                MakeItem("Memory usage (MB/h)", String.Format("{0:0.00}", pe.GetMemoryUsageBurst(0, 1.0f))),

                MakeItem("Horizontal vel.prec. (cm/s)", String.Format("{0:0.00}", pe.GetHorizontalVelocityPrecisionBurst(0))),

                MakeItem("Vertical vel.prec. (cm/s)", String.Format("{0:0.00}", pe.GetVerticalVelocityPrecisionBurst(0))),

                MakeItem("Beam 5 mode", DeploymentConfigResolver.GetBeam5Mode(deployConfig.BurstConfig[0]).ToString()),

                MakeItem("Beam 5 vel.prec.", pe.GetVelocityPrecisionBeam5(0).ToString()),

                MakeItem("Estimated range (m)", String.Format("{0:00}", pe.GetNominalRangeBurst(0))),

                MakeItem("Configured range (m)", String.Format("{0:00}", pe.GetMeasurementRangeBurst(0))),

                MakeItem("Number of pings", deployConfig.BurstConfig[0].NPings.ToString()));

        }



        /// <summary>
        /// Helper for CreateConsequenceSummaryFromCofiguration that only formats the four figures
        /// it receives. Power and precision get two decimals, and memory becomes a whole number
        /// padded to two digits, so 1234.6 becomes "1235".
        /// </summary>
        private static XElement CreateConsequenceSummary(string groupName, string title, double batteryUtilization, double memoryUsage, double velocityPrecision, int nCell)

        {

            return new XElement(groupName,

                new XElement("Name", title),

                MakeItem("Battery utilization (watt)", String.Format("{0:0.00}", batteryUtilization)),

                MakeItem("Memory usage (MB)", String.Format("{0:00}", memoryUsage)),

                MakeItem("Velocity precision (m/s)", String.Format("{0:0.00}", velocityPrecision)),

                MakeItem("Number of cells", nCell.ToString()));

        }





        /// <summary>
        /// The Item/Caption/Value shape is shared by every group built in this class, so all groups
        /// present one structure to the stylesheet.
        /// </summary>
        public static XElement MakeItem(string caption, string value)

        {

            return new XElement("Item",

                new XElement("Caption", caption),

                new XElement("Value", value)

            );

        }



        /// <summary>
        /// The deployment name is the user-specified part that FileNameHelper extracts from
        /// planConfig.Filename. Rows built as null are left out, because LINQ to XML ignores null
        /// content. With no startTime, the Time left row is absent. With season false, both season
        /// rows are absent and seasonConfig is never read, so it may then be null.
        /// </summary>
        public static XElement CreatePlanSummary(string groupName, DateTime? deployTime, DateTime? startTime, SeasonConfig seasonConfig, PlanConfig planConfig, bool season)

        {

            string deploymentName = FileNameHelper.GetUserSpecifiedPart(planConfig.Filename);

            // Time left is "immediate" when startTime is at or after deployTime. Otherwise it is
            // deployTime minus startTime written as days.hours:minutes:seconds, so a deployTime 1
            // day 2 h after startTime gives "1.02:00:00 days". A missing deployTime gives "--".
            return new XElement(groupName,

                new XElement("Name", "Plan configuration"),

                MakeItem("Deployment name", deploymentName),

                MakeItem("Deployment time", deployTime == null ? "--" : deployTime.Value.ToString("yyyy-MM-dd HH:mm:ss")),

                startTime == null ? null : MakeItem("Time left to start", startTime != null && deployTime != null ? (startTime >= deployTime ? "immediate" : (deployTime - startTime).Value.ToString(@"d\.hh\:mm\:ss") + " days") : "--"),

                season == false ? null : MakeItem("Season start time", seasonConfig.Start1.ToString("yyyy-MM-dd HH:mm:ss")),

                season == false ? null : MakeItem("Season end time", seasonConfig.End1.ToString("yyyy-MM-dd HH:mm:ss")),

                MakeItem("Sound velocity (m/s)", planConfig.SoundVelocity.ToString()),

                MakeItem("Salinity (ppt)", planConfig.Salinity.ToString()));



        }



        /// <summary>
        /// Reduced plan group carrying only sound velocity and salinity.
        /// </summary>
        public static XElement CreatePlanSummary500(string groupName, PlanConfig planConfig)

        {

            return new XElement(groupName,

                new XElement("Name", "Plan configuration"),

                MakeItem("Sound velocity (m/s)", planConfig.SoundVelocity.ToString()),

                MakeItem("Salinity (ppt)", planConfig.Salinity.ToString()));

        }



        /// <summary>
        /// Power and memory are totals over deploymentDays for the whole deployment. Velocity
        /// precision and cell count come from the single profile at index, which must exist in
        /// deployConfig.ProfileConfig.
        /// </summary>
        public static XElement CreateConsequenceSummaryFromCofiguration(string groupName, string title, BBPInfo bbpInfo, DeploymentConfig deployConfig, int index, float deploymentDays)

        {

            return ConfigurationXMLHelp.CreateConsequenceSummary(groupName,

                title,

                Calsatra.Windows.PerformanceEstimator.PerformanceEstimator.With(bbpInfo, deployConfig, 18, false, true).GetPowerUsageTotal(deploymentDays),

                Calsatra.Windows.PerformanceEstimator.PerformanceEstimator.With(bbpInfo, deployConfig, 18, false, true).GetMemoryUsageTotal(deploymentDays),

                deployConfig.ProfileConfig[index].VelocityPrecision,

                deployConfig.ProfileConfig[index].NCells);

        }



        /// <summary>
        /// Compiles the stylesheet from the stream, copies the XDocument into an XmlDocument
        /// through its reader, then transforms into an in-memory StringWriter with no XSLT
        /// arguments. The result is whatever text the stylesheet emits. The reader is created with
        /// default settings, which leave the stream open, so the caller still owns and must dispose
        /// it.
        /// </summary>
        public static string XmlToHtml(XDocument xdoc, Stream styleSheet)

        {



            var xslt = new System.Xml.Xsl.XslCompiledTransform();

            using (XmlReader reader = XmlReader.Create(styleSheet))

            {

                // Loading compiles the stylesheet, so a malformed stylesheet fails here before the
                // document is copied.
                xslt.Load(reader);

            }



            XmlDocument xdocument = new XmlDocument();

            using (XmlReader r = xdoc.CreateReader())

            {

                // The Transform overload used below takes an IXPathNavigable; XmlDocument
                // implements that interface and XDocument does not, hence this copy.
                xdocument.Load(r);

            }



            using (System.IO.StringWriter sw = new StringWriter())

            {

                xslt.Transform(xdocument, null, sw);

                sw.Close();

                // A StringWriter keeps its buffer after Close, so ToString still returns the full
                // output.
                return sw.ToString();

            }

        }



        /// <summary>
        /// Same steps as the Stream overload, but here styleSheet is a URI or file path that
        /// XmlReader.Create opens itself, and the using block closes it.
        /// </summary>
        public static string XmlToHtml(XDocument xdoc, string styleSheet)

        {



            var xslt = new System.Xml.Xsl.XslCompiledTransform();

            using (XmlReader reader = XmlReader.Create(styleSheet))

            {

                xslt.Load(reader);

            }



            XmlDocument xdocument = new XmlDocument();

            using (XmlReader r = xdoc.CreateReader())

            {

                xdocument.Load(r);

            }



            using (System.IO.StringWriter sw = new StringWriter())

            {

                xslt.Transform(xdocument, null, sw);

                sw.Close();

                return sw.ToString();

            }

        }



    }



}
