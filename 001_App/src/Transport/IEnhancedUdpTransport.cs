/*
 * Reports whether the channel to a given remote endpoint is busy right now.
 */
namespace Transport
{
    /// <summary>
    /// 可靠UDP之上的传输.
    /// </summary>
    internal interface IEnhancedUdpTransport
    {
        bool ChannelIsBusy(System.Net.IPEndPoint remote);
    }
}
