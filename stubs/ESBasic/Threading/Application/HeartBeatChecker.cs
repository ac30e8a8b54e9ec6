// Stand-in for the ESBasic library's heart-beat checker: every DetectSpanInSecs it raises
// SomeOneTimeOuted for each key not activated within SurviveSpanInSecs, and forgets that key.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ESBasic.Threading.Application
{
    public interface IHeartBeatChecker
    {
        int DetectSpanInSecs { set; }

        int SurviveSpanInSecs { set; }

        event CbSimpleStr SomeOneTimeOuted;

        void Initialize();

        void RegisterOrActivate(string key);

        void Unregister(string key);

        void Clear();
    }

    public class HeartBeatChecker : IHeartBeatChecker
    {
        private readonly Dictionary<string, DateTime> lastActive = new Dictionary<string, DateTime>();
        private Timer timer;

        public int DetectSpanInSecs { private get; set; }

        public int SurviveSpanInSecs { private get; set; }

        public event CbSimpleStr SomeOneTimeOuted;

        public void Initialize()
        {
            this.timer = new Timer(this.Detect, null, this.DetectSpanInSecs * 1000, this.DetectSpanInSecs * 1000);
        }

        public void RegisterOrActivate(string key)
        {
            lock (this.lastActive)
            {
                this.lastActive[key] = DateTime.Now;
            }
        }

        public void Unregister(string key)
        {
            lock (this.lastActive)
            {
                this.lastActive.Remove(key);
            }
        }

        public void Clear()
        {
            lock (this.lastActive)
            {
                this.lastActive.Clear();
            }
        }

        private void Detect(object state)
        {
            List<string> timedOut = new List<string>();
            lock (this.lastActive)
            {
                foreach (KeyValuePair<string, DateTime> pair in this.lastActive)
                {
                    if ((DateTime.Now - pair.Value).TotalSeconds > this.SurviveSpanInSecs)
                    {
                        timedOut.Add(pair.Key);
                    }
                }
                foreach (string key in timedOut)
                {
                    this.lastActive.Remove(key);
                }
            }
            foreach (string key in timedOut)
            {
                this.SomeOneTimeOuted?.Invoke(key);
            }
        }
    }
}
