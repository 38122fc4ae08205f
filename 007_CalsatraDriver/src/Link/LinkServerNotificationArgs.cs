using System;
namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Link server notification event arguements passed forward when the LinkServer has some notification arguement
    /// </summary>
    public class LinkServerNotificationArgs : EventArgs
    {
        public LinkServerNotficationType NotficationType { get; private set; }
        public string Message{ get; private set; }

        /// <summary>
        /// Message stays null with this constructor, so handlers must check it before use.
        /// </summary>
        public LinkServerNotificationArgs(LinkServerNotficationType notificationType)
        {
            NotficationType = notificationType;
        }

        public LinkServerNotificationArgs(LinkServerNotficationType notificationType, string message)
        {
            NotficationType = notificationType;
            Message = message;
        }
    }
}
