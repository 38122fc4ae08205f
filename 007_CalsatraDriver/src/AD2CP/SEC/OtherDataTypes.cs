/*
 * Enums for upgrade and upload command codes, stored as ushort, and a byte-sized enum for where
 * reading starts in a log.
 */
namespace Calsatra.Driver.AD2CP.SEC
{
    internal enum UpgradeCommands : ushort
    {
        UpgradeMetaStart = 0x01,
        UpgradeMetaEnd = 0x02,
        UpgradeMetaBuff = 0x03,
        UpgradeMetaStatus = 0x04
    }
    internal enum StartPosition : byte
    {
        Beginning = 0x01,
        /// <summary>
        /// LastPartialLog is 0x00, the enum's default value, so an unset StartPosition reads as
        /// LastPartialLog.
        /// </summary>
        LastPartialLog = 0x00
    }

    internal enum UploadCommands : ushort
    {
        UploadMetaStart = 0x01,
        UploadMetaEnd = 0x00,
        UploadMetaBuff = 0x00
    }
}
