/*
 * Message-less exception thrown by the Gnss and ProcessedWave deserializers when a block's version
 * field is not 1.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public class InvalidVersionException : Exception
    {
        public InvalidVersionException()
        {
        }
    }
}
