namespace Calsatra.SeaConfig.Core
{
    /// <summary>Takes part in the messages a ViewModelMediator hands on.</summary>
    public interface IViewModelColleague
    {
        /// <summary>
        /// source and args are untyped, so implementers cast them per message.
        /// </summary>
        void MessageNotification(string message, object source, object args);
    }
}
