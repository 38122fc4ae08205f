using System;

namespace Calsatra.SeaConfig.Core
{
    /// <summary>A view model that leaves its mediator when disposed.</summary>
    public interface IViewModel : IDisposable
    {
    }
}
