/*
 * Extends the standard observer with a callback that receives raw bytes.
 */
using System;

namespace Calsatra.Driver.Data
{
    public interface IDataObserver<T> : IObserver<T>
    {
        void OnRaw(byte[] raw);
    }
}
