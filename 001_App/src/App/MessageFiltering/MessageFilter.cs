/*
 * Runs every message through two checkpoints placed around one transformer. Outbound traffic is
 * checked by the inner spy, transformed, then checked by the gateway spy. Inbound traffic goes the
 * other way: gateway spy, transform, inner spy. A refusal at either checkpoint raises
 * MessageForbidden and the method returns null instead of a message. The constructor installs
 * pass-through defaults for the transformer and both spies, and an empty handler for the event, so
 * the pipeline can run before anything is configured.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using ESFramework;

using App.Policies;
using Messaging;
using ESBasic;

namespace App.MessageFiltering
{
    /// <summary>
    /// 完成上行、下行两种数据的转换.
    /// 在构造函数中默认建立<see cref="IdentityMessageTransformer"/>对象,这可以避免在尚未建立转换器时框架已经开始工作而崩溃的情况。
    /// </summary>
    internal class MessageFilter : IPacketIdSource
    {

        #region 初始化PrivateMessageTransformer属性.

        private IMessageTransformer messageTransformer;
        /// <summary>
        /// 消息变换器，变换消息的内容、类型.
        /// </summary>
        public IMessageTransformer MessageTransformer
        {
            get { return messageTransformer; }
            // Assigning null restores the identity transformer, so messageTransformer is never
            // null.
            set { messageTransformer = value ?? new IdentityMessageTransformer(); }
        }
        #endregion

        #region 初始化监听器InnerMessageSpy属性.

        private IMessageSpy innerMessageSpy;
        /// <summary>
        /// 在上行数据变换后监听数据;即在第一层Mananger变换了数据后被调用。
        /// </summary>
        public IMessageSpy InnerMessageSpy
        {
            // A null assignment is ignored and the current spy is kept; the spy can be replaced
            // but not read back.
            set { if(value != null)innerMessageSpy = value ?? new NullMessageSpy(); }
        }
        #endregion

        #region 初始化监听器GatewayMessageSpy属性.

        private IMessageSpy gatewayMessageSpy;
        /// <summary>
        /// 在下行数据变换后监听数据;即在最后一层Mananger变换了数据后被调用。
        /// </summary>
        public IMessageSpy GatewayMessageSpy
        {
            set
            {
                // Same rule as InnerMessageSpy: null leaves the gateway spy unchanged.
                if (value != null)
                    gatewayMessageSpy = value ?? new NullMessageSpy();
            }
        }
        #endregion


        private CbGeneric<Protocol.Message> messageForbidden;
        public event CbGeneric<Protocol.Message> MessageForbidden
        {
            add
            {
                messageForbidden = (CbGeneric<Protocol.Message>)Delegate.Combine(messageForbidden, value);
            }
            remove
            {
                messageForbidden = (CbGeneric<Protocol.Message>)Delegate.Remove(messageForbidden, value);
            }
        }


        /// <summary>
        /// 构造函数.
        /// </summary>
        public MessageFilter()
        {
            messageTransformer = new IdentityMessageTransformer();
            innerMessageSpy = new NullMessageSpy();
            gatewayMessageSpy = new NullMessageSpy();
            // The no-op handler keeps messageForbidden non-null, so the filter methods can invoke
            // it without a null check even when nothing has subscribed.
            MessageForbidden += new CbGeneric<Protocol.Message>(delegate { });
        }

        #region 数据转换.

        /// <summary>
        /// 变换上行数据。
        /// </summary>
        public Protocol.Message FilterOutbound(Protocol.Message sourceMessage)
        {
            bool canForward;
            //在第一层Mananger之后监听数据.
            canForward = innerMessageSpy.AllowOutgoing(sourceMessage);
            if (!canForward)
            {
                this.messageForbidden.Invoke(sourceMessage);
                return null;
            }
            Protocol.Message destinationMessage = messageTransformer.TransformOutbound(sourceMessage);
            //在最后一层Mananger之后监听数据.
            canForward = gatewayMessageSpy.AllowOutgoing(destinationMessage);
            if (!canForward)
            {
                // Although this refusal happens after transformation, the event carries the
                // original source message, not the transformed one.
                this.messageForbidden.Invoke(sourceMessage);
                return null;
            }
            return destinationMessage;
        }

        /// <summary>
        /// 变换下行数据。
        /// </summary>
        public Protocol.Message FilterInbound(Protocol.Message sourceMessage)
        {
            bool canForward;
            //在最后一层Mananger之前监听数据.
            canForward = gatewayMessageSpy.AllowIncoming(sourceMessage);
            if (!canForward)
            {
                this.messageForbidden.Invoke(sourceMessage);
                return null;
            }
            Protocol.Message destinationMessage = messageTransformer.TransformInbound(sourceMessage);
            //在第一层Mananger之前监听数据.
            canForward = innerMessageSpy.AllowIncoming(destinationMessage);
            if (!canForward)
            {
                // Inbound refusals likewise report the message as it arrived, before
                // transformation.
                this.messageForbidden.Invoke(sourceMessage);
                return null;
            }
            return destinationMessage;
        }
        #endregion
    }
}
