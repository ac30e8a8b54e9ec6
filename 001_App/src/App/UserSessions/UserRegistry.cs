/*
 * Keeps the online users in two dictionaries guarded by one lock: user ID to user data, and
 * network endpoint to user ID. Adding and removing update both tables inside the same lock, so
 * lookups in either direction see them in step. Every read also takes the lock, so calls from
 * several threads are serialized.
 */
using System.Collections.Generic;
using System.Net;

using ESBasic;
using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;
using System.Security.Cryptography;
using ESBasic.Helpers;

namespace App.UserSessions
{
    /// <summary>
    /// 管理在线用户。
    /// </summary>
    internal sealed class UserRegistry
    {
        private object syncLock = new object(); //for lock.

        #region 属性

        private IDictionary<string, UserData> userTable
            = new Dictionary<string, UserData>();

        /// <summary>
        /// IPEndPoint keys compare by address and port, so two users can share an IP only on
        /// different ports.
        /// </summary>
        private IDictionary<IPEndPoint, string> addressTable
            = new Dictionary<IPEndPoint, string>();

        #endregion

        #region 方法

        /// <summary>
        /// 用户上线.
        /// </summary>
        public void AddUser(UserData userData)
        {
            // Dictionary.Add throws on a duplicate user ID or a duplicate endpoint, so a user must
            // be removed before being added again.
            lock (syncLock)
            {
                userTable.Add(userData.UserID, userData);
                addressTable.Add(userData.Address, userData.UserID);
            }
        }

        /// <summary>
        /// 用户下线.
        /// </summary>
        public void RemoveUser(string userID)
        {
            lock (syncLock)
            {
                UserData userData = null;
                // An unknown ID leaves both tables unchanged without throwing; a null ID makes
                // ContainsKey throw.
                if (userTable.ContainsKey(userID))
                {
                    userData = userTable[userID];
                }
                if (userData != null)
                {
                    userTable.Remove(userID);
                    // The endpoint is taken from the stored user data, so the address entry is
                    // removed even when the caller does not supply it.
                    addressTable.Remove(userData.Address);
                }
            }
        }

        /// <summary>
        /// 通过地址查找.
        /// </summary>
        public string GetUserIdByAddress(IPEndPoint address)
        {
            lock (syncLock)
            {
                // A missing endpoint returns null rather than throwing.
                if (!addressTable.ContainsKey(address))
                {
                    return null;
                }
                return addressTable[address];
            }
        }

        /// <summary>
        /// 通过UserID查找.
        /// </summary>
        public UserData GetUserById(string userID)
        {
            lock (syncLock)
            {
                if (userTable.ContainsKey(userID))
                {
                    return userTable[userID];
                }
                return null;
            }
        }

        /// <summary>
        /// 通过地址查找.
        /// </summary>
        public UserData GetUserByAddress(IPEndPoint address)
        {
            lock (syncLock)
            {
                if (!addressTable.ContainsKey(address))
                {
                    return null;
                }
                // The second lookup expects the ID found by address to exist in the user table.
                // This holds because an address entry is added only after its user entry and is
                // removed together with that user.
                return userTable[addressTable[address]];
            }
        }

        /// <summary>
        /// 指定的UserID是否在线.
        /// </summary>
        public bool ContainsUserId(string userID)
        {
            lock (syncLock)
            {
                return userTable.ContainsKey(userID);
            }
        }

        /// <summary>
        /// 判断指定地址者是否在线.
        /// </summary>
        public bool ContainsAddress(IPEndPoint endPoint)
        {
            lock (syncLock)
            {
                return addressTable.ContainsKey(endPoint);
            }
        }

        /// <summary>
        /// 返回用户的Endpoint.
        /// </summary>
        public IPEndPoint GetAddressByUserId(string userID)
        {
            lock (syncLock)
            {
                if (userTable.ContainsKey(userID))
                {
                    return userTable[userID].Address;
                }
                return null;
            }
        }

        public void Clear()
        {
            lock (syncLock)
            {
                userTable.Clear();
                addressTable.Clear();
            }

        }

        /// <summary>
        /// 返回在线用户的UserID列表。
        /// </summary>
        public List<string> GetUserIds()
        {
            lock (syncLock)
            {
                // Returns a copy of the keys taken under the lock, so callers can iterate it while
                // users come and go.
                return new List<string>(userTable.Keys);
            }
        }

        /// <summary>
        /// 这个属性被其他线程访问。
        /// </summary>
        public int GetCount()
        {
            lock (syncLock)
            {
                return userTable.Count;
            }
        }
        #endregion

    }
}
