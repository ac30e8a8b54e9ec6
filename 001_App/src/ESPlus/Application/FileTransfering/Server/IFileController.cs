/*
 * Server file controller contract: reacting to a user going offline.
 */
namespace ESPlus.Application.FileTransfering.Server
{
    /// <summary>
    /// 服务器端的文件控制器.
    /// </summary>
    internal interface IFileController
    {
        void OnUserOffline(string userID);
    }
}
