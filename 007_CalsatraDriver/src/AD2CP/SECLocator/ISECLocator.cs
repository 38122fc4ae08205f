/*
 * Declares asynchronous discovery that returns a list of location tokens, waiting three seconds by
 * default.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calsatra.Driver.AD2CP.SECLocator
{
    public interface ISECLocator
    {
        Task<List<SECLocationToken>> LocateAsync(double waitTimeoutInSeconds = 3.0);

    }
}
