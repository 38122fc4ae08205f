/*
 * Wraps any Stream so that each successful read and write is copied into an event on InDataChannel
 * or OutDataChannel. Every failure in the wrapped members is published on ExceptionChannel and
 * then rethrown unchanged. The stream itself only forwards calls to BaseStream, so position,
 * length and seeking behave exactly as the wrapped stream does. Derived classes override Read to
 * change how it blocks but keep the same publish-then-return pattern, and disposal is announced on
 * DisposedChannel.
 */
using System;
using System.IO;
using Retlang.Channels;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// A stream that sends events containing the data handled, ie. read and written with in a stream
    /// </summary>
    public class EventedStream : Stream, IEventedStream
    {
        /// <summary>
        /// The channels are created here and never replaced, so subscriptions made right after
        /// construction see every later event. baseStream is stored as given with no null check, so
        /// a null fails only when a member is first used.
        /// </summary>
        public EventedStream(Stream baseStream)
        {
            BaseStream = baseStream;
            InDataChannel = new Channel<RawDataEventArgs>();
            OutDataChannel = new Channel<RawDataEventArgs>();
            ExceptionChannel = new Channel<Exception>();
            DisposedChannel = new Channel<bool>();
        }

        public Stream BaseStream { get; private set; }

        #region IEventedStream members
        /// <summary>
        /// Each read event corresponding to the Stream.Read(...) this Stream wraps
        /// </summary>
        public IChannel<RawDataEventArgs> InDataChannel { get; private set; }

        /// <summary>
        /// Each write event corresponding to the Stream.Write(...) this Stream wraps
        /// </summary>
        public IChannel<RawDataEventArgs> OutDataChannel { get; private set; }

        /// <summary>
        /// Each time an exception occurs is sends the exception to these subscribers
        /// </summary>
        public IChannel<Exception> ExceptionChannel { get; private set; }

        public IChannel<bool> DisposedChannel { get; private set; }
        #endregion IEventedStream members

        #region Stream impls
        public override bool CanRead
        {
            get
            {
                try
                {
                    return BaseStream.CanRead;
                }
                catch (Exception e)
                {
                    // Publishing before the bare throw lets observers see the failure, while the
                    // caller still gets the original exception and stack trace.
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
        }

        public override bool CanSeek
        {
            get
            {
                try
                {
                    return BaseStream.CanSeek;
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
        }

        public override bool CanWrite
        {
            get
            {
                try
                {
                    return BaseStream.CanWrite;
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
        }

        public override long Length
        {
            get
            {
                try
                {
                    return BaseStream.Length;
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
        }

        public override long Position
        {
            get
            {
                try
                {
                    return BaseStream.Position;
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
            set
            {
                try
                {
                    BaseStream.Position = value;
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                    throw;
                }
            }
        }

        public override void Flush()
        {
            try
            {
                BaseStream.Flush();
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            try
            {
                return BaseStream.Seek(offset, origin);
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }

        public override void SetLength(long value)
        {
            try
            {
                BaseStream.SetLength(value);
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Only the bytes actually read are published: asking for count 100 and getting 40
                // gives an event holding the 40 bytes from buffer[offset] onward. At end of stream
                // returnVal is 0 and an empty event is still published.
                int returnVal = BaseStream.Read(buffer, offset, count);
                InDataChannel.Publish(new RawDataEventArgs(buffer, offset, returnVal));
                return returnVal;
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // The event is published only after the wrapped write returns, so a write that
                // throws produces an exception event but no OutDataChannel event.
                BaseStream.Write(buffer, offset, count);
                OutDataChannel.Publish(new RawDataEventArgs(buffer, offset, count));
            }
            catch (Exception e)
            {
                ExceptionChannel.Publish(e);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is the standard disposing argument, which is true when reached through
            // Dispose() or Close(). Observers receive it after the base cleanup has run.
            base.Dispose(disposing);
            DisposedChannel.Publish(disposing);
        }
        #endregion

        #region Timeout Implementations
        /// <summary>
        /// The timeout members pass straight through without the try/catch used above. An exception
        /// from a stream that does not support timeouts therefore reaches the caller without being
        /// published on ExceptionChannel.
        /// </summary>
        public override int ReadTimeout
        {
            get { return BaseStream.ReadTimeout; }
            set { BaseStream.ReadTimeout = value; }
        }

        public override bool CanTimeout
        {
            get { return BaseStream.CanTimeout; }
        }

        public override int WriteTimeout
        {
            get { return BaseStream.WriteTimeout; }
            set { BaseStream.WriteTimeout = value; }
        }
        #endregion
    }
}
