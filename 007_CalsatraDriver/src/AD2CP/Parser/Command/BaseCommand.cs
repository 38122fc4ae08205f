/*
 * Wraps a command either as text, which ToString returns unchanged, or as a byte array, which
 * GetBytes exposes. Both forms carry an IsRawCommand flag that is fixed when the base class is
 * constructed.
 */
namespace Calsatra.Driver.AD2CP.Parser.Command
{
    public class BaseCommand
    {
        public bool IsRawCommand { get; private set; }

        public BaseCommand(bool isRaw = false)
        {
            IsRawCommand = isRaw;
        }
    }

    public class Command : BaseCommand
    {
        private readonly string cmdName;

        public Command(string cmd, bool isRaw = false) : base(isRaw)
        {
            cmdName = cmd;
        }

        public override string ToString()
        {
            return cmdName;
        }
    }

    public class ByteCommand : BaseCommand
    {
        private readonly byte[] bytes;

        public ByteCommand(byte[] cmd, bool isRaw = false) : base(isRaw)
        {
            bytes = cmd;
        }

        public byte[] GetBytes()
        {
            return bytes;
        }

        public override string ToString()
        {
            // BitConverter renders each byte as two hex digits joined by hyphens, so {0x01, 0xAB}
            // prints as "01-AB".
            return System.BitConverter.ToString(bytes);
        }
    }
}
