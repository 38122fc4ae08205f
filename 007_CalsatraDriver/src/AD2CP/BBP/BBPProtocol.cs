/*
 * Frames command text for an instrument link in one of three syntaxes (plain lines, NMEA-style
 * sentences with the PNOR prefix, or the same with a checksum), sends it as ASCII, and reads
 * replies until an OK, ERROR or CONFIRM line, a line limit, or a timeout. Most public methods run
 * Cmd2Str, then WriteRaw, then a reader: ReadResponse, ReadSingleLineResponse or
 * ReadMultilineLineResponse, all built on ReadResultLines, or DownloadDataResponse for a
 * length-prefixed binary block. The SyntaxType and ReadTimeout are instance state shared by every
 * call, so changing them affects both outgoing framing and reply parsing. Failures mostly surface
 * as BBPException, TimeoutException or OverflowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Common.Logging;
using Calsatra.Core.Common;
using Calsatra.Core.Nmea;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.Link;

namespace Calsatra.Driver.AD2CP.BBP
{
    public class BBPProtocol
    {
        // Message strings
        private const string OK = BBPDefines.OkStr;   // Ok to command
        private const string ERROR = BBPDefines.ErrorStr; // Error in command syntax
        private const string CONFIRM = BBPDefines.ConfirmStr; // Ask for confirm, i.e. yes
        private const string BOOTLOADER = BBPDefines.BootloaderStr;
        /// <summary>
        /// Cap on the total bytes ReadResultLines accepts in one call; DownloadDataResponse does
        /// not apply it.
        /// </summary>
        private const int MaxReplyLength = 100000;

        private static readonly ILog log = LogManager.GetLogger(typeof(BBPProtocol));

        /// <summary>
        /// Only the starting value; the constructor always overwrites it.
        /// </summary>
        private SyntaxType syntaxType = SyntaxType.Nmea;
        /// <summary>
        /// Total wait for one read loop, measured from the loop's start rather than from the last
        /// byte received; TryBreak adds its sleep time to it.
        /// </summary>
        private TimeSpan replyTimeOut = TimeSpan.FromSeconds(10);

        public TimeSpan ReadTimeout
        {
            set { replyTimeOut = value; }
            get { return replyTimeOut; }
        }
        public BBPProtocol(SyntaxType syntaxType)
        {
            this.syntaxType = syntaxType;
        }

        public SyntaxType SyntaxType
        {
            get { return syntaxType; }
            set { syntaxType = value; }
        }

        /// <summary>
        /// Normal mode only appends CRLF, so "GETCLOCK" becomes "GETCLOCK\r\n"; the NMEA modes
        /// prefix "PNOR," and let ToNmeaWoEol build the sentence, with the flag choosing whether a
        /// checksum is added. An unknown syntax yields an empty string, and WriteRaw then sends
        /// zero bytes.
        /// </summary>
        public string Cmd2Str(string content)
        {
            switch (syntaxType)
            {
                case SyntaxType.Normal:
                    return content + BBPDefines.Eol;
                case SyntaxType.Nmea:
                    return ((BBPDefines.NmeaId + content).ToNmeaWoEol(false) + BBPDefines.Eol);
                case SyntaxType.NmeaChecksum:
                    return ((BBPDefines.NmeaId + content).ToNmeaWoEol(true) + BBPDefines.Eol);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inverse of Cmd2Str: Normal mode strips one trailing CRLF if present ("OK\r\n" becomes
        /// "OK"), and both NMEA modes extract the content after the PNOR prefix.
        /// </summary>
        public string Str2Cmd(string content)
        {
            switch (syntaxType)
            {
                case SyntaxType.Normal:
                    if (content.EndsWith(BBPDefines.Eol))
                        return content.Substring(0, content.Length - BBPDefines.Eol.Length);
                    return content;
                case SyntaxType.Nmea:
                    return content.GetInnerNmeaContent(BBPDefines.NmeaId);
                case SyntaxType.NmeaChecksum:
                    return content.GetInnerNmeaContent(BBPDefines.NmeaId);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Raw commands skip framing entirely, so any line ending has to be part of their ToString
        /// text.
        /// </summary>
        public string Cmd2Str(BaseCommand content)
        {
            if (content.IsRawCommand)
                return content.ToString();
            return Cmd2Str(content.ToString());
        }

        /// <summary>
        /// Searches for the framed form, so in Normal mode the reply must contain "OK\r\n", not
        /// just "OK"; IsConfirm and IsBootloader below match the bare word in any syntax.
        /// </summary>
        public bool IsOk(string res)
        {
            return res.Contains(Cmd2Str(OK));
        }
        public bool IsError(string res)
        {
            return res.Contains(Cmd2Str(ERROR));
        }
        public bool IsConfirm(string res)
        {
            return res.Contains(CONFIRM);
        }

        public bool IsBootloader(string res)
        {
            return res.Contains(BOOTLOADER);
        }

        /// <summary>
        /// Ordinal comparison, so the control characters must be the very first characters of the
        /// reply.
        /// </summary>
        public bool IsAck(string res)
        {
            return res.StartsWith(BBPDefines.AckStr, StringComparison.Ordinal);
        }

        public bool IsNak(string res)
        {
            return res.StartsWith(BBPDefines.NakStr, StringComparison.Ordinal);
        }

        /// <summary>
        /// Encodes with Encoding.ASCII; the log line removes Environment.NewLine so that, where
        /// that is CRLF, the framed line ending does not split the log entry.
        /// </summary>
        public void WriteRaw(ILinkSession link, string command)
        {
            if (command == null)
                return;

            link.Write(Encoding.ASCII.GetBytes(command));
            log.DebugFormat("Write Raw: {0}", command.Replace(Environment.NewLine, ""));
        }

        /// <summary>
        /// ReadResponse already throws for every result other than Ok or Error, so the throw below
        /// is reached only for Error and carries that result.
        /// </summary>
        public void Write(ILinkSession link, BaseCommand command)
        {
            if (command == null)
                return;

            WriteRaw(link, Cmd2Str(command));

            CommandResult result = ReadResponse(link);
            if (result == CommandResult.Ok)
                return;

            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message, result);
        }

        /// <summary>
        /// The reply line is read with a two-line limit: "value" followed by "OK" parses "value", a
        /// lone OK line is itself parsed, and two lines without OK make the reader throw.
        /// </summary>
        public void Write(ILinkSession link, ImperativeCommand command)
        {
            if (command == null)
                return;

            WriteRaw(link, Cmd2Str(command));

            var responseStr = ReadSingleLineResponse(link);

            Parse(responseStr, command);
        }

        /// <summary>
        /// Sends the command and scans reply lines for CONFIRM, OK, ERROR and Bootloader, checked
        /// in that order as bare substrings, so a line containing several markers is classified by
        /// the first one. Each attempt waits replyTimeOut plus sleep milliseconds. Because it is a
        /// do-while loop, retries = 1 gives two attempts: the messages read "retries left: 1" and
        /// then "retries left: 0" before the TimeoutException is thrown.
        /// </summary>
        public CommandResult TryBreak(ILinkSession link, BaseCommand command, int retries = 1, int sleep = 100)
        {
            string message = "";
            // Created once outside the retry loop, so a partial line from one attempt is joined
            // with data from the next.
            var buffer = new LineReaderBuffer(BBPDefines.Eol, true);

            do
            {
                WriteRaw(link, Cmd2Str(command));
                DateTime start = DateTime.Now;

                do
                {
                    // Polls in 0.2 s slices; a null result means nothing arrived in that slice and
                    // the loop simply checks the deadline.
                    var data = link.ReadAvailable(TimeSpan.FromSeconds(0.2));

                    if (data != null)
                    {
                        buffer.Append(data);
                        string response;
                        while ((response = buffer.NextLine()) != null)
                        {
                            if (response.Contains(CONFIRM))
                            {
                                // After a match, waits and then drains whatever is still arriving
                                // for 0.2 s, logging it, so trailing bytes of this reply are not
                                // read as the next command's reply.
                                Thread.Sleep(sleep);
                                var remaining = link.ReadAvailable(TimeSpan.FromSeconds(0.2));
                                if (remaining != null)
                                {
                                    var str = Encoding.ASCII.GetString(remaining);
                                    log.Debug("Remaining data after CONFIRM break: " + str);
                                }

                                return CommandResult.Confirm;
                            }

                            if (response.Contains(OK))
                            {
                                Thread.Sleep(sleep);
                                var remaining = link.ReadAvailable(TimeSpan.FromSeconds(0.2));
                                if (remaining != null)
                                {
                                    var str = Encoding.ASCII.GetString(remaining);
                                    log.Debug("Remaining data after OK break: " + str);
                                }

                                return CommandResult.Ok;
                            }

                            if (response.Contains(ERROR))
                            {
                                Thread.Sleep(sleep);
                                var remaining = link.ReadAvailable(TimeSpan.FromSeconds(0.2));
                                if (remaining != null)
                                {
                                    var str = Encoding.ASCII.GetString(remaining);
                                    log.Debug("Remaining data after ERROR break: " + str);
                                }

                                return CommandResult.Error;
                            }

                            if (response.Contains(BOOTLOADER))
                            {
                                Thread.Sleep(sleep);
                                var remaining = link.ReadAvailable(TimeSpan.FromSeconds(0.2));
                                if (remaining != null)
                                {
                                    var str = Encoding.ASCII.GetString(remaining);
                                    log.Debug("Remaining data after bootloader break: " + str);
                                }

                                return CommandResult.BootLoader;
                            }

                            log.DebugFormat("Response: [{0}]", response.Replace(Environment.NewLine, ""));
                        }
                    }
                } while (DateTime.Now - start < (replyTimeOut + TimeSpan.FromMilliseconds(sleep)));

                // Built on every failed attempt, but only the last one is used in the exception.
                message = $"No data from instrument within {replyTimeOut.TotalSeconds} seconds, retries left: {retries}";
                log.Error(message);
                log.DebugFormat("Buffer dump: [{0}]", buffer.Dump());

            } while (retries-- > 0);

            throw new TimeoutException(message);
        }

        /// <summary>
        /// Writes a run of '@' characters, calls FlushInbuffer, sends the command once, and calls
        /// FlushInbuffer again before handing over to TryBreak with one retry and a 1000 ms settle
        /// time. The command can therefore be sent up to three times: once here and once for each
        /// TryBreak attempt.
        /// </summary>
        public CommandResult TrySerialPortBreak(ILinkSession link, BaseCommand command)
        {
            WriteRaw(link, "@@@@@@");
            link.FlushInbuffer();

            Thread.Sleep(100);
            WriteRaw(link, Cmd2Str(command));
            link.FlushInbuffer();

            Thread.Sleep(300);
            return TryBreak(link, command, 1, 1000);
        }

        /// <summary>
        /// A null command returns false without writing. Ok maps to true and Error to false; any
        /// other result is thrown inside ReadResponse, so the throw at the end is not reached
        /// through it.
        /// </summary>
        public bool TryWrite(ILinkSession link, BaseCommand command)
        {
            if (command == null)
                return false;

            WriteRaw(link, Cmd2Str(command));
            var result = ReadResponse(link);
            if (result == CommandResult.Ok)
                return true;
            if (result == CommandResult.Error)
                return false;
            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message);
        }

        /// <summary>
        /// Only queues the framed bytes on the LinkServer and reads no reply, so any response has
        /// to be handled by whoever reads from that server.
        /// </summary>
        public void Write(LinkServer link, BaseCommand command)
        {
            if (command == null)
                return;

            var str = Cmd2Str(command);
            byte[] buffer = Encoding.ASCII.GetBytes(str);
            link.QueForWriting(buffer, 0, buffer.Length);
            log.DebugFormat("cmd queue for sending:{0}", str);
        }

        /// <summary>
        /// Same exchange as the ImperativeCommand overload: the first line of a reply of at most
        /// two lines, ending in OK, is parsed into the command.
        /// </summary>
        public void Write(ILinkSession link, GetCommand command)
        {
            if (command == null)
                return;

            WriteRaw(link, Cmd2Str(command));

            var responseStr = ReadSingleLineResponse(link);

            Parse(responseStr, command);
        }

        /// <summary>
        /// Normal mode passes the CRLF-stripped line to Parse, while both NMEA modes pass the
        /// content after the PNOR prefix to ParseNamed; any other syntax leaves the command
        /// unparsed without an error.
        /// </summary>
        public void Parse(string res, GetCommand command)
        {
            switch (syntaxType)
            {
                case SyntaxType.Normal:
                    command.Parse(Str2Cmd(res));
                    break;
                case SyntaxType.Nmea:
                    command.ParseNamed(res.GetInnerNmeaContent(BBPDefines.NmeaId));
                    break;
                case SyntaxType.NmeaChecksum:
                    command.ParseNamed(res.GetInnerNmeaContent(BBPDefines.NmeaId));
                    break;
            }
        }

        /// <summary>
        /// The boolean tells the command whether the text came from an NMEA-framed reply: false for
        /// Normal and true for both NMEA modes.
        /// </summary>
        public void Parse(string res, ImperativeCommand command)
        {
            switch (syntaxType)
            {
                case SyntaxType.Normal:
                    command.Parse(Str2Cmd(res), false);
                    break;
                case SyntaxType.Nmea:
                    command.Parse(res.GetInnerNmeaContent(BBPDefines.NmeaId), true);
                    break;
                case SyntaxType.NmeaChecksum:
                    command.Parse(res.GetInnerNmeaContent(BBPDefines.NmeaId), true);
                    break;
            }
        }

        /// <summary>
        /// Has no line limit, so the reply must end in OK within the timeout; it returns the lines
        /// before OK, each stripped of its framing.
        /// </summary>
        public List<string> Write(ILinkSession link, MultilineRequestCommand command)
        {
            WriteRaw(link, Cmd2Str(command));

            return ReadMultilineLineResponse(link);
        }

        public string WriteAndGetRawResult(ILinkSession link, BaseCommand command)
        {
            WriteRaw(link, Cmd2Str(command));
            return ReadSingleLineResponse(link);
        }

        public List<string> WriteAndGetRawResults(ILinkSession link, BaseCommand command)
        {
            WriteRaw(link, Cmd2Str(command));
            return ReadMultilineLineResponse(link);
        }

        /// <summary>
        /// Input is flushed before sending so that leftover bytes are not taken as the size header.
        /// Here size is the largest payload accepted, not the expected length.
        /// </summary>
        public byte[] DownloadData(ILinkSession link, MultilineRequestCommand command, int size, VerificationType verification = VerificationType.CRC)
        {
            link.FlushInbuffer();
            WriteRaw(link, Cmd2Str(command));

            byte[] data;

            var result = DownloadDataResponse(link,out data, size, verification);
            if (result == CommandResult.Ok)
                return data;

            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message);
        }
        /// <summary>
        /// int.MaxValue means only OK, ERROR, CONFIRM, the byte cap or the timeout ends the read.
        /// On OK the final OK line is dropped and the rest are converted with Str2Cmd.
        /// </summary>
        private List<string> ReadMultilineLineResponse(ILinkSession link)
        {
            List<string> strings;
            var result = ReadResultLines(link, out strings, int.MaxValue);

            if (result == CommandResult.Ok)
            {
                // Removes the terminating OK line that ReadResultLines appended last.
                strings.Remove(strings.Last());
                return strings.Select(x => Str2Cmd(x)).ToList();
            }
            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message);
        }
        /// <summary>
        /// A limit of 2 allows one data line followed by OK; if the first line is OK, that OK line
        /// is what gets returned.
        /// </summary>
        private string ReadSingleLineResponse(ILinkSession link)
        {
            List<string> strings;
            var result = ReadResultLines(link, out strings, 2);
            if (result == CommandResult.Ok)
                return strings.First();

            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message);
        }

        /// <summary>
        /// A limit of 1 means a first line that is not OK, ERROR or CONFIRM yields NLines and
        /// throws; Confirm also throws here.
        /// </summary>
        private CommandResult ReadResponse(ILinkSession link)
        {
            List<string> strings;
            var result = ReadResultLines(link, out strings);
            if (result == CommandResult.Error || result == CommandResult.Ok)
                return result;

            var message = $"Unexpected response ({result}) from command";
            log.Error(message);
            throw new BBPException(message);
        }

        /// <summary>
        /// Accumulates complete lines and classifies each one as soon as it arrives. Each line is
        /// added to lines before classification, so the terminating line is always the last
        /// element. When the link is idle, the loop sleeps 100 ms between polls.
        /// </summary>
        private CommandResult ReadResultLines(ILinkSession link, out List<string> lines, int maxLines = 1)
        {
            var buffer = new LineReaderBuffer(BBPDefines.Eol, true);
            lines = new List<string>();
            int receivedDataLength = 0;
            DateTime start = DateTime.Now;
            do
            {
                if (link.IsDataAvailable())
                {
                    var data = link.ReadAvailable();
                    receivedDataLength += data.Count();
                    buffer.Append(data);

                    // Checked after appending but before any line is processed, so once the
                    // running total passes 100000 bytes the whole reply is abandoned.
                    if(receivedDataLength > MaxReplyLength)
                        throw new OverflowException("Received data is over specified length.");

                    string response;
                    while ((response = buffer.NextLine()) != null)
                    {
                        lines.Add(response);
                        if (!IsOk(response))
                        {
                            log.DebugFormat("Response: [{0}]", response.Replace(Environment.NewLine, ""));
                        }

                        // In checksum mode every line, including the final OK, must pass
                        // IsValidChecksumOnNmea, or the read aborts with a BBPException.
                        if (syntaxType == SyntaxType.NmeaChecksum)
                        {
                            if (!response.IsValidChecksumOnNmea())
                            {
                                log.DebugFormat("NMEA checksum verification failed. [{0}]", response);
                                throw new BBPException($"NMEA checksum verification failed.\r\n\r\nResponse from instrument:\r\n {response}");
                            }
                        }
                        // OK is tested before ERROR and CONFIRM, so a line matching several
                        // markers counts as Ok.
                        if (IsOk(response))
                            return CommandResult.Ok;
                        if (IsError(response))
                            return CommandResult.Error;
                        if (IsConfirm(response))
                            return CommandResult.Confirm;

                        // Tested only after the markers, so a terminal line that arrives as the
                        // last allowed line still returns its marker result rather than NLines.
                        if (lines.Count >= maxLines)
                            return CommandResult.NLines;
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }

            } while (DateTime.Now - start < replyTimeOut);
            
            var message = $"No data from instrument within {replyTimeOut.TotalSeconds} seconds";
            log.Error(message);
            log.DebugFormat("Buffer dump: [{0}]", buffer.Dump());
            throw new TimeoutException(message);
        }
        /// <summary>
        /// Expects an ASCII decimal length line, then exactly that many raw bytes, then an ASCII
        /// checksum line and an OK. Trace: "5\r\nABCDE1234\r\nOK\r\n" gives header end 1, dataSize
        /// 5 and dataIndex 3; the payload occupies bytes 3 to 7, checksumIndex is 8, the remainder
        /// "1234\r\nOK\r\n" yields checksum 1234, and OK triggers the CRC16 XMODEM comparison.
        /// </summary>
        private CommandResult DownloadDataResponse(ILinkSession link,out byte[] data, int size, VerificationType verification = VerificationType.CRC)
        {
            var buffer = new List<byte>(size);
            int dataSize = 0;
            int dataIndex = 0;

            DateTime start = DateTime.Now;
            // Stays empty on every non-Ok path.
            data = new byte[0];
            do
            {
                if (link.IsDataAvailable())
                {
                    var dataAvailable = link.ReadAvailable();
                    buffer.AddRange(dataAvailable);

                    // The whole buffer is decoded again on each chunk until a usable length header
                    // is found.
                    if (dataIndex == 0)
                    {
                        var replyStr = Encoding.ASCII.GetString(buffer.ToArray());
                        var eofIndex = replyStr.IndexOf(BBPDefines.Eol, StringComparison.InvariantCulture);
                        // Requires at least one character before the CRLF, so a reply starting
                        // with CRLF is never parsed as a header.
                        if (eofIndex > 0)
                        {
                            int.TryParse(replyStr.Substring(0, eofIndex), out dataSize);

                            // A declared length above the caller's maximum is treated as no
                            // length, so dataIndex stays 0 and the header is parsed again on the
                            // next chunk.
                            if (dataSize > size)
                                dataSize = 0;
                            else if (dataSize > 0)
                                dataIndex = eofIndex + 2;

                            if (IsError(replyStr))
                                return CommandResult.Error;

                        }
                    }

                    // Waits until at least one byte beyond the payload has arrived. With dataSize
                    // 0 this checks the whole buffer from index 0, so the first line is read as a
                    // checksum.
                    if (buffer.Count - dataIndex > dataSize)
                    {
                        var checksumIndex = dataIndex + dataSize;
                        var replyStr = Encoding.ASCII.GetString(buffer.GetRange(checksumIndex, buffer.Count - checksumIndex).ToArray());
                        var eofIndex = replyStr.IndexOf(BBPDefines.Eol, StringComparison.InvariantCulture);
                        if (eofIndex > 0)
                        {
                            int checksum;
                            int.TryParse(replyStr.Substring(0, eofIndex), out checksum);
                            // A zero or unparsable checksum is ignored, and the loop keeps waiting
                            // until the timeout.
                            if (checksum > 0)
                            {
                                if (IsOk(replyStr))
                                {
                                    data = buffer.GetRange(dataIndex, dataSize).ToArray();
                                    var calcChecksum = CRC.CRC16_XMODEM(data);

                                    // With any verification type other than CRC, OK alone is
                                    // enough and the computed checksum is ignored.
                                    if (verification != VerificationType.CRC || checksum == calcChecksum)
                                        return CommandResult.Ok;
                                    return CommandResult.Error;
                                }
                                else if (IsError(replyStr))
                                {
                                    return CommandResult.Error;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }
                
            } while (DateTime.Now - start < replyTimeOut);

            var message = $"No data from instrument within {replyTimeOut.TotalSeconds} seconds";
            log.Error(message);
            log.DebugFormat("Buffer dump: [{0}]", buffer);
            throw new TimeoutException(message);
        }

    }
}
