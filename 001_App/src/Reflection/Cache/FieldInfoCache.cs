/*
 * Holds an array of FieldInfo for reuse. It does no reflection lookup itself, and the array stays
 * null until it is set.
 */
using System.Reflection;

namespace Reflection.Cache
{
    /// <summary>
    /// 缓存某类型的字段信息.
    /// </summary>
    internal sealed class FieldInfoCache
    {
        private FieldInfo[] fields;

        public FieldInfoCache()
        {
        }

        public FieldInfoCache(FieldInfo[] ary)
        {
            this.fields = ary;
        }

        public FieldInfo[] Fields
        {
            get { return this.fields; }
            set { this.fields = value; }
        }
    }
}
