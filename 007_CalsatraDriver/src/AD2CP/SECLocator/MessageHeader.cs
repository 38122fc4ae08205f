/*
 * Holds a message header. In serialized order its fields take 1+1+8+2+4+4+2+2 = 24 bytes, which is
 * SizeOfPacket.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    using System;

    internal class MessageHeader
    {
        public const int SizeOfPacket = 24;

        public byte Version { get; set; }

        public byte Size { get; set; }

        public String Calsatra { get; set; }

        public ushort Param;

        public uint ToIdent { get; set; }

        public uint FromIdent { get; set; }

        public ushort Command { get; set; }

        public ushort DataSize { get; set; }
    }
}
