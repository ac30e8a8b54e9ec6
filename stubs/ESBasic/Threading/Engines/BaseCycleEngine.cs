// Stand-in for the ESBasic library's BaseCycleEngine: calls DoDetect on its own thread, pausing
// DetectSpanInSecs between calls, until Stop is called or DoDetect returns false.
using System.Threading;

namespace ESBasic.Threading.Engines
{
    public abstract class BaseCycleEngine
    {
        private volatile bool running;

        public int DetectSpanInSecs { get; set; }

        public virtual void Start()
        {
            if (this.running)
            {
                return;
            }
            this.running = true;
            Thread thread = new Thread(this.Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void Stop()
        {
            this.running = false;
        }

        protected abstract bool DoDetect();

        private void Run()
        {
            while (this.running && this.DoDetect())
            {
                if (this.DetectSpanInSecs > 0)
                {
                    Thread.Sleep(this.DetectSpanInSecs * 1000);
                }
            }
            this.running = false;
        }
    }
}
