namespace Serialization.Bodies
{
    /// <summary>
    /// 消息契约的格式.
    /// </summary>
    public enum ContractFormatKind
    {
        /// <summary>
        /// 二进制：定长消息头加消息体.
        /// </summary>
        Stream,

        /// <summary>
        /// 文本契约.
        /// </summary>
        NonFormat
    }

    internal interface IContractSerializer
    {
        ContractFormatKind ContractFormatStyle { get; }
    }
}
