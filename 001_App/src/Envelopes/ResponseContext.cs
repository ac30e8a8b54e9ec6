using System;
using ESFramework;

namespace Envelopes
{
    /// <summary>
    /// 消息头：发送者、接收者、消息类型与消息ID.
    /// </summary>
    internal interface ResponseContext : ICloneable
    {
        string UserID { get; set; }

        string DestUserID { get; set; }

        int MessageType { get; set; }

        int MessageID { get; set; }

        /// <summary>
        /// MessageInfo ignores assignments here and always reports DotNET.
        /// </summary>
        ClientType ClientType { get; set; }
    }
}
