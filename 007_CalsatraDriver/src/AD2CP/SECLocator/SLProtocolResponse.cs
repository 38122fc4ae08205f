/*
 * Carries a response's result, error text, sender id and raw payload.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class ProtocolResponse
    {
        public Result Result;

        public string ErrorMessage;

        public uint FromId;

        public byte[] data;
    }
}
