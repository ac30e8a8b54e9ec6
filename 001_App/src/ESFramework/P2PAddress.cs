/*
 * Holds one user's public and private IP addresses and UDP ports, used for P2P.
 */
namespace ESFramework
{
    /// <summary>
    /// 用户用于P2P的公网与内网地址.
    /// </summary>
    internal class P2PAddress
    {
        public string PublicIP { get; set; }

        public string PrivateIP { get; set; }

        public int PublicUdpPort { get; set; }

        public int PrivateUdpPort { get; set; }
    }
}
