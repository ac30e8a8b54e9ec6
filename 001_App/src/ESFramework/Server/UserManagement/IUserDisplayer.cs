/*
 * Receives notices of users joining and leaving, and of messages sent and received, so they can be
 * shown. EmptyUserDisplayer implements every member as a no-op, for use when nothing should be
 * displayed.
 */
namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 显示用户登录与收发消息的情况.
    /// </summary>
    internal interface IUserDisplayer
    {
        /// <summary>
        /// msgType is the integer message type, such as one of the BasicMessageTypeRoom values.
        /// </summary>
        void OnMessageReceived(string userID, int msgType);

        void OnMessageSent(string userID, int msgType);

        void AddUser(string userID, ClientType clientType, string address);

        /// <summary>
        /// The reason is free text supplied by the caller.
        /// </summary>
        void RemoveUser(string userID, string reason);

        void ClearAll();
    }

    internal sealed class EmptyUserDisplayer : IUserDisplayer
    {
        public void OnMessageReceived(string userID, int msgType)
        {
        }

        public void OnMessageSent(string userID, int msgType)
        {
        }

        public void AddUser(string userID, ClientType clientType, string address)
        {
        }

        public void RemoveUser(string userID, string reason)
        {
        }

        public void ClearAll()
        {
        }
    }
}
