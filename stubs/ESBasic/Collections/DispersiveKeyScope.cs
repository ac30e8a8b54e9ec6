// Stand-in for the ESBasic library's DispersiveKeyScope: a set of keys.
using System.Collections.Generic;

namespace ESBasic.Collections
{
    public class DispersiveKeyScope
    {
        private readonly HashSet<int> keys = new HashSet<int>();

        public void Add(int key)
        {
            lock (this.keys)
            {
                this.keys.Add(key);
            }
        }

        public bool Contains(int key)
        {
            lock (this.keys)
            {
                return this.keys.Contains(key);
            }
        }
    }
}
