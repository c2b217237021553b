/*
 * Implements one end of a TCP-like connection over the SLIP link. The state machine runs from
 * CLOSED through a SYN handshake to ESTABLISHED, then through a FIN teardown, with 8-bit sequence
 * numbers advanced by each packet's SequenceIncrease. Outgoing packets are built in Send and kept
 * in m_LastTransfer, then framed through the owning manager's Slip, so HandleTimeout can resend
 * the same bytes. The manager hands received headers to ProcessReceivedHeader, which updates ToAck
 * and the state and reports whether new data arrived. WaitState records two things: an ACK owed to
 * the peer, which rides on the next outgoing packet, and an unacknowledged DATA packet, which
 * blocks further data sends.
 */
using System;
using System.Linq;
using JalbeNix.Controller.V3;

namespace JalbeNix.Controller.V4
{
    public class LinkLayerSocket
    {
        public byte Src;
        public byte Dst;
        public SocketState State;
        public WaitState WaitState;
        /// <summary>
        /// Tick stamps from DateTime.Now, compared against the manager's TimeOut, which is also in
        /// ticks.
        /// </summary>
        public long SentAt = GetTicks();
        public long ReceivedAt = GetTicks();
        /// <summary>
        /// Next sequence number this end sends. It advances after each new packet by that packet's
        /// SequenceIncrease and wraps at 256.
        /// </summary>
        public byte SeqNumber;
        /// <summary>
        /// Sequence number expected next from the peer, echoed in the Ack field of every outgoing
        /// header.
        /// </summary>
        public byte ToAck;
        /// <summary>
        /// Transmission count for m_LastTransfer. Send sets it to -1 so that the first SendBuffer
        /// brings it to 0.
        /// </summary>
        public int Retries;

        private LinkLayerSocketManager m_Owner;
        /// <summary>
        /// Unframed bytes of the last packet sent. SendBuffer retransmits them unchanged, so
        /// retries never move the sequence number.
        /// </summary>
        private byte[] m_LastTransfer;


        public LinkLayerSocket(LinkLayerSocketManager owner, byte src, byte dst)
        {
            this.m_Owner = owner;
            this.Src = src;
            this.Dst = dst;
            this.ResetSequence();
        }
        /// <summary>
        /// Only a CLOSED socket can open. It picks a fresh random sequence number, sends SYN, and
        /// waits in SYN_SENT for a matching SYN|ACK.
        /// </summary>
        public bool Open()
        {
            if (this.State != SocketState.CLOSED)
            {
                return false;
            }
            this.ResetSequence();
            this.Send(PackageType.SYN);
            this.State = SocketState.SYN_SENT;
            return true;
        }

        /// <summary>
        /// From any state other than ESTABLISHED, the socket is just marked CLOSED without telling
        /// the peer, and false is returned.
        /// </summary>
        public bool Close()
        {
            if (this.State != SocketState.ESTABLISHED)
            {
                this.State = SocketState.CLOSED;
                return false;
            }

            if (this.WaitState.HasFlag(WaitState.ACK_REQUESTED))
            {
                this.Send(PackageType.NONE);
            }

            // While DATA is unacknowledged, the FIN is held back and false is returned, so the
            // caller has to call Close again later.
            if (this.WaitState.HasFlag(WaitState.WAITING_FOR_ACK))
            {
                return false;
            }

            this.Send(PackageType.FIN);
            this.State = SocketState.FIN_WAIT_1;
            return true;
        }

        /// <summary>
        /// Builds, checksums and transmits one packet. It returns false without sending when the
        /// final type is NONE, that is, no flags were given and no ACK is owed.
        /// </summary>
        private bool Send(PackageType type = PackageType.NONE, byte[] data = null)
        {
            var header = new LinkLayerHeader
            {
                Src = this.Src,
                Dst = this.Dst,
                Ack = this.ToAck,
                Seq = this.SeqNumber,
                Type = type
            };

            // An owed ACK rides on this packet and is then cleared.
            if (this.WaitState.HasFlag(WaitState.ACK_REQUESTED))
            {
                header.Type |= PackageType.ACK;
                this.WaitState &= ~WaitState.ACK_REQUESTED;
            }

            // A payload is attached only together with the DATA flag, and attaching one marks the
            // socket as waiting for its ACK.
            if (data != null && header.Type.HasFlag(PackageType.DATA))
            {
                header.Length = (byte)data.Length;
                this.WaitState |= WaitState.WAITING_FOR_ACK;
            }
            else
            {
                header.Length = 0;
            }

            if (header.Type == PackageType.NONE)
            {
                return false;
            }

            // The CRC first covers the header bytes after the checksum, then continues over the
            // payload using the header result as its start value. FromArray checks those same
            // frame bytes in one call.
            header.CheckSum = Crc8.crc_8(header.AsArray(), 1, LinkLayerHeader.SIZE - 1, 0);

            this.m_LastTransfer = new byte[LinkLayerHeader.SIZE + header.Length];

            if (header.Length > 0)
            {
                header.CheckSum = Crc8.crc_8(data, 0, data.Length, header.CheckSum);
                Array.Copy(data, 0, this.m_LastTransfer, LinkLayerHeader.SIZE, header.Length);
            }

            // The header goes in after the payload copy, once the checksum is final.
            header.ToArray(this.m_LastTransfer);

            // The sequence number advances once per new packet, never per retransmission.
            this.SeqNumber += header.SequenceIncrease;
            this.Retries = -1;

            this.SendBuffer();
            return true;

        }

        /// <summary>
        /// Frames m_LastTransfer between two END bytes with escaping, restamps SentAt and counts
        /// the attempt. Both first sends and resends use it.
        /// </summary>
        private void SendBuffer()
        {
            this.SentAt = GetTicks();
            this.Retries++;

            this.m_Owner.Slip.AppendStartStop();

            this.m_Owner.Slip.AppendUnslipped(this.m_LastTransfer, 0, this.m_LastTransfer.Length);

            this.m_Owner.Slip.AppendStartStop();
        }

        private static long GetTicks()
        {
            return DateTime.Now.Ticks;
        }

        /// <summary>
        /// Null data sends only an owed ACK, if there is one. Otherwise data goes out only on an
        /// ESTABLISHED socket with no DATA outstanding. When blocked, an owed ACK is still flushed
        /// and false is returned, so the caller must retry.
        /// </summary>
        public bool Send(byte[] data)
        {
            if (data == null)
            {
                return this.Send();
            }

            if (this.State != SocketState.ESTABLISHED)
            {
                return false;
            }

            if (this.WaitState.HasFlag(WaitState.WAITING_FOR_ACK))
            {
                if (this.WaitState.HasFlag(WaitState.ACK_REQUESTED))
                {
                    this.Send(PackageType.NONE);
                }
                return false;
            }
            return this.Send(PackageType.DATA, data);
        }

        /// <summary>
        /// Does nothing when the manager's TimeOut is 0. An owed ACK goes out alone after a quarter
        /// timeout since the last send; with 400 ms that is 100 ms.
        /// </summary>
        public void HandleTimeout()
        {
            if (this.m_Owner.TimeOut > 0)
            {
                if (this.WaitState.HasFlag(WaitState.ACK_REQUESTED) && GetTicks() - this.SentAt > this.m_Owner.TimeOut / 4)
                {
                    this.Send(PackageType.NONE);
                }
                // Retransmission waits one timeout after both the last received package and the last send.
                if (this.WaitState.HasFlag(WaitState.WAITING_FOR_ACK) && GetTicks() - this.ReceivedAt > this.m_Owner.TimeOut && GetTicks() - this.SentAt > this.m_Owner.TimeOut)
                {
                    // Resends the stored bytes without touching SeqNumber; only Retries and SentAt
                    // change.
                    this.SendBuffer();
                }
            }
        }

        /// <summary>
        /// Returns true only when an ESTABLISHED socket receives a DATA packet with a new sequence,
        /// which is what changes ToAck. The caller then passes the payload up. Headers addressed to
        /// another Src are ignored.
        /// </summary>
        internal bool ProcessReceivedHeader(LinkLayerHeader? receivedHeader)
        {
            if (receivedHeader == null)
            {
                return false;
            }
            if (receivedHeader.Value.Dst != this.Src)
            {
                return false;
            }

            this.ReceivedAt = GetTicks();

            var lastAck = this.ToAck;
            // ToAck is updated from every accepted header before the state check. For example, Seq
            // 10 carrying 4 data bytes gives 15, so a repeated packet leaves ToAck unchanged and
            // is recognised as a duplicate.
            this.ToAck = (byte)(receivedHeader.Value.Seq + receivedHeader.Value.SequenceIncrease);
            switch (this.State)
            {
            case SocketState.CLOSED:
            {
                // Passive open: a bare SYN resets our sequence number and is answered with
                // SYN|ACK.
                if (receivedHeader.Value.Type == PackageType.SYN)
                {
                    this.ResetSequence();
                    this.Send(PackageType.SYN | PackageType.ACK);
                    this.State = SocketState.SYN_RCVD;
                }
                break;
            }
            case SocketState.SYN_SENT:
            {
                // The peer's Ack must equal our SeqNumber, which already includes the one our SYN
                // consumed.
                if (receivedHeader.Value.Type == (PackageType.SYN | PackageType.ACK) && receivedHeader.Value.Ack == this.SeqNumber)
                {
                    this.Send(PackageType.ACK);
                    this.State = SocketState.ESTABLISHED;
                }
                break;
            }
            case SocketState.SYN_RCVD:
            {
                if (receivedHeader.Value.Type == PackageType.ACK && receivedHeader.Value.Ack == this.SeqNumber)
                {
                    this.State = SocketState.ESTABLISHED;
                }
                break;
            }
            case SocketState.ESTABLISHED:
            {
                // Peer-initiated close: ACK and FIN are sent back to back, passing straight
                // through CLOSE_WAIT to LAST_ACK.
                if (receivedHeader.Value.Type == PackageType.FIN)
                {
                    this.State = SocketState.CLOSE_WAIT;
                    this.Send(PackageType.ACK);
                    this.Send(PackageType.FIN);
                    this.State = SocketState.LAST_ACK;
                    break;
                }
                var result = false;
                if (receivedHeader.Value.Type.HasFlag(PackageType.DATA))
                {
                    // A repeated DATA packet still sets an owed ACK, which tells the peer it
                    // arrived, but the result stays false so its payload isn't delivered twice.
                    result = lastAck != this.ToAck;
                    this.WaitState |= WaitState.ACK_REQUESTED;
                }
                // Our outstanding DATA counts as delivered only when the peer acknowledges exactly
                // our current SeqNumber.
                if (this.WaitState.HasFlag(WaitState.WAITING_FOR_ACK) && receivedHeader.Value.Type.HasFlag(PackageType.ACK) && receivedHeader.Value.Ack == this.SeqNumber)
                {
                    this.WaitState &= ~WaitState.WAITING_FOR_ACK;
                }
                return result;
            }
            case SocketState.FIN_WAIT_1:
            {
                if (receivedHeader.Value.Type == PackageType.ACK && receivedHeader.Value.Ack == this.SeqNumber)
                {
                    this.State = SocketState.FIN_WAIT_2;
                }
                break;
            }
            case SocketState.FIN_WAIT_2:
            {
                if (receivedHeader.Value.Type == PackageType.FIN)
                {
                    this.Send(PackageType.ACK);
                    this.State = SocketState.CLOSED;
                }
                break;
            }
            case SocketState.CLOSE_WAIT:
            {
                if (receivedHeader.Value.Type == PackageType.FIN)
                {
                    this.Send(PackageType.ACK);
                    this.Send(PackageType.FIN);
                    this.State = SocketState.LAST_ACK;
                }
                break;
            }
            case SocketState.LAST_ACK:
            {
                if (receivedHeader.Value.Type == PackageType.ACK && receivedHeader.Value.Ack == this.SeqNumber)
                {
                    this.State = SocketState.CLOSED;
                }
                break;
            }
            }
            return false;
        }

        /// <summary>
        /// A new Random is created on each call and scaled to 0..255.
        /// </summary>
        internal void ResetSequence()
        {
            var rnd = new Random();
            this.SeqNumber = (byte)Math.Round(rnd.NextDouble() * 255.0);
        }
    }
}
