namespace Calsatra.Driver.AD2CP.Common
{
    /// <summary>
    /// Contains the progress of the current deployment
    /// </summary>
    public class DeploymentProgress
    {
        /// <summary>
        /// The description of the current task
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Other information about the current task
        /// </summary>
        public string Info
        {
            get;
            private set;
        }

        /// <summary>
        /// The percentage of the progress
        /// </summary>
        public double ProgressInPercent
        {
            get;
            private set;
        }

        /// <summary>
        /// progressInPercent is stored as given, with no range check.
        /// </summary>
        public DeploymentProgress(string description, string info, double progressInPercent)
        {
            Description = description;
            Info = info;
            ProgressInPercent = progressInPercent;
        }
    }
}
