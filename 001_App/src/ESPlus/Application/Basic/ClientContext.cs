/*
 * Singleton exposing, as a string, the version of the assembly that contains this class; logon
 * sends it for comparison with the server's.
 */
namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 客户端登录时携带的框架版本，服务器以自己的值比对.
    /// </summary>
    internal sealed class ClientContext
    {
        private static readonly ClientContext instance = new ClientContext();

        private ClientContext()
        {
        }

        public static ClientContext Instance
        {
            get { return instance; }
        }

        public string AuthorizedUserType
        {
            // Computed on each read from the assembly version rather than stored.
            get { return typeof(ClientContext).Assembly.GetName().Version.ToString(); }
        }
    }
}
