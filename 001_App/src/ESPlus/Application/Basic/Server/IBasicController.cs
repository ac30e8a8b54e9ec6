/*
 * Server-side basic functions: telling a user they have been kicked out, and verifying logons
 * through IBasicHandler, whose EmptyBasicHandler accepts every user.
 */
namespace ESPlus.Application.Basic.Server
{
    /// <summary>
    /// 服务器端的基本功能.
    /// </summary>
    internal interface IBasicController
    {
        /// <summary>
        /// 通知用户其被踢出.
        /// </summary>
        void KickOut(string userID);
    }

    /// <summary>
    /// 验证登录用户.
    /// </summary>
    internal interface IBasicHandler
    {
        bool VerifyUser(string systemToken, string userID, string password, out string userData);
    }

    /// <summary>
    /// 接受所有用户.
    /// </summary>
    internal sealed class EmptyBasicHandler : IBasicHandler
    {
        public bool VerifyUser(string systemToken, string userID, string password, out string userData)
        {
            // userData is an out parameter, so it must be assigned even though nothing is attached
            // to the logon.
            userData = null;
            return true;
        }
    }
}
