/*
 * Exception with a caller-supplied message; ProcessedWave throws it when wave data overruns its
 * block.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public class DataFormatException : Exception
    {
        public DataFormatException(string msg) : base(msg)
        { }
    }
}
