using flXbjAbeYOKMMVXLDiT;
using EItoO1OoZ8k6KiUMEk;
using Protocol2;

namespace MessageDispatch
{
    /// <summary>
    /// Delegates message handling to the inherited processing logic.
    /// </summary>
    class MessageProcessor : G2wH66biC3xqDyqt1DM, IMessageHandler
    {
        #region IMessageProcessService 成员

        public Message ProcessMessage(Message message)
        {
                      return this.wyVPGQ79h(message);
        }

        #endregion
    }
}
