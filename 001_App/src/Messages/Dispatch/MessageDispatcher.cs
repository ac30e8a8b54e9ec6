/*
 * Runs each message through a pipe and a handler. The pipe filters the inbound message, the
 * handler produces a response, and the pipe filters that response on the way out. A null at any
 * stage ends processing with no reply. Any exception is logged at ErrorLevel.High and also yields
 * a null reply.
 */
using System;

using ESBasic.Loggers;

using Messaging;
using Protocol;

namespace Messages.Dispatch
{
    /// <summary>
    /// 经过消息管道后把消息交给处理器.
    /// </summary>
    internal sealed class MessageDispatcher : IMessageDispatcher
    {
        private IMessageSource dispatcher;
        private IAgileLogger logger = new EmptyAgileLogger();
        /// <summary>
        /// Defaults to PassThroughMessagePipe, and the setter swaps null for a new one, so Process
        /// never needs a null check on it.
        /// </summary>
        private IPacketIdSource messagePipe = new PassThroughMessagePipe();

        public MessageDispatcher()
        {
        }

        public MessageDispatcher(IMessageSource dispatcher, IPacketIdSource pipe)
        {
            this.dispatcher = dispatcher;
            // Goes through the property so that a null pipe becomes the pass-through default.
            this.MessagePipe = pipe;
        }

        public IAgileLogger EsfLogger
        {
            set
            {
                // A null logger is ignored, and the previous logger is kept.
                if (value != null)
                {
                    this.logger = value;
                }
            }
        }

        public IMessageSource NakeDispatcher
        {
            set { this.dispatcher = value; }
        }

        public IPacketIdSource MessagePipe
        {
            get { return this.messagePipe; }
            set { this.messagePipe = value ?? new PassThroughMessagePipe(); }
        }

        public Message Process(Message message)
        {
            try
            {
                Message incoming = this.messagePipe.FilterInbound(message);
                if (incoming == null)
                {
                    return null;
                }
                Message response = this.dispatcher.Process(incoming);
                if (response == null)
                {
                    return null;
                }
                return this.messagePipe.FilterOutbound(response);
            }
            catch (Exception ee)
            {
                // The log text is built by string.Format from a decoded format string and
                // message.ToString(), using the original message rather than the filtered one.
                this.logger.Log(ee, string.Format(TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4AQwBvAHIAZQAuAE0AZQBzAHMAYQBnAGUARABpAHMAcABhAHQAYwBoAGUAcgAuAEQAaQBzAHAAYQB0AGMAaABNAGUAcwBzAGEAZwBlACAALQAgAHsAMAB9AA=="), message.ToString()), ErrorLevel.High);
                return null;
            }
        }
    }
}
