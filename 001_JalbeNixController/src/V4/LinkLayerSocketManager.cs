/*
 * Owns every link-layer socket sharing one Slip link and routes traffic among them. Receive takes
 * one decoded frame per call and hands it to the socket whose address pair matches. For an unknown
 * peer sending SYN, it creates a socket. When no valid frame is ready, it runs the timeout pass.
 * Open and CloseAll manage socket lifetimes, and each socket reads Slip and TimeOut back from this
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace JalbeNix.Controller.V4
{
    public class LinkLayerSocketManager
    {
        public Slip Slip { get; }
        /// <summary>
        /// Timeout in DateTime ticks. The default of 0 disables the sockets' timeout handling.
        /// </summary>
        public long TimeOut { get; }
        public bool AllClosed { get { return !this.m_Sockets.Any(x => x.State != SocketState.CLOSED);} }
        public List<LinkLayerSocket> m_Sockets = new List<LinkLayerSocket>();

        public LinkLayerSocketManager(Slip slip, int timeOutMillis = 0)
        {
            this.Slip = slip;
            this.TimeOut = TimeSpan.FromMilliseconds(timeOutMillis).Ticks;
        }

        /// <summary>
        /// Runs up to three rounds, each closing every socket that is opening or established, and
        /// sleeps one timeout between rounds. With force, every socket is marked CLOSED and READY
        /// without sending anything.
        /// </summary>
        public bool CloseAll(bool force = false)
        {
            for (int i = 0; i < 3; i++)
            {
                var wait = false;
                foreach (var socket in this.m_Sockets)
                {
                    if (force)
                    {
                        socket.State = SocketState.CLOSED;
                        socket.WaitState = WaitState.READY;
                    }
                    else if (socket.State != SocketState.CLOSED && socket.State <= SocketState.ESTABLISHED)
                    {
                        socket.Close();
                        wait = true;
                    }
                }
                if (!wait)
                {
                    break;
                }
                // With TimeOut 0 this sleeps 0 ms, so the rounds repeat immediately.
                Thread.Sleep((int)new TimeSpan(this.TimeOut).TotalMilliseconds);
            }
            return this.AllClosed;
        }

        /// <summary>
        /// A source of 0 means pick the first free address from 0x80 upward; if 0x80 and 0x81 are
        /// taken, 0x82 is chosen.
        /// </summary>
        public LinkLayerSocket Open(byte dst, byte src = 0)
        {
            if (src == 0)
            {
                src = 0x80;
                while (this.m_Sockets.Any(x => x.Src == src))
                {
                    src++;
                }
            }

            var existingSocket = this.FindSocket(src, dst);
            if (existingSocket != null)
            {
                // Reopening an existing address pair succeeds only if that socket is CLOSED;
                // otherwise null is returned.
                return existingSocket.Open() ? existingSocket : null;
            }

            var newSocket = new LinkLayerSocket(this, src, dst);
            this.m_Sockets.Add(newSocket);
            newSocket.Open();
            return newSocket;
        }

        public void HandleForTimeOut()
        {
            foreach (var socket in this.m_Sockets)
            {
                socket.HandleTimeout();
            }
        }

        /// <summary>
        /// Returns a socket and its payload only when new data arrived. Control packets, duplicates
        /// and incomplete reads return null.
        /// </summary>
        public LinkLayerSocket Receive(out byte[] payload)
        {
            payload = null;
            var package = this.Slip.ReadPackage();
            var header = LinkLayerHeader.FromArray(package, out var data);
            if (header != null)
            {
                // Addresses are swapped for lookup, because the packet's Dst is our socket's Src.
                var receivedSocket = this.FindSocket(header.Value.Dst, header.Value.Src);
                if (receivedSocket != null)
                {
                    if (receivedSocket.ProcessReceivedHeader(header))
                    {
                        payload = data;
                        return receivedSocket;
                    }
                }
                else if (header.Value.Type.HasFlag(PackageType.SYN))
                {
                    // A SYN for an unknown pair creates a passive socket, which answers with
                    // SYN|ACK.
                    var newSocket = new LinkLayerSocket(this, header.Value.Dst, header.Value.Src);
                    this.m_Sockets.Add(newSocket);
                    newSocket.ProcessReceivedHeader(header);
                }
            }
            else
            {
                // Any read that produced no valid frame, including each byte still in the middle
                // of a frame, triggers a timeout pass over all sockets.
                this.HandleForTimeOut();
            }
            return null;
        }

        private LinkLayerSocket FindSocket(byte src, byte dst)
        {
            foreach (var socket in this.m_Sockets)
            {
                if (socket.Src == src && socket.Dst == dst)
                {
                    return socket;
                }
            }
            return null;
        }
    }
}
