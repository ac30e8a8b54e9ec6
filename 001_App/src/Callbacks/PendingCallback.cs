/*
 * Holds one outstanding request: its key, the handler for the response and a caller state object.
 * All three are fixed at construction and only read back through getters.
 */
using System;

namespace Callbacks
{
    internal class PendingCallback
    {
        private string key;
        private ResponseHandler handler;
        private object state;
        /// <summary>
        /// Taken from DateTime.Now when the object is built, so it is local clock time at
        /// registration.
        /// </summary>
        private DateTime requestTime = DateTime.Now;

        public PendingCallback(string key, ResponseHandler handler, object state)
        {
            this.key = key;
            this.handler = handler;
            this.state = state;
        }

        public string GetKey()
        {
            return key;
        }

        public DateTime GetRequestTime()
        {
            return requestTime;
        }

        public ResponseHandler GetHandler()
        {
            return handler;
        }

        public object GetState()
        {
            return state;
        }
    }
}
