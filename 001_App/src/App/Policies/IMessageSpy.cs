/*
 * Declares a check that can veto each outgoing or incoming message by returning false.
 */
namespace App.Policies
{
    /// <summary>
    /// 监听消息，返回false则禁止该消息通过.
    /// </summary>
    internal interface IMessageSpy
    {
        bool AllowOutgoing(Protocol.Message message);

        bool AllowIncoming(Protocol.Message message);
    }
}
