namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// Message ids of the SEC command channel (TCP 9003). Each request is a CommandHeader
    /// {A5, 10, id, size, data checksum, header checksum} followed by its payload; the SEC answers
    /// with Response.Success (1542) or Response.Error (5397, payload = ASCII message).
    /// The payload layouts are in SECDataModelExtension.
    /// </summary>
    public static class Commands
    {
        /// <summary>Request: no payload. Reply: BoardInfo.</summary>
        public const ushort CommandGetBoardinfo = 0x0010;

        /// <summary>Request: no payload. Reply: SECConfiguration.</summary>
        public const ushort CommandGetNetworkcfg = 0x0011;

        /// <summary>Request: SECConfiguration. Reply: no payload.</summary>
        public const ushort CommandSetNetworkcfg = 0x0012;

        /// <summary>Request: no payload. Reply: the SEC's configuration dump, raw bytes.</summary>
        public const ushort CommandGetAllcfg = 0x0013;

        /// <summary>Request: no payload. Reply: PTPStatus.</summary>
        public const ushort CommandGetPtpstatus = 0x0014;

        /// <summary>
        /// Request: u8 start position (1 = from the beginning, 0 = next part) + ASCII path.
        /// Reply: the next part of the file; Error once the whole file was sent.
        /// </summary>
        public const ushort CommandGetFile = 0x0020;

        /// <summary>
        /// Request: u16 meta (1 start, 3 buffer, 2 end, 4 status) + u16 packet number + data (start, buffer);
        /// u16 meta + u16 0 (end); u16 meta (status). Reply: no payload, BundeFwUpgradeStatus to status.
        /// </summary>
        public const ushort CommandUpgrade = 0x0030;

        /// <summary>
        /// Request: u8 meta (1 start, with the ASCII file name; 0 data, or end when empty) + data. Reply: no payload.
        /// </summary>
        public const ushort CommandLoadDisk = 0x0031;

        /// <summary>Request: no payload. No reply: the SEC restarts.</summary>
        public const ushort CommandReset = 0x00F0;
    }
}
