// Stand-in for the ESBasic library's thread-safe object manager: objects kept by key.
using System;
using System.Collections.Generic;

namespace ESBasic.ObjectManagement.Managers
{
    public interface IObjectManager<TKey, TObject>
    {
        int Count { get; }

        void Add(TKey key, TObject obj);

        TObject Get(TKey key);

        void Remove(TKey key);

        void Clear();

        IList<TObject> GetAll();

        List<TKey> GetKeyList();
    }

    public class ObjectManager<TKey, TObject> : IObjectManager<TKey, TObject>
    {
        private readonly Dictionary<TKey, TObject> objects = new Dictionary<TKey, TObject>();

        public int Count
        {
            get { lock (this.objects) { return this.objects.Count; } }
        }

        public void Add(TKey key, TObject obj)
        {
            lock (this.objects)
            {
                this.objects[key] = obj;
            }
        }

        public TObject Get(TKey key)
        {
            lock (this.objects)
            {
                TObject obj;
                this.objects.TryGetValue(key, out obj);
                return obj;
            }
        }

        public bool Contains(TKey key)
        {
            lock (this.objects)
            {
                return this.objects.ContainsKey(key);
            }
        }

        public Dictionary<TKey, TObject> ToDictionary()
        {
            lock (this.objects)
            {
                return new Dictionary<TKey, TObject>(this.objects);
            }
        }

        public void Remove(TKey key)
        {
            lock (this.objects)
            {
                this.objects.Remove(key);
            }
        }

        public void Clear()
        {
            lock (this.objects)
            {
                this.objects.Clear();
            }
        }

        public void RemoveByPredication(Predicate<TObject> predicate)
        {
            lock (this.objects)
            {
                foreach (KeyValuePair<TKey, TObject> pair in new List<KeyValuePair<TKey, TObject>>(this.objects))
                {
                    if (predicate(pair.Value))
                    {
                        this.objects.Remove(pair.Key);
                    }
                }
            }
        }

        public IList<TObject> GetAll()
        {
            lock (this.objects)
            {
                return new List<TObject>(this.objects.Values);
            }
        }

        public List<TKey> GetKeyList()
        {
            lock (this.objects)
            {
                return new List<TKey>(this.objects.Keys);
            }
        }
    }
}
