/*
 * Exception for protocol failures that can carry the CommandResult that was received.
 */
using System;

namespace Calsatra.Driver.AD2CP.BBP
{
    public class BBPException : Exception
    {
        /// <summary>
        /// Stays at its default, Unknown, when the message-only constructor is used.
        /// </summary>
        public CommandResult Response;

        public BBPException(string message)
            : base(message)
        {
        }

        public BBPException(string message, CommandResult response)
            : this(message)
        {
            Response = response;
        }
    }
}
