using System;
using System.ComponentModel;
using Calsatra.Driver.AD2CP.DataModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.Model;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>
    ///     Season profile configuration view model.
    /// </summary>
    [Obsolete]
    [DisplayName("Profile - season")]
    [Description("Profile - season")]
    [CategoryOrder("Season", 1)]
    [CategoryOrder("Frequency", 2)]
    [CategoryOrder("Measurement range and precision", 3)]
    [CategoryOrder("Sampling rate", 4)]
    public class ProfileSeasonConfigViewModel : ProfileConfigViewModel
    {
        #region Fields        

        /// <summary>
        ///     Season configuration.
        /// </summary>
        private SeasonConfig seasonConfig;

        #endregion

        /// <summary>
        ///     Constructor Season measurement view model.
        /// </summary>
        public ProfileSeasonConfigViewModel(ProfileConfig profileConfig, BurstConfig burstConfig, EchoSounderConfig echoSounderConfig, PlanConfig planConfig,SeasonConfig seasonConfig, ConfigParameterExtension configParameterExtension)
            :base(profileConfig, burstConfig, echoSounderConfig, planConfig, configParameterExtension) 
        {
            this.seasonConfig = seasonConfig;
        }

        /// <summary>
        ///     Message notification handler.
        /// </summary>
        /// <param name="message">The message name.</param>
        /// <param name="source"> Content of the message, if the content is null, sender is the message content.</param>
        /// <param name="args">Content of the message, if the content isn't null, args is the message content.</param>
        public override void MessageNotification(string message, object source, object args)
        {
            base.MessageNotification(message, source, args);
        }

    }
}
