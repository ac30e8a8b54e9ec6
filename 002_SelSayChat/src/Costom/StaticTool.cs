using RoomService;

namespace Costom
{
    /// <summary>
    /// 全程序共用的对象.
    /// </summary>
    public static class StaticTool
    {
        /// <summary>
        /// 房间服务.
        /// </summary>
        public static RoomServiceClient UserSerLis;
    }
}
