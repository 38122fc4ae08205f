/*
 * Names four search stages, from IdSearch through TypeSearch and SizeSearch to EndSearch.
 */
namespace Calsatra.Core.Data.Pd.Block
{
    internal enum ReadState
    {
        IdSearch,
        TypeSearch,
        SizeSearch,
        EndSearch
    }
}
