/*
 * Describes one deployment: its name, start time, salinity, output flag and per-plan settings. The
 * parameterless constructor leaves Plan and ProfileParameters null. The three-argument constructor
 * gives both arrays the same length, nPlans, and fills every slot with a default object.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class DeploymentConfiguration
    {
        #region Properties
        public String Name { get; set; }
        public String Description { get; set; }
        public String Metadata { get; set; }
        public DateTime StartTime { get; set; }
        public Boolean OutputEnabled { get; set; }
        public Double Salinity { get; set; }
        public Plan[] Plan { get; set; }
        public ProfileParameters[] ProfileParameters { get; set; }
        #endregion
        #region Constructor
        public DeploymentConfiguration()
        {
            // The start time defaults to the earliest DateTime value, not to a real time.
            StartTime = DateTime.MinValue.ToUniversalTime();
        }

        public DeploymentConfiguration(String name, DateTime startTime, Int32 nPlans)
        {
            Name = name;
            StartTime = startTime;
            // A zero nPlans gives empty arrays; a negative one makes the array creation throw
            // OverflowException.
            Plan = new Plan[nPlans];
            for (var i = 0; i < Plan.Length; i++)
                Plan[i] = new Plan();
            ProfileParameters = new ProfileParameters[nPlans];
            for (var i = 0; i < ProfileParameters.Length; i++)
                ProfileParameters[i] = new ProfileParameters();
        }
        #endregion
    }
}
