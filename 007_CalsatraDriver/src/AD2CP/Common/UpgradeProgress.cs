namespace Calsatra.Driver.AD2CP.Common
{
    /// <summary>
    /// This Class maintain the progress of a firmware upgrade
    /// event
    /// </summary>
    public class UpgradeProgress
    {
        /// <summary>
        /// A type that informs what operation is done
        /// </summary>
        public UpgradeStateType UpgradeStateType
        {
            get;
            private set;
        }

        /// <summary>
        /// The progress in raw percentage
        /// </summary>
        public double ProgressInPercent
        {
            get;
            private set;
        }


        /// <summary>
        /// Both values are fixed here. progressInPercent is stored unchanged, with no range check,
        /// and each update needs a new instance.
        /// </summary>
        public UpgradeProgress(UpgradeStateType upgradeStateType, double progressInPercent)
        {
            UpgradeStateType = upgradeStateType;
            ProgressInPercent = progressInPercent;
        }
    }
}
