/*
 * Keeps a link connected on a background task, reconnecting after failures, and pushes queued
 * outbound bytes through the live session. Start launches TaskRunner under accessLock. TaskRunner
 * connects, then loops draining writeQueue and polling the session for input until cancellation,
 * while QueForWriting can add data from any thread under writeLock. Connection errors go to
 * ExceptionChannel and lifecycle steps to NotificationChannel, while data events come straight
 * from the base link's channels.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Retlang.Channels;

namespace Calsatra.Driver.Link
{
    public class LinkServer : ILinkServer, IEventedStream
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LinkServer));

        private Task task;
        private CancellationTokenSource cancellectionSource;

        // This queue stores the data to be written by the server.
        private readonly Queue<ArraySegment<byte>> writeQueue = new Queue<ArraySegment<byte>>();
        private readonly object writeLock = new object();

        private readonly object accessLock = new object();

        public LinkServer(ILink baseLink)
        {
            BaseLink = baseLink;
            ReconnectInterval = TimeSpan.MaxValue;
            ExceptionChannel = new Channel<Exception>();
            NotificationChannel = new Channel<LinkServerNotificationArgs>();
            ReconnectInterval = TimeSpan.FromSeconds(10);
        }

        public LinkServer(ILink baseLink, TimeSpan reconnectInterval)
        {
            BaseLink = baseLink;
            ReconnectInterval = reconnectInterval;
            ExceptionChannel = new Channel<Exception>();
            NotificationChannel = new Channel<LinkServerNotificationArgs>();
        }

        public IChannel<RawDataEventArgs> InDataChannel
        {
            get { return BaseLink.InDataChannel; }
        }

        public IChannel<RawDataEventArgs> OutDataChannel
        {
            get { return BaseLink.OutDataChannel; }
        }

        public IChannel<Exception> ExceptionChannel { get; private set; }
        public IChannel<LinkServerNotificationArgs> NotificationChannel { get; private set; }

        public ILink BaseLink { get; private set; }
        public TimeSpan ReconnectInterval { get; set; }
        public bool IsRunning { get; set; }

        public void Start()
        {
            lock (accessLock)
            {
                log.Debug("Start");

                if (IsRunning)
                {
                    log.Warn("Already started, cannot start running server.");
                    throw new InvalidOperationException("Link server is already running");
                }

                cancellectionSource = new CancellationTokenSource();
                IsRunning = true;
                
                NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Starting));

                // The continuation runs however TaskRunner ends (normal exit, exception, or
                // cancellation before it started). Stopped is therefore always published and
                // IsRunning reset, so Start can be called again.
                task = Task.Factory.StartNew(TaskRunner, cancellectionSource.Token).ContinueWith(
                    (arg) => { 
                        NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Stopped));
                        IsRunning = false;
                    });
            }
        }

        public void Stop()
        {
            lock (accessLock)
            {
                log.Debug("Stop");

                if (!IsRunning)
                    return;

                cancellectionSource.Cancel();
                NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Stopping));
                // Waits at most one second. TaskRunner sees cancellation at its next loop check,
                // after the current 100 ms ReadAvailable poll, or wakes at once from the reconnect
                // wait, which watches the token's handle. If the task takes longer, Stop returns
                // anyway and Stopped arrives later from the continuation.
                task.Wait(1000);
            }
        }

        private void TaskRunner()
        {
            IsRunning = true;
            NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Started));

            while (!cancellectionSource.Token.IsCancellationRequested)
            {
                // Run as long as the client wants
                try
                {
                    NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Connecting));
                    using (var session = BaseLink.Connect())
                    {
                        NotificationChannel.Publish(new LinkServerNotificationArgs(LinkServerNotficationType.Connected));
                        while (!cancellectionSource.Token.IsCancellationRequested)
                        {
                            lock (writeLock)
                            {
                                // The whole queue is written and cleared while holding writeLock,
                                // so QueForWriting blocks until the batch is sent. If a write
                                // throws, Clear is skipped, and the whole queue, including entries
                                // already sent, is written again on the next connection.
                                if (writeQueue.Count > 0)
                                {
                                    foreach (var write in writeQueue)
                                    {
                                        session.Write(write.Array, write.Offset, write.Count);
                                    }
                                    writeQueue.Clear();
                                }
                            }

                            // Polls for input with a 100 ms timeout, which bounds how long new
                            // writes wait and how quickly cancellation is seen. Data read here
                            // reaches subscribers through the base link's InDataChannel.
                            session.ReadAvailable(TimeSpan.FromMilliseconds(100));
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionChannel.Publish(e);
                }

                // TimeSpan.MaxValue means run once: after the first session ends or fails, the
                // task exits instead of reconnecting.
                if (ReconnectInterval == TimeSpan.MaxValue)
                {
                    break;
                }

                // Sleep until we want to assume again (or someone cancels us)
                cancellectionSource.Token.WaitHandle.WaitOne(ReconnectInterval);
            }
        }

        public void QueForWriting(byte[] data, int offset, int count)
        {
            lock (writeLock)
            {
                // ArraySegment refers to the caller's array without copying, so the bytes are sent
                // as they are when the task drains the queue. The caller should leave that range
                // unchanged until then.
                writeQueue.Enqueue(new ArraySegment<byte>(data, offset, count));
            }
        }
    }
}
