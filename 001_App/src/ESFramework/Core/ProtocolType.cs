namespace ESFramework.Core
{
    /// <summary>
    /// P2P通道所用的协议.
    /// </summary>
    internal enum ProtocolType
    {
        UDP
    }
}
