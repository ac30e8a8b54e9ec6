/*
 * Holds an endpoint as address text and a port so it can be serialized, rebuilds an IPEndPoint on
 * demand, and compares by value.
 */
using System.Net;

namespace ESFramework
{
    /// <summary>
    /// 可序列化的IP端点，按地址与端口比较.
    /// </summary>
    internal class AgileIPE
    {
        public AgileIPE()
        {
        }

        public AgileIPE(IPEndPoint ipe)
        {
            this.IP = ipe.Address.ToString();
            this.Port = ipe.Port;
        }

        public string IP { get; set; }

        public int Port { get; set; }

        public IPEndPoint IPEndPoint
        {
            // Builds a new IPEndPoint on each read; IPAddress.Parse throws if IP is null or is not
            // an address.
            get { return new IPEndPoint(IPAddress.Parse(this.IP), this.Port); }
        }

        public override bool Equals(object obj)
        {
            AgileIPE other = obj as AgileIPE;
            // Compares the address text, so two different spellings of the same address are
            // unequal.
            return other != null && other.IP == this.IP && other.Port == this.Port;
        }

        public override int GetHashCode()
        {
            // Throws if IP is null.
            return this.IP.GetHashCode() ^ this.Port;
        }
    }
}
