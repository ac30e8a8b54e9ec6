namespace ESFramework
{
    /// <summary>
    /// 客户端的类型，在消息头中占一个字节.
    /// </summary>
    public enum ClientType : byte
    {
        DotNET = 0
    }
}
