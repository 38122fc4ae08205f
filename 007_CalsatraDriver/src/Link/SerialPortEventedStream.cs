using System;
using System.IO.Ports;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// A stream that sends events containing the data handled, ie. read and written with in a stream
    /// </summary>
    public class SerialPortEventedStream : EventedStream
    {
        readonly SerialPort serialPort;

        public SerialPortEventedStream(SerialPort serialPort) : base(serialPort.BaseStream)
        {
            this.serialPort = serialPort;
            // SerialPort raises ErrorReceived on its own thread. The error is only published as an
            // exception and is not thrown to any reader or writer.
            this.serialPort.ErrorReceived += serialPort_ErrorReceived;
        }

        void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            ExceptionChannel.Publish(new SerialPortException(e.EventType));
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Note that a serial port by default blocks until the full read request has
                // been read. This isn't the desired behavior so read as many bytes as
                // BytesToRead reports, up to the requested count
                int toRead = serialPort.BytesToRead;

                if (toRead > 0)
                {
                    // For example, with 10 bytes buffered and count 4, this reads 4 and leaves 6
                    // for the next call. With nothing buffered it returns 0 without an event, and
                    // that 0 does not mean end of stream.
                    int returnVal = BaseStream.Read(buffer, offset, (toRead > count) ? count : toRead);
                    InDataChannel.Publish(new RawDataEventArgs(buffer, offset, returnVal));
                    return returnVal;
                }
                return 0;
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }
    }
}
