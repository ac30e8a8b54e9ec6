/*
 * Routes each message by its header's MessageType to the handler the sink returns and passes back
 * that handler's reply. With no handler for the type, the reply is null. The sink is a
 * ProcessorResolver until MessageSink replaces it.
 */
using Messaging;
using ProcessorCache;
using Protocol;

namespace MessageDispatch
{
    /// <summary>
    /// 把消息交给MessageSink为其消息类型选出的处理器.
    /// </summary>
    internal class PassiveProcessor : IMessageSource
    {
        private IMessageSink messageSink = new ProcessorResolver();

        public IMessageSink MessageSink
        {
            set { this.messageSink = value; }
        }

        public bool CanProcess(int messageType)
        {
            // Accepts every type; the choice is made later, by the sink lookup.
            return true;
        }

        protected Message HandleMessage(Message msg)
        {
            IMessageHandler handler = this.messageSink.GetProcessor(msg.Header.MessageType);
            return handler == null ? null : handler.ProcessMessage(msg);
        }

        Message IMessageSource.Process(Message msg)
        {
            return this.HandleMessage(msg);
        }
    }
}
