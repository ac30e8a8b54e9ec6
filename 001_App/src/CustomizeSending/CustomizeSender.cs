/*
 * Packs application payloads into protocol messages and sends them over a channel, routing each
 * one by server relay, channel Send or P2P-only delivery. Each path first serializes a contract
 * through the message helper, tagged with the channel name and a message type from the
 * message-type room, then hands it to the channel. The room, helper and channel setters must all
 * be called before any send or query, because every path dereferences those fields. Large payloads
 * are split into numbered fragments under one blob ID, and queries return either by blocking or
 * through OnQueryCompleted, which unwraps the reply for the caller's handler.
 */
using System;
using System.Threading;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Application.CustomizeInfo.Passive;
using ESFramework;
using Serialization.Bodies;

namespace CustomizeSending
{
    class CustomizeSender : ICustomizeOutter
    {
        /// <summary>
        /// Only SetChannelName sets this to true, and only IsConfigured reads it.
        /// </summary>
        bool isConfigured = false;
        string channelName = "";

        CustomizeMessageTypeRoom messageTypeRoom = null;

        FileMessageHelper messageHelper = null;

        IChannel channel = null;

        public CustomizeSender()
        {
        }

        public bool IsConfigured()
        {
                      return isConfigured;
        }

        public void SetChannelName(string name)
        {
                      this.channelName = name;
               this.isConfigured = true;
        }

        public CustomizeMessageTypeRoom GetMessageTypeRoom()
        {
                      return this.messageTypeRoom;
        }

        public void SetMessageTypeRoom(CustomizeMessageTypeRoom room)
        {
                      this.messageTypeRoom = room;
        }

        public void SetTransport(FileMessageHelper helper)
        {
                      this.messageHelper = helper;
        }

        public void SetChannel(IChannel messageChannel)
        {
                      this.channel = messageChannel;
        }

        #region ICustomizeOutter 成员

        /// <summary>
        /// Defaults to P2PChannelFirst, which routes non-default receivers through channel.Send.
        /// </summary>
        public bool Send(string receiver, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action)
        {
            return Send(receiver, informationType, info, post, action, ChannelMode.P2PChannelFirst);
        }
        
        public bool Send(string receiver, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action, ChannelMode mode)
        {
            // A null receiver is replaced by a fixed default receiver value, and that value later
            // forces the server-relay branch.
            if (receiver == null)
            {
                receiver = TextCodec.DecodeBase64Unicode("XwAwAA==");
            }
                      // post selects between the room's post and send message types, and the same
                      // flag is passed on to the channel call.
                      int messageType = post?this.messageTypeRoom.InformationByPost:this.messageTypeRoom.InformationBySend;
                Protocol.Message message = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, messageType, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);

               // The fixed receiver overrides the mode: ByP2PChannel with a null receiver still
               // goes through SendMessage.
               if (receiver == TextCodec.DecodeBase64Unicode("XwAwAA==") || mode == ChannelMode.TransferByServer)
            {
                return this.channel.SendMessage(message, post, action);
            }
            else 
            {
                if (mode == ChannelMode.P2PChannelFirst)
                {
                    return this.channel.Send(message, post, action);
                }
                else//ChannelMode.ByP2PChannel
                {
                    // Discard is hard-wired as the no-P2P-channel action here, whereas
                    // SendByP2PChannel lets the caller choose it.
                    return this.channel.SendByP2PChannel(message, ESFramework.Passive.ActionTypeOnNoP2PChannel.Discard, post, receiver, action);
                }                
            }              
        }


        /// <summary>
        /// Unlike Send, this does not replace a null receiver, and it always uses the P2P path with
        /// the caller's fallback action.
        /// </summary>
        public bool SendByP2PChannel(string receiver, int informationType, byte[] info, ESFramework.Passive.ActionTypeOnNoP2PChannel noChannelAction, bool post, ActionTypeOnChannelIsBusy action)
        {
            int messageType = post ? this.messageTypeRoom.InformationByPost : this.messageTypeRoom.InformationBySend;
            Protocol.Message message = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, messageType, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);


            return this.channel.SendByP2PChannel(message, noChannelAction, post, receiver, action);
        }


        /// <summary>
        /// Always uses the send message type and PostReq with a null second argument. Nothing is
        /// returned, and the receiver is not defaulted.
        /// </summary>
        public void TransferByServer(string receiver, int informationType, byte[] info)
        {
            Protocol.Message message = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, this.messageTypeRoom.InformationBySend, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);
            this.channel.PostReq(message, null);
        }

        /// <summary>
        /// Uses the need-ack message type and waits in QueryBlocking for the room's Ack type. The
        /// returned message is discarded.
        /// </summary>
        public void SendCertainly(string receiver, int informationType, byte[] info)
        {
            if (receiver == null)
            {
                receiver = TextCodec.DecodeBase64Unicode("XwAwAA==");
            }
                      Protocol.Message message = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, this.messageTypeRoom.InformationNeedAck, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);
               this.channel.QueryBlocking(message, this.messageTypeRoom.Ack);        
        }

        public void SendBlob(string receiver, int informationType, byte[] blob, int fragmentSize)
        {
            SendBlob(receiver, informationType, blob, fragmentSize, ChannelMode.P2PChannelFirst);
        }

        /// <summary>
        /// This counter is shared by every blob from this sender. Interlocked.Increment gives each
        /// SendBlob call its own ID even across threads, starting at 1.
        /// </summary>
        int blobIdCounter = 0;
        public void SendBlob(string receiver, int informationType, byte[] blob, int fragmentSize, ChannelMode mode)
        {
            // A null or empty blob sends nothing and uses no blob ID.
            if (blob == null || blob.Length == 0)
            {
                return;
            }
            // Checked before the division below, so a zero size raises ArgumentException instead
            // of DivideByZeroException.
            if (fragmentSize == 0)
            {
                throw new ArgumentException(TextCodec.DecodeBase64Unicode("VgBhAGwAdQBlACAAbwBmACAAZgByAGEAZwBtAGUAbgB0AFMAaQB6AGUAIABtAHUAcwB0ACAAYgBlACAAZwByAGUAYQB0AGUAcgAgAHQAaABhAG4AIAAwAC4A"));
            }

            if (receiver == null)
            {
                receiver = TextCodec.DecodeBase64Unicode("XwAwAA==");
            }
                      int blobID = Interlocked.Increment(ref blobIdCounter);
               // Ceiling division: a 2500-byte blob with fragmentSize 1000 gives 2 full fragments
               // plus 1 for the 500-byte remainder, so 3 in all.
               int fragmentCount = blob.Length / fragmentSize;
               if (blob.Length % fragmentSize > 0)
            {
                fragmentCount++;
            }

            for (int index = 0; index < fragmentCount; index++)
            {
                //当用户只通过P2PChannel发送时，不用考虑与服务器是否连通
                if (!this.channel.Connected.Value && mode != ChannelMode.ByP2PChannel)
                {
                    throw new Exception(TextCodec.DecodeBase64Unicode("VABoAGUAIABjAG8AbgBuAGUAYwB0AGkAbwBuACAAdABvACAAcwBlAHIAdgBlAHIAIABpAHMAIABpAG4AdABlAHIAcgB1AHAAdABlAGQAIAAhAA=="));
                }
                
                byte[] fragment = null;
                // Every fragment except the last is full size. In the 2500/1000 example, the last
                // one gets 2500 - 2*1000 = 500 bytes.
                if (index < fragmentCount-1)
                {
                    fragment = new byte[fragmentSize];
                   
                }
                else
                {
                    fragment = new byte[blob.Length - index * fragmentSize]; 
                }
                Buffer.BlockCopy(blob, index * fragmentSize, fragment, 0, fragment.Length);
                               // blobID, index and the is-last flag together identify each piece
                               // of this blob.
                               ESPlus.Application.BlobFragmentContract contract = new ESPlus.Application.BlobFragmentContract(blobID, informationType, index, fragment, index == fragmentCount - 1);
                Protocol.Message message = this.messageHelper.Serialize<ESPlus.Application.BlobFragmentContract>(this.channelName, this.messageTypeRoom.BlobInformation, contract, receiver);

                if (receiver == TextCodec.DecodeBase64Unicode("XwAwAA==") || mode == ChannelMode.TransferByServer)
                {
                    // Fragments are never posted and always use Continue when the channel is busy.
                    this.channel.SendMessage(message, false, ESFramework.ActionTypeOnChannelIsBusy.Continue);
                }
                else
                {
                    if (mode == ChannelMode.P2PChannelFirst)
                    {
                        this.channel.Send(message, false, ESFramework.ActionTypeOnChannelIsBusy.Continue);
                    }
                    else
                    {
                        this.channel.SendByP2PChannel(message, ESFramework.Passive.ActionTypeOnNoP2PChannel.Discard, false, receiver, ESFramework.ActionTypeOnChannelIsBusy.Continue);
                    }
                }
            }
            
        }

        /// <summary>
        /// Waits for a Response-type message and unwraps its content. A reply that does not
        /// deserialize into a BinaryInformationContract becomes a HandingException whose text
        /// includes the receiver and information type.
        /// </summary>
        public byte[] Query(string receiver, int informationType, byte[] info)
        {
            if (receiver == null)
            {
                receiver = TextCodec.DecodeBase64Unicode("XwAwAA==");
            }
                      Protocol.Message request = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, this.messageTypeRoom.Request, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);

               Protocol.Message response = this.channel.QueryBlocking(request, this.messageTypeRoom.Response);
            ESPlus.Application.CustomizeInfo.BinaryInformationContract contract = this.messageHelper.DeserializeBody<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(response);

                if (contract == null)
                {
                   string error =string.Format( TextCodec.DecodeBase64Unicode("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHsAMAB9ACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5ACAAbwBmACAAewAxAH0ALgA="), receiver, informationType);

                    throw new ESPlus.Application.CustomizeInfo.HandingException(error);
                }

                return contract.Content;
        }


        /// <summary>
        /// Non-blocking form: the caller's handler and tag travel as the channel's state object
        /// inside a CallbackState and come back to OnQueryCompleted.
        /// </summary>
        public void Query(string receiver, int informationType, byte[] info, ESPlus.Application.CustomizeInfo.CallbackHandler handler, object tag)
        {
            if (receiver == null)
            {
                receiver = TextCodec.DecodeBase64Unicode("XwAwAA==");
            }
                      Protocol.Message request = this.messageHelper.Serialize<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(this.channelName, this.messageTypeRoom.Request, new ESPlus.Application.CustomizeInfo.BinaryInformationContract(informationType, info), receiver);


            this.channel.Query(request, this.messageTypeRoom.Response, this.OnQueryCompleted, new ESPlus.Application.CustomizeInfo.CallbackState(handler, tag));
        }

        /// <summary>
        /// A channel error passes through unchanged with null content, and a reply without a usable
        /// contract becomes a HandingException. Otherwise the handler gets the content and a null
        /// error. With a null handler the result is dropped.
        /// </summary>
        void OnQueryCompleted(Exception error, Protocol.Message response, object state)
        {
                      ESPlus.Application.CustomizeInfo.CallbackState callbackState = (ESPlus.Application.CustomizeInfo.CallbackState)state; 
                      byte[] content = null;
            if (error == null)
            {
                ESPlus.Application.CustomizeInfo.BinaryInformationContract contract = this.messageHelper.DeserializeBody<ESPlus.Application.CustomizeInfo.BinaryInformationContract>(response);
                if (contract == null)
                {
                    error = new ESPlus.Application.CustomizeInfo.HandingException(TextCodec.DecodeBase64Unicode("VABoAGUAcgBlACAAaQBzACAAYQBuACAAZQB4AGMAZQBwAHQAaQBvAG4AIABvAGMAYwB1AHIAZQBkACAAdwBoAGUAbgAgAHMAZQByAHYAZQByACAAaABhAG4AZABpAG4AZwAgAHQAaABlACAAcQB1AGUAcgB5AC4A"));
                }
                else
                {
                    content = contract.Content;
                }
            }

            if (callbackState.Handler != null)
            {
                callbackState.Handler(error, content, callbackState.Tag);
            }
        }


        #region 过时

        /// <summary>
        /// Sends with a null receiver, which Send replaces with the default value, so the message
        /// goes through SendMessage.
        /// </summary>
        public void Send(int informationType, byte[] info)
        {
            this.Send(null, informationType, info);
        }

        public void Send(string receiver, int informationType, byte[] info)
        {
            Send(receiver, informationType, info, false, ActionTypeOnChannelIsBusy.Continue);
        }
       

        /// <summary>
        /// A null receiver here takes the same default as in the blocking Query.
        /// </summary>
        public byte[] Query(int informationType, byte[] info)
        {
            return this.Query(null, informationType, info);
        }

        #endregion

        #endregion


    }
}
