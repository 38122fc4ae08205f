/*
 * Declares contracts for processing data: a named unit, an indexable axis with a unit and value
 * range, and a typed data source exposing axes, rank, metadata and array slices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calsatra.NetCDF;
using Calsatra.NetCDF.CF;

namespace Calsatra.Processing
{
    public interface IDataUnit
    {
        string Name { get; }
    }
    public interface IAxis
    {
        string Name { get; } //Available for all axes
        IDataUnit Unit { get; }
        object this[int i] { get; }
        Range<object> Range { get; }
    }
    /// <summary>
    /// Being an IProcessor lets a source be passed to IMachine.Register.
    /// </summary>
    public interface IDataSource <T> : IEnumerable<DataValue<T>>,IProcessor
    {
        Axes Axes { get;  }
        int Rank { get; }
        DataValue<T> CurrentValue { get; }
        Array GetData();
        Array GetData(int idx);
        Array GetData(int start, int end);
        Array GetData(int start, int end, int stride);
        Array GetData(int start, int end, int[] stride);
        MetadataDictionary Metadata { get; }
    }

}
