/*
 * Record of one online user. Its identity, connection endpoint, server ID, client type and logon
 * time are fixed by the constructor; the P2P address and Tag can be set later.
 */
using System;
using System.Net;

namespace ESFramework.Server.UserManagement
{
    /// <summary>
    /// 在线用户.
    /// </summary>
    internal class UserData
    {
        public UserData(string userID, IPEndPoint address, string serverID, ClientType clientType, DateTime timeLoggedOn)
        {
            this.UserID = userID;
            this.Address = address;
            this.ServerID = serverID;
            this.ClientType = clientType;
            this.TimeLoggedOn = timeLoggedOn;
        }

        public string UserID { get; private set; }

        /// <summary>
        /// Endpoint of the user's TCP connection, used to route messages to the user.
        /// </summary>
        public IPEndPoint Address { get; private set; }

        public string ServerID { get; private set; }

        public ClientType ClientType { get; private set; }

        public DateTime TimeLoggedOn { get; private set; }

        /// <summary>
        /// Null until a P2P address is recorded for the user.
        /// </summary>
        public P2PAddress P2PAddress { get; set; }

        /// <summary>
        /// Free-form slot for callers; it is not read in this class.
        /// </summary>
        public object Tag { get; set; }
    }
}
