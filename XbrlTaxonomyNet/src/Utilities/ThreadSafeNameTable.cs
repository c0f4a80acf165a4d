using System.Xml;

namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// NameTable shared by the loader's threads; every call runs under one lock.
    /// </summary>
    public class ThreadSafeNameTable : NameTable
    {
        private readonly object monitor = new object();

        public override string Add(string key)
        {
            lock (monitor) return base.Add(key);
        }

        public override string Add(char[] key, int start, int len)
        {
            lock (monitor) return base.Add(key, start, len);
        }

        public override string Get(string value)
        {
            lock (monitor) return base.Get(value);
        }

        public override string Get(char[] key, int start, int len)
        {
            lock (monitor) return base.Get(key, start, len);
        }
    }
}
