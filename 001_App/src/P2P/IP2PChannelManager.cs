namespace P2P
{
    /// <summary>
    /// 管理到各用户的P2P通道.
    /// </summary>
    internal interface IP2PChannelManager
    {
    }

    /// <summary>
    /// P2P通道的建立与使用方式.
    /// </summary>
    internal interface ISessionPolicy
    {
    }
}
