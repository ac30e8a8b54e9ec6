/*
 * Recognises the server's own user ID in message fields by comparing against a fixed value that is
 * decoded once when the class is first used.
 */
namespace ESFramework
{
    /// <summary>
    /// 服务器在消息中的用户ID.
    /// </summary>
    internal static class NetServer
    {
        private static readonly string ServerUserID = TextCodec.DecodeBase64Unicode("XwAwAA==");

        public static bool IsServerUser(string userID)
        {
            // Ordinal, case-sensitive string comparison.
            return userID == ServerUserID;
        }
    }
}
