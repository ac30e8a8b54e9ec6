using System;

namespace ESFramework.Engine.ContractStyle.Stream
{
    /// <summary>
    /// 以二进制序列化整体发送的契约的基类.
    /// </summary>
    [Serializable]
    public class BaseSerializeContract
    {
    }
}
