namespace App.TcpListening
{
    /// <summary>
    /// 服务器开始监听前的授权方式.
    /// </summary>
    internal enum AuthMode
    {
        /// <summary>
        /// 向授权服务器验证.
        /// </summary>
        LicenceServer,

        /// <summary>
        /// 验证加密狗.
        /// </summary>
        SecurityDog,

        /// <summary>
        /// 验证机器码.
        /// </summary>
        MachineCode
    }
}
