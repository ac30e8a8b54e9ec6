/*
 * Matches replies to requests by the pair of message type and MessageID. A pushed reply goes to
 * the callback registered under that key if there is one; otherwise it is stored and every thread
 * blocked in PickupResponse is woken. A timer checks once a second and fails callbacks older than
 * TimeoutInSecs with a TimeoutException. Both dictionaries share the lock on responses, and
 * handlers are always called outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Protocol;

namespace Callbacks
{
    /// <summary>
    /// 应答的回调：error为null时response为收到的应答.
    /// </summary>
    internal delegate void ResponseHandler(Exception error, Message response, object state);

    /// <summary>
    /// 收集应答消息：按消息类型与MessageID交给等待者或回调；回调超时后以TimeoutException调用.
    /// </summary>
    internal class ResponseManager : IDisposable
    {
        /// <summary>
        /// Replies with no callback waiting, kept until PickupResponse removes them; also the
        /// object used for locking and for Monitor signalling.
        /// </summary>
        private readonly Dictionary<string, Message> responses = new Dictionary<string, Message>();
        private readonly Dictionary<string, PendingCallback> callbacks = new Dictionary<string, PendingCallback>();
        private readonly Timer timer;

        public ResponseManager()
        {
            this.timer = new Timer(this.CheckTimeout, null, 1000, 1000);
        }

        /// <summary>
        /// 等待应答的时限，默认30秒.
        /// </summary>
        public int TimeoutInSecs { get; set; } = 30;

        private static string GetKey(int messageType, int messageID)
        {
            return messageType + "-" + messageID;
        }

        /// <summary>
        /// Must be called before the request is sent: a reply that arrives first is stored for
        /// PickupResponse, and this callback later times out.
        /// </summary>
        public void AddCallback(int messageType, int messageID, ResponseHandler handler, object state)
        {
            string key = GetKey(messageType, messageID);
            lock (this.responses)
            {
                // A second registration under the same key replaces the first, whose handler is
                // then never called.
                this.callbacks[key] = new PendingCallback(key, handler, state);
            }
        }

        public void PushResponse(Message msg)
        {
            string key = GetKey(msg.Header.MessageType, msg.Header.MessageID);
            PendingCallback callback;
            lock (this.responses)
            {
                if (this.callbacks.TryGetValue(key, out callback))
                {
                    this.callbacks.Remove(key);
                }
                else
                {
                    this.responses[key] = msg;
                    // Wakes all waiters; each one rechecks for its own key.
                    Monitor.PulseAll(this.responses);
                }
            }
            // The handler runs after the lock is released, so a slow handler does not hold up
            // other threads using this manager.
            callback?.GetHandler()(null, msg, callback.GetState());
        }

        /// <summary>
        /// 取出应答，未到时等待；超过时限则抛出TimeoutException.
        /// </summary>
        public Message PickupResponse(int messageType, int messageID)
        {
            string key = GetKey(messageType, messageID);
            // The deadline is fixed once, so repeated wake-ups for other keys do not extend the
            // total wait.
            DateTime deadline = DateTime.Now.AddSeconds(this.TimeoutInSecs);
            lock (this.responses)
            {
                Message msg;
                while (!this.responses.TryGetValue(key, out msg))
                {
                    TimeSpan left = deadline - DateTime.Now;
                    // Monitor.Wait releases the lock while waiting and returns false when the
                    // remaining time runs out; example: with 30 seconds and a wake-up for another
                    // key after 10, the next wait gets about 20.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(this.responses, left))
                    {
                        throw new TimeoutException();
                    }
                }
                // Removed so that each reply is picked up only once.
                this.responses.Remove(key);
                return msg;
            }
        }

        private void CheckTimeout(object state)
        {
            List<PendingCallback> expired = new List<PendingCallback>();
            lock (this.responses)
            {
                foreach (PendingCallback callback in this.callbacks.Values)
                {
                    // With 30 seconds and a one-second timer, a callback fails between 30 and
                    // about 31 seconds after its request time.
                    if ((DateTime.Now - callback.GetRequestTime()).TotalSeconds > this.TimeoutInSecs)
                    {
                        expired.Add(callback);
                    }
                }
                // Removed inside the lock, so a reply arriving later is stored instead of reaching
                // a handler that has already been failed.
                expired.ForEach(callback => this.callbacks.Remove(callback.GetKey()));
            }
            expired.ForEach(callback => callback.GetHandler()(new TimeoutException(), null, callback.GetState()));
        }

        public void Dispose()
        {
            this.timer.Dispose();
        }
    }
}
