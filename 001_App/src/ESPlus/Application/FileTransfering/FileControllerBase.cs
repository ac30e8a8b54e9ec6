/*
 * Base for file-transfer controllers. It claims every file message type and, by default, forwards
 * each message through the subclass's SendMessage after updating a table of the two users in each
 * project. A request records sender and destination, a refusal or disruption removes the entry,
 * and an acceptance keeps it. OnUserOffline removes every project the user is in and sends the
 * other party a DestOffline disruption in that user's name.
 */
using System.Collections.Generic;
using System.Linq;
using ESPlus.FileTransceiver;
using MessageDispatch;
using Protocol;
using Serialization.Bodies;

namespace ESPlus.Application.FileTransfering
{
    /// <summary>
    /// 处理文件传输消息的控制器.
    /// </summary>
    internal interface IBaseFileController : IMessageHandler
    {
    }

    /// <summary>
    /// 服务器端与客户端文件控制器的基类：按消息类型认领文件传输消息，消息由子类的SendMessage发出。
    /// 默认的处理转发消息并记下各项目的双方，一方下线时通知另一方传输中断.
    /// </summary>
    internal abstract class FileControllerBase : IBaseFileController
    {
        /// <summary>
        /// Maps a project ID to {sender, receiver}. It is shared between message processing and
        /// OnUserOffline, so every access takes this dictionary's lock.
        /// </summary>
        private readonly Dictionary<string, string[]> projectParties = new Dictionary<string, string[]>();

        public FileMessageTypeRoom MessageTypeRoom { get; set; } = new FileMessageTypeRoom();

        /// <summary>
        /// Must be set before ProcessMessage or Notify runs, since both use it to read and build
        /// bodies.
        /// </summary>
        public FileMessageHelper MessageHelper { get; set; }

        protected abstract void SendMessage(Message msg);

        public bool CanProcess(int messageType)
        {
            return this.MessageTypeRoom.Contains(messageType);
        }

        public virtual Message ProcessMessage(Message msg)
        {
            int messageType = msg.Header.MessageType;
            lock (this.projectParties)
            {
                if (messageType == this.MessageTypeRoom.FileTransRequest)
                {
                    string projectID = this.MessageHelper.DeserializeBody<FileTransRequestContract>(msg).ProjectID;
                    this.projectParties[projectID] = new[] { msg.Header.UserID, msg.Header.DestUserID };
                }
                else if (messageType == this.MessageTypeRoom.FileTransRespond)
                {
                    FileTransRespondContract respond = this.MessageHelper.DeserializeBody<FileTransRespondContract>(msg);
                    if (!respond.Accepted)
                    {
                        this.projectParties.Remove(respond.ProjectID);
                    }
                }
                else if (messageType == this.MessageTypeRoom.FileTransDisruptted)
                {
                    this.projectParties.Remove(this.MessageHelper.DeserializeBody<FileTransDisrupttedContract>(msg).ProjectID);
                }
            }
            // Sent after the lock is released, so the table is never held locked during a send.
            this.SendMessage(msg);
            return null;
        }

        /// <summary>
        /// 用户下线：通知其各项目的另一方.
        /// </summary>
        public void OnUserOffline(string userID)
        {
            List<KeyValuePair<string, string[]>> affected;
            lock (this.projectParties)
            {
                // Collected into a list first because a dictionary cannot be changed while it is
                // enumerated; the notices are sent after the lock is released.
                affected = this.projectParties.Where(pair => pair.Value.Contains(userID)).ToList();
                affected.ForEach(pair => this.projectParties.Remove(pair.Key));
            }
            foreach (KeyValuePair<string, string[]> pair in affected)
            {
                // With parties {A, B} and B going offline, the notice goes to A and carries B as
                // its sender.
                string other = pair.Value[0] == userID ? pair.Value[1] : pair.Value[0];
                this.Notify(userID, this.MessageTypeRoom.FileTransDisruptted, new FileTransDisrupttedContract(pair.Key, FileTransDisrupttedType.DestOffline), other);
            }
        }

        protected void Notify<TBody>(string userID, int messageType, TBody body, string destUserID) where TBody : class
        {
            this.SendMessage(this.MessageHelper.Serialize(userID, messageType, body, destUserID));
        }
    }
}
