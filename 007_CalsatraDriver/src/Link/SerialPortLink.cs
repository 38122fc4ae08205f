/*
 * Provides a serial-port link. SerialPortLink opens one SerialPort on first connect and hands each
 * connect a SerialLinkSession that reads and writes that shared port. The port lives until the
 * base Link's reference count drops to zero, when OnDisposeSessionImpl unhooks and disposes it;
 * the sessions own nothing. Port error events become SerialPortException values published on the
 * link's ExceptionChannel rather than thrown.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Common.Logging;

namespace Calsatra.Driver.Link
{
    public class SerialPortException : Exception
    {
        public SerialError EventType { get; private set; }

        /// <summary>
        /// The message embeds the SerialError name, e.g. "Serial event error Frame", and EventType
        /// keeps the raw value for callers that switch on it.
        /// </summary>
        public SerialPortException(SerialError eventType) : 
            base(string.Format("Serial event error {0}", eventType))
        {
            EventType = eventType;
        }
    }

    public class SerialLinkSession : LinkSession
    {
        private static ILog log = LogManager.GetLogger(typeof(SerialLinkSession));
        private readonly SerialPort serialPort;

        public SerialLinkSession(SerialPort serialPort, SerialPortLink parent, Action<ILinkSession> onDispose) : base(parent, onDispose)
        {
            this.serialPort = serialPort;
        }

        /// <summary>
        /// Blocks for time out time to expire or available data whichever arrives first
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        protected override byte[] _ReadAvailable(TimeSpan timeout)
        {
            // Fast path: when bytes are already buffered, they are returned at once without
            // waiting, whatever the timeout.
            if (serialPort.BytesToRead > 0)
            {
                // Read fast if there is data to be read
                var data = new byte[serialPort.BytesToRead];
                serialPort.Read(data, 0, data.Length);
                return data;
            }

            int readTimeout = serialPort.ReadTimeout;
            var buf = new byte[255];
            try
            {
                // The port's configured ReadTimeout is swapped for the caller's timeout only for
                // this read and restored in finally, so other reads keep their own timeout. For
                // example, a 100 ms timeout makes Read give up after 100 ms. The result is trimmed
                // to the bytes actually read, at most 255.
                serialPort.ReadTimeout = (int) timeout.TotalMilliseconds;
                var output = new byte[serialPort.Read(buf, 0, buf.Length)];
                
                Array.Copy(buf, 0, output, 0, output.Length);
                
                return output;
            }
            catch (TimeoutException)
            {
                // A timeout is not an error here: the empty array tells LinkSession.ReadAvailable
                // that nothing arrived, and it publishes no event for it.
                return new byte[] {};
            }
            catch(Exception e)
            {
                log.WarnFormat("Serial port exception (except timeout)", e);
                throw e;
            }
            finally
            {
                serialPort.ReadTimeout = readTimeout;
            }
        }

        public override void FlushInbuffer()
        {
            serialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Check how many bytes are available to be read
        /// </summary>
        /// <returns></returns>
        public override bool IsDataAvailable()
        {
            return serialPort.BytesToRead > 0;
        }

        protected override int _Read(byte[] data, int offset, int count)
        {
            return serialPort.Read(data, offset, count);
        }

        protected override void _Write(byte[] data, int offset, int count)
        {
            serialPort.Write(data, offset, count);
        }

        public override void DisposeSession()
        {
            // Note this is independent of the underlying link as the connection is owned by the serial port
            // and not this specific link session
        }
    }

    public class SerialPortLink : Link
    {
        private static ILog log = LogManager.GetLogger(typeof(SerialPortLink));
        private readonly object accessLock = new object();

        public string PortName { get; private set; }
        public int BaudRate { get; private set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        public SerialPortLink(string portName, int baudrate, SessionManagementType sessionManagement = SessionManagementType.NoNesting) : base(sessionManagement)
        {
            log.DebugFormat("{0}:{1}:{2}", portName, baudrate, sessionManagement);
            PortName = portName;
            BaudRate = baudrate;
            // Both default to 2000 ms. They are copied into the SerialPort only when ConnectImpl
            // creates it, so changing them while the port is open has no effect until it is
            // reopened.
            ReadTimeout = 2000;
            WriteTimeout = 2000;
        }

        public SerialPort SerialPort { get; private set; }

        public override ILinkSession ConnectImpl(Action<ILinkSession> disposeSessionAction)
        {
            lock (accessLock)
            {
                // The port is created only when none exists, so nested sessions allowed by the
                // session management type all share one open port.
                if (SerialPort == null)
                {
                    // Make a new SerialPort
                    SerialPort = new SerialPort
                    {
                        ReadTimeout = ReadTimeout,
                        WriteTimeout = WriteTimeout,
                        Parity = Parity.None,
                        DataBits = 8,
                        StopBits = StopBits.One,
                        Handshake = Handshake.None,
                        PortName = PortName,
                        BaudRate = BaudRate,
                        DtrEnable = true
                    };

                    SerialPort.ErrorReceived += serialPort_ErrorReceived;

                    // Open the port (or try 5 times before bubbling up the exception)
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            log.InfoFormat(i == 0 ? "Trying to open {0} {1}" : "Trying again to open {0} {1}", SerialPort.PortName, SerialPort.BaudRate);
                            // Up to five attempts are made, 100 ms apart. On the fifth failure the
                            // handler is unhooked, SerialPort is cleared so a later connect starts
                            // over, and the exception is rethrown; Link.Connect then resets its
                            // session count to zero.
                            SerialPort.Open();
                      
                            if (i == 0)
                                log.DebugFormat("Succesfully opened {0} {1}", SerialPort.PortName, SerialPort.BaudRate);
                            else
                                log.DebugFormat("Succesfully opened {0} {1} after trying {2} times", SerialPort.PortName, SerialPort.BaudRate, i+1);
                            
                            break;
                        }
                        catch (Exception e)
                        {
                            log.WarnFormat("Failed to open {0} {1} {2} {3}", SerialPort.PortName, SerialPort.BaudRate, e.Message, e.HResult);
                          
                            if (SerialPort.IsOpen) SerialPort.Close();
                            SerialPort.Dispose();

                            Thread.Sleep(100);
                            if (i == 4)
                            {
                                SerialPort.ErrorReceived -= serialPort_ErrorReceived;
                                SerialPort = null;
                                throw;
                            }
                        }
                    }

                    // Give the serial connection time to get ready
                    Thread.Sleep(100);
                }

                // Each call gets a new session object over the same port, and disposing it reaches
                // this link only through disposeSessionAction.
                return new SerialLinkSession(SerialPort, this, disposeSessionAction);
            }
        }

        public override bool IsConnected
        {
            get
            {
                return SerialPort != null && SerialPort.IsOpen;
            }
        }

        /// <summary>
        /// Error events arrive from SerialPort's own event thread, apart from any read or write.
        /// They are reported on ExceptionChannel but do not close the port.
        /// </summary>
        private void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            log.DebugFormat("Serial port error: {0}", e.EventType);
            ExceptionChannel.Publish(new SerialPortException(e.EventType));
        }

        public override void OnDisposeSessionImpl()
        {
            // Always close this port once told to when all sessions are closed
            if (SerialPort == null) return;
            // Unhooking before Dispose and clearing SerialPort lets the next ConnectImpl build a
            // fresh port. The early return makes repeated calls do nothing.
            SerialPort.ErrorReceived -= serialPort_ErrorReceived;
            SerialPort.Dispose();
            SerialPort = null;
        }

        public override void Dispose()
        {
            // Closes the port directly and leaves the base class's session count unchanged.
            OnDisposeSessionImpl();
        }
    }
}
