/*
 * Wires byte sources to AD2CP decoding. Each factory pairs a default reader from Builder with a
 * new AD2CPBlockDecoder. The two DataEnumerableFrom overloads give pull-style enumerables over a
 * link or a stream, and DataObservableFrom gives a push-style DataObservable over a link.
 */
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.BlockDecoder;
using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Driver.Data;
using Calsatra.Driver.Link;
using System;
using System.IO;

namespace Calsatra.Driver.AD2CP.Instrument
{
    public static class DataSourceBuilder
    {
        public static DataEnumerable DataEnumerableFrom(ILink link, TimeSpan timeout)
        {
            return new DataEnumerable(new LinkSourceBlockEnumerable(Builder.BuildDefaultReader
            (524288), link, timeout), new AD2CPBlockDecoder());
        }

        public static DataEnumerable DataEnumerableFrom(Stream stream, TimeSpan timeout)
        {
            return new DataEnumerable(new StreamSourceBlockEnumerable (Builder.BuildDefaultReader (524288), stream, 0x1400), new AD2CPBlockDecoder());
        }

        public static DataObservable DataObservableFrom(ILink link)
        {
            // The observable takes the link and reader directly rather than a block enumerable,
            // and takes no timeout.
            return new DataObservable(link, Builder.BuildDefaultReader(524288), new AD2CPBlockDecoder());
        }
    }
}
