namespace SelfTol
{
    /// <summary>
    /// 当前登录用户的设置.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// 用户在房间服务中的ID.
        /// </summary>
        public static string User_ID;

        /// <summary>
        /// 用户的帐号名，也是其在聊天服务器上的用户ID.
        /// </summary>
        public static string USER_NAME;

        /// <summary>
        /// 角色：1为普通用户，2为可管理房间的用户.
        /// </summary>
        public static int Role;

        /// <summary>
        /// true时按Enter发送，false时按Ctrl+Enter发送.
        /// </summary>
        public static bool IFENTER;
    }
}
