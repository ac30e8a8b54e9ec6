/*
 * Makes UDP delivery reliable for each remote endpoint. Send numbers each payload with a
 * per-session ID, wraps it as a data frame, records it as pending and sends it; the receiving side
 * acks every data frame with the same ID and passes on only IDs it has not yet seen. A timer
 * resends pending datagrams with a growing gap and drops a session after too many retries, raising
 * UdpSessionClosed. A close frame from the remote removes its session, and all session state is
 * guarded by the lock on sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using App.Packets;
using ESBasic;
using ESPlus.Application.P2PSession.Passive;
using FrameKinds;
using Networking;
using Reliability;
using UdpTransport;

namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// UDP会话关闭的原因.
    /// </summary>
    internal enum SessionClosedCause
    {
        /// <summary>
        /// 数据报多次重发仍未得到确认.
        /// </summary>
        Timeout,

        /// <summary>
        /// 对方关闭了会话.
        /// </summary>
        RemoteClosed
    }

    /// <summary>
    /// 可靠UDP：每个远端一个会话。数据以ProtocolPacket的数据帧（EncodedPacketBody）发出，
    /// 收到后回确认帧；未确认的数据报（PendingDatagram）按间隔重发，重发过多次则关闭会话.
    /// 未确认的数据报达到上限时通道繁忙.
    /// </summary>
    internal class ReliableUdpClient : IDisposable
    {
        /// <summary>
        /// The base resend gap; the timer fires at a third of it, every 100 ms.
        /// </summary>
        private const int ResendSpanInMSecs = 300;
        /// <summary>
        /// A pending datagram that reaches this retry count times out its whole session.
        /// </summary>
        private const int MaxRetryCount = 20;
        /// <summary>
        /// Number of unacknowledged datagrams at which ChannelIsBusy reports the remote as busy.
        /// </summary>
        private const int MaxPendingCount = 64;
        /// <summary>
        /// The size reported by GetUdpSessionState for every remote.
        /// </summary>
        private const int MaxDatagramSize = 8192;

        private readonly UdpSocketChannel socket;
        private readonly Dictionary<IPEndPoint, Session> sessions = new Dictionary<IPEndPoint, Session>();
        private readonly Timer resendTimer;

        public ReliableUdpClient(UdpSocketChannel socket)
        {
            this.socket = socket;
            this.socket.DatagramReceived += this.OnDatagramReceived;
            this.resendTimer = new Timer(this.Resend, null, ResendSpanInMSecs / 3, ResendSpanInMSecs / 3);
        }

        public bool SecurityLogEnabled { get; set; }

        public event CbGeneric<IPEndPoint, SessionClosedCause> UdpSessionClosed;

        /// <summary>
        /// 收到的数据（已去重）及其来源.
        /// </summary>
        public event CbGeneric<byte[], IPEndPoint> DataReceived;

        private sealed class Session
        {
            /// <summary>
            /// The last ID used by Send; IDs start at 1, and close frames are sent with 0.
            /// </summary>
            public ulong LastDatagramID;
            public readonly Dictionary<ulong, PendingDatagram> Pending = new Dictionary<ulong, PendingDatagram>();
            /// <summary>
            /// IDs already delivered, used to drop duplicates that resends cause; it grows for as
            /// long as the session lives.
            /// </summary>
            public readonly HashSet<ulong> Received = new HashSet<ulong>();
        }

        /// <summary>
        /// Callers must hold the sessions lock; a session is created on first contact with a
        /// remote.
        /// </summary>
        private Session GetSession(IPEndPoint remote)
        {
            Session session;
            if (!this.sessions.TryGetValue(remote, out session))
            {
                session = new Session();
                this.sessions.Add(remote, session);
            }
            return session;
        }

        public void Send(byte[] data, IPEndPoint remote)
        {
            byte[] datagram;
            lock (this.sessions)
            {
                Session session = this.GetSession(remote);
                ulong datagramID = ++session.LastDatagramID;
                // Built under the lock so IDs and pending entries stay in step; the socket send
                // happens after the lock is released.
                datagram = ProtocolPacket.CreateDataMessage(datagramID, data, 0, data.Length, FrameKind.Data).ToStream();
                session.Pending.Add(datagramID, new PendingDatagram(datagram, datagramID));
            }
            this.socket.Send(datagram, remote);
        }

        public bool ChannelIsBusy(IPEndPoint remote)
        {
            lock (this.sessions)
            {
                Session session;
                // An unknown remote is never busy; a known one is busy at 64 or more pending
                // datagrams.
                return this.sessions.TryGetValue(remote, out session) && session.Pending.Count >= MaxPendingCount;
            }
        }

        public UdpSessionState GetUdpSessionState(IPEndPoint remote)
        {
            return new UdpSessionState(MaxDatagramSize);
        }

        /// <summary>
        /// 关闭会话并通知对方；不引发UdpSessionClosed.
        /// </summary>
        public void CloseUdpSession(IPEndPoint remote)
        {
            lock (this.sessions)
            {
                // Unknown remotes are ignored, so a close frame goes out only once per session.
                if (!this.sessions.Remove(remote))
                {
                    return;
                }
            }
            this.socket.Send(ProtocolPacket.CreateDataMessage(0, new byte[0], 0, 0, FrameKind.Close).ToStream(), remote);
        }

        public void CloseAllUdpSession()
        {
            List<IPEndPoint> remotes;
            lock (this.sessions)
            {
                remotes = this.sessions.Keys.ToList();
            }
            remotes.ForEach(this.CloseUdpSession);
        }

        private void OnDatagramReceived(byte[] datagram, IPEndPoint remote)
        {
            EncodedPacketBody frame = EncodedPacketBody.Parse(datagram, 4);
            bool fresh;
            lock (this.sessions)
            {
                if (frame.GetKind() == FrameKind.Close)
                {
                    if (this.sessions.Remove(remote))
                    {
                        // Raised while the sessions lock is held, so the handler runs inside it.
                        this.UdpSessionClosed?.Invoke(remote, SessionClosedCause.RemoteClosed);
                    }
                    return;
                }
                // Any frame other than close or ack creates a session for an unknown remote.
                Session session = this.GetSession(remote);
                if (frame.GetKind() == FrameKind.Ack)
                {
                    // An ack for an unknown ID changes nothing.
                    session.Pending.Remove(frame.GetGramId());
                    return;
                }
                // Add returns false for an ID already received, marking a duplicate.
                fresh = session.Received.Add(frame.GetGramId());
            }
            // Every data frame is acked, duplicates included, so a sender whose ack was lost stops
            // resending.
            this.socket.Send(ProtocolPacket.CreateDataMessage(frame.GetGramId(), new byte[0], 0, 0, FrameKind.Ack).ToStream(), remote);
            if (fresh)
            {
                this.DataReceived?.Invoke(frame.GetBodyBytes(), remote);
            }
        }

        private void Resend(object state)
        {
            List<KeyValuePair<IPEndPoint, PendingDatagram>> due = new List<KeyValuePair<IPEndPoint, PendingDatagram>>();
            List<IPEndPoint> timedOut = new List<IPEndPoint>();
            lock (this.sessions)
            {
                foreach (KeyValuePair<IPEndPoint, Session> pair in this.sessions)
                {
                    foreach (PendingDatagram pending in pair.Value.Pending.Values)
                    {
                        // One exhausted datagram times out the whole session; break skips that
                        // session's remaining datagrams.
                        if (pending.GetRetryCount() >= MaxRetryCount)
                        {
                            timedOut.Add(pair.Key);
                            break;
                        }
                        // With retry count r, a datagram is due once more than 300 × (r + 1) ms
                        // have passed since GetLastSent, for example 300 ms at r 0 and 900 ms at r
                        // 2.
                        if ((DateTime.Now - pending.GetLastSent()).TotalMilliseconds > ResendSpanInMSecs * (pending.GetRetryCount() + 1))
                        {
                            pending.IncrementRetry();
                            due.Add(new KeyValuePair<IPEndPoint, PendingDatagram>(pair.Key, pending));
                        }
                    }
                }
                // Timed-out sessions are removed inside the lock, but datagrams already collected
                // as due from them in this round are still sent.
                timedOut.ForEach(remote => this.sessions.Remove(remote));
            }
            foreach (KeyValuePair<IPEndPoint, PendingDatagram> pair in due)
            {
                this.socket.Send(pair.Value.GetEnhancedData(), pair.Key);
            }
            // Handlers run outside the lock, after the resends.
            timedOut.ForEach(remote => this.UdpSessionClosed?.Invoke(remote, SessionClosedCause.Timeout));
        }

        public void Dispose()
        {
            // Disposes only the resend timer.
            this.resendTimer.Dispose();
        }
    }
}
