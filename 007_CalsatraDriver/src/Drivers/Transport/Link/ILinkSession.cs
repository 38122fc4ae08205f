using Retlang.Channels;

namespace Calsatra.Driver.Link
{
    public enum SessionManagementType
    {
        NoNesting,
        ThreadNested,
        CrossThreadNested
    }
}
