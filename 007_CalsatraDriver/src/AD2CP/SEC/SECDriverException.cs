/*
 * Carries the text of a SEC Error reply as its message.
 */
namespace Calsatra.Driver.AD2CP.SEC
{
    using System;

    public class SECDriverException :Exception
    {
        public SECDriverException(string message)
            : base(message)
        {
        }
    }
}
