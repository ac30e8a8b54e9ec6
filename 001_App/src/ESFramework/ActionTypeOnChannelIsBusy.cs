/*
 * Chooses whether a message is still sent or dropped when its channel is busy.
 */
namespace ESFramework
{
    /// <summary>
    /// 通道繁忙时对待发消息的处理方式.
    /// </summary>
    public enum ActionTypeOnChannelIsBusy
    {
        Continue,

        Discard
    }
}
