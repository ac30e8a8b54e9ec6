/*
 * Lists the reasons a connection can end: network loss, heartbeat timeout, being pushed out, or
 * being ignored as a new connection.
 */
namespace ESFramework
{
    /// <summary>
    /// 连接断开的原因.
    /// </summary>
    internal enum DisconnectedType
    {
        NetworkInterrupted,
        HeartBeatTimeout,
        BeingPushedOut,
        NewConnectionIgnored
    }
}
