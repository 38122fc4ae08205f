/*
 * Watches server-side TCP links and disposes those that have died or gone quiet. A one-second
 * timer runs AliveCheck, which probes each link's connection no more often than its check interval
 * and compares the time since its last received data with its no-data timeout. Arrival of data is
 * tracked by subscribing to each link's incoming channel on a fiber, whose callback refreshes the
 * link's timestamp. The client dictionary is guarded by one lock, taken by the timer callback, the
 * data callback, Add and the disconnect handler.
 */
using Common.Logging;
using Retlang.Fibers;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Calsatra.Driver.Link
{
    /// <summary>
    /// Per-link timing state; both timestamps start at registration, so a new link gets the full
    /// no-data timeout before it can be dropped.
    /// </summary>
    internal class TcpServerLinkStatus
    {
        public TcpServerLinkStatus(TcpLifetimeBehaviour behaviour)
        {
            this.Behaviour = behaviour;
            LastCheck = DateTime.Now;
            LastDataReceived = DateTime.Now;
        }

        public TcpLifetimeBehaviour Behaviour { get; private set; }
        public DateTime LastDataReceived { get; set; }
        public DateTime LastCheck { get; set; }
    }

    public class TcpLinkLifeTimeManager : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TcpLinkLifeTimeManager));

        private readonly Timer timer;
        private readonly object clientAccessLock = new object();
        private readonly IFiber fiber = new PoolFiber();

        private readonly Dictionary<TcpServerLink, TcpServerLinkStatus> clients =
            new Dictionary<TcpServerLink, TcpServerLinkStatus>();

        public TcpLinkLifeTimeManager()
        {
            // Due time and period are both 1000 ms, so every check has about one second of
            // resolution on top of each link's own intervals.
            timer = new Timer(AliveCheck, null, 1000, 1000);
            // The fiber runs the data-arrival callbacks registered in Add.
            fiber.Start();
        }

        public void Dispose()
        {
            foreach (KeyValuePair<TcpServerLink, TcpServerLinkStatus> linkInfo in clients)
            {
                linkInfo.Key.Dispose();
            }

            timer.Dispose();
        }

        private void AliveCheck(object o)
        {
            // Links to drop are collected first and removed after the scan, because removing
            // entries from the dictionary while enumerating it would throw.
            List<TcpServerLink> deleteList = new List<TcpServerLink>();

            lock (clientAccessLock)
            {
                foreach (KeyValuePair<TcpServerLink, TcpServerLinkStatus> i in clients)
                {
                    //Just testing connection is not determining if the client is alive
                    if (DateTime.Now - i.Value.LastCheck > i.Value.Behaviour.IsDisconnectedCheckInterval)
                    {
                        i.Value.LastCheck = DateTime.Now;
                        // Two probes in turn: the cheap Connected flag, then TryIsConnected's
                        // socket poll, which catches peers that closed while Connected still reads
                        // true.
                        if (!i.Key.IsConnected)
                        {
                            log.DebugFormat("TCP client not connected, removing {0}", i.Key.Endpoint);
                            deleteList.Add(i.Key);
                            continue;
                        }
                        else if (!i.Key.TryIsConnected())
                        {
                            log.DebugFormat("TCP client not connected, removing {0}", i.Key.Endpoint);
                            deleteList.Add(i.Key);
                            continue;
                        }
                    }

                    //We check that we have received some data
                    if (DateTime.Now - i.Value.LastDataReceived > i.Value.Behaviour.DisconnectionTimeoutAfterNoData)
                    {
                        // With the default 120 s timeout, a link whose last data arrived at time t
                        // is removed on the first tick after t + 120 s, even when both probes
                        // above passed.
                        log.DebugFormat("No data received within timeout, removing {0}", i.Key.Endpoint);
                        deleteList.Add(i.Key);
                    }
                }

                foreach (TcpServerLink linkToDelete in deleteList)
                {
                    // Disposing closes the link's stream and client; the entry is then removed
                    // while the lock is still held.
                    linkToDelete.Dispose();
                    log.DebugFormat("TCP client removed {0}", linkToDelete.Endpoint);
                    RemoveClient(linkToDelete);
                }
            }
        }

        public void Add(TcpServerLink link, TcpLifetimeBehaviour behaviour)
        {
            lock (clientAccessLock)
            {
                log.DebugFormat("Adding TcpServerLink to life time manager {0}", link.Endpoint);
                // Dictionary.Add throws if the same link is registered twice.
                clients.Add(link, new TcpServerLinkStatus(behaviour));
                // The callback looks the link up again under the lock, so data arriving after the
                // link was removed changes nothing.
                link.InDataChannel.Subscribe(fiber, x => { lock (clientAccessLock) { TcpServerLinkStatus status; if (clients.TryGetValue(link, out status)) { status.LastDataReceived = DateTime.Now; } } });
                link.OnDisconnected += link_OnDisconnected;
                // Turns on TCP keep-alive with a 120 s idle time and a 5 s probe interval, both
                // given in milliseconds.
                SetSocketKeepAliveValues(link.Client, 120 * 1000, 5 * 1000);
            }
        }

        private void link_OnDisconnected(object sender, LinkStateChangeEventArgs e)
        {
            lock (clientAccessLock)
            {
                log.DebugFormat("Link disconnected, removing {0}", ((TcpServerLink)sender).Endpoint);
                // Removing a key that is already gone does nothing, so this handler and AliveCheck
                // can both remove the same link.
                RemoveClient((TcpServerLink)sender);
            }
        }

        private void RemoveClient(TcpServerLink l)
        {
            clients.Remove(l);
            log.DebugFormat("TCP client removed {0}", l.Endpoint);
        }

        //as suggested by http://stackoverflow.com/questions/1387459/how-to-check-if-tcpclient-connection-is-closed
        private void SetSocketKeepAliveValues(TcpClient client, int keepAliveTime, int keepAliveInterval)
        {
            //KeepAliveTime: default value is 2hr
            //KeepAliveInterval: default value is 1s and Detect 5 times

            uint dummy = 0;//lenth = 4
            byte[] inOptionValues = new byte[Marshal.SizeOf(dummy) * 3];//size = lenth * 3 = 12

            bool OnOff = true;

            BitConverter.GetBytes((uint)(OnOff ? 1 : 0)).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes((uint)keepAliveTime).CopyTo(inOptionValues, Marshal.SizeOf(dummy));
            BitConverter.GetBytes((uint)keepAliveInterval).CopyTo(inOptionValues, Marshal.SizeOf(dummy) * 2);

            // IOControl(KeepAliveValues) is Windows-only; the socket options below set the same on every platform (in seconds)
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, OnOff);
            // Milliseconds are turned into whole seconds with a floor of 1, so 120000 ms gives 120
            // and 500 ms gives 1 instead of 0.
            client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Math.Max(1, keepAliveTime / 1000));
            client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Math.Max(1, keepAliveInterval / 1000));
        }
    }
}
