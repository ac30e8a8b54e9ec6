// Stand-in for the ESBasic library's EventSafeTrigger: raises an event subscriber by subscriber,
// logging what a subscriber throws instead of letting it stop the others.
using System;
using System.Threading;
using ESBasic.Loggers;

namespace ESBasic
{
    public static class Define
    {
        public const string EmptyEventID = "";
    }

    public class EventSafeTrigger
    {
        private readonly string publisherName;

        public EventSafeTrigger(IAgileLogger logger, string publisherName)
        {
            this.AgileLogger = logger;
            this.publisherName = publisherName;
        }

        public IAgileLogger AgileLogger { private get; set; }

        public void Action<T>(string eventID, CbGeneric<T> handler, T arg)
        {
            this.Invoke(eventID, handler, h => ((CbGeneric<T>)h)(arg));
        }

        public void Action<T1, T2>(string eventID, CbGeneric<T1, T2> handler, T1 arg1, T2 arg2)
        {
            this.Invoke(eventID, handler, h => ((CbGeneric<T1, T2>)h)(arg1, arg2));
        }

        public void ActionAsyn<T1, T2>(string eventID, CbGeneric<T1, T2> handler, T1 arg1, T2 arg2)
        {
            ThreadPool.QueueUserWorkItem(state => this.Action(eventID, handler, arg1, arg2));
        }

        private void Invoke(string eventID, Delegate handler, Action<Delegate> call)
        {
            if (handler == null)
            {
                return;
            }
            foreach (Delegate subscriber in handler.GetInvocationList())
            {
                try
                {
                    call(subscriber);
                }
                catch (Exception ee)
                {
                    this.AgileLogger.Log(ee, this.publisherName + "." + eventID, ErrorLevel.Standard);
                }
            }
        }
    }
}
