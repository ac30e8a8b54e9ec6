using System;

namespace Callbacks
{
    internal class PendingCallback
    {
        private string key;
        private ResponseHandler handler;
        private object state;
        private DateTime requestTime = DateTime.Now;

        public PendingCallback(string _key, ResponseHandler handler, object _state)
        {
            this.key = _key;
            this.handler = handler;
            this.state = _state;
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
