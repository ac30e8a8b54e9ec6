/*
 * Receives delimited text contracts from a network stream asynchronously. The byte flow is split
 * into contracts by an end token, and each contract is checked, deserialized and passed to the
 * base message handler. StartReceive begins the first read. Each callback drains all complete
 * contracts from the buffer before it issues the next read, so reads happen one after another into
 * the same buffer. A zero-byte read, a contract that fails the format check or deserialization, or
 * an exception ends the session.
 */
using System;
using System.IO;
using System.Net.Sockets;

using ESBasic.Loggers;

using App.Encoding;
using App.Networking;
using App.P2P.Messages;
using Envelopes;
using ESFramework.Passive;
using Serialization.Bodies;

namespace App.Transport.Receiving
{
    class MessageReceiver : TransportConnection
    {
        ContractDescriptor formater;
        MessageReader _receiveHelper;

        #region 属性及构造

        public override ContractFormatKind ContractFormatStyle
        {
            get
            {
                return ContractFormatKind.NonFormat;
            }
        }
        #endregion              


        #region 处理消息
        protected override void StartReceive()
        {
            // The base contract helper must be a ContractDescriptor, or the cast throws before any
            // read starts.
            formater = (ContractDescriptor)base.ContractHelper;

            // The reader uses the descriptor's end token to find contract boundaries and is given
            // MaxMessageSize as its size limit.
            DelimitedStreamReader receiver = new DelimitedStreamReader(socket, this.MaxMessageSize, formater.EndToken, formater);
            _receiveHelper = new MessageReader(receiver, _serverAddress, null);

            // Reads go into the MessageReader's own buffer at the offset and length it reports, so
            // the reader controls where new bytes land.
            socket.BeginRead(_receiveHelper.Buffer, _receiveHelper.BasePosition, _receiveHelper.Capacity, new AsyncCallback(this.ReceiveCallBack), socket);
        }

        void ReceiveCallBack(IAsyncResult iar)
        {
            NetworkStream stream = (NetworkStream)iar.AsyncState;
            try
            {
                int bytesRead = stream.EndRead(iar);

                //如果返回0，说明此时对方关闭。
                if (bytesRead == 0)
                {
                    this.OnSessionCloseInCatch(stream,true);
                    return;
                }


                // Update is told how many new bytes arrived. NextContract then yields complete
                // contracts one at a time and null once none remains.
                _receiveHelper.Update(bytesRead);
                string contract = _receiveHelper.NextContract();
                while (contract!=null)
                {
                    MessageFormat format = null;
                    // Invalid marks "no error" here. The status stays Invalid only when both the
                    // check and the deserialization succeed, and any other value closes the
                    // session.
                    MessageModel.ParseStatus status = MessageModel.ParseStatus.Invalid;
                    //判断合同是否正确。
                    if (!formater.Check(contract))
                    {
                        status = MessageModel.ParseStatus.WrongContractFormat;
                    }
                    else
                    {
                        format = formater.DeserializeMessage(contract);
                        if (format == null)
                        {
                            status = MessageModel.ParseStatus.WrongMessage;
                        }
                    }

                    if (status != MessageModel.ParseStatus.Invalid)
                    {
                        //断开连接
                        this.OnSessionClose(_serverAddress, status);
                        stream.Close();
                        this.OnSessionCloseInCatch(stream, false);
                        return;
                    }

                    Protocol.Message msg = new ParsedMessage(format, contract, _serverAddress);
                    this.HandleMessage(msg);
                    
                    contract = _receiveHelper.NextContract();
                }

                // The next read is started only after every complete contract in the buffer has
                // been handled.
                stream.BeginRead(_receiveHelper.Buffer, _receiveHelper.BasePosition, _receiveHelper.Capacity, new AsyncCallback(this.ReceiveCallBack), stream);
            }
            catch (Exception ee)
            {
                // IO and disposed-object errors are treated like a zero-byte read and closed with
                // true. Other errors are logged unless the connection is already disposed, then
                // closed with false.
                if (ee is IOException || ee is ObjectDisposedException)
                {
                    this.OnSessionCloseInCatch(stream,true);
                }
                else
                {
                    if (!this.Disposed)
                    {
                        log.Log(ee, TextCodec.DecodeBase64Unicode("RQBTAEYAcgBhAG0AZQB3AG8AcgBrAC4ARQBuAGcAaQBuAGUALgBUAGMAcAAuAFAAYQBzAHMAaQB2AGUALgBQAGEAcwBzAGkAdgBlAFQAZQB4AHQAVABjAHAARQBuAGcAaQBuAGUALgBSAGUAYwBlAGkAdgBlAEMAYQBsAGwAYgBhAGMAawA="), ErrorLevel.Standard);
                    }
                    this.OnSessionCloseInCatch(stream, false);
                }
            }
        }

        #endregion
    }
}
