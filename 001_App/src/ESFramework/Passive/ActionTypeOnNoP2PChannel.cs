/*
 * Lists how a pending message is handled when no P2P channel exists.
 */
namespace ESFramework.Passive
{
    /// <summary>
    /// 没有P2P通道时对待发消息的处理方式.
    /// </summary>
    public enum ActionTypeOnNoP2PChannel
    {
        Discard
    }
}
