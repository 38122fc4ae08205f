/*
 * Declares a contract for types that convert themselves to and from byte arrays.
 */
namespace Calsatra.Common
{
    public interface IBinarySerilizable
    {
        void Deserialize(byte[] data);

        byte[] Serialize();
    }
}
