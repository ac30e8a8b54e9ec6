/*
 * Exposes the inherited HandleMessage as ProcessMessage and returns its result unchanged.
 */
using Protocol;

namespace MessageDispatch
{
    class MessageProcessor : PassiveProcessor, IMessageHandler
    {
        #region IMessageProcessService 成员

        public Message ProcessMessage(Message message)
        {
                      return this.HandleMessage(message);
        }

        #endregion
    }
}
