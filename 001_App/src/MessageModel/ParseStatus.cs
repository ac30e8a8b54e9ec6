namespace MessageModel
{
    /// <summary>
    /// 解析收到的契约的结果.
    /// </summary>
    internal enum ParseStatus
    {
        /// <summary>
        /// 尚无错误.
        /// </summary>
        Invalid,

        WrongContractFormat,

        WrongMessage,

        /// <summary>
        /// 数据报超过最大长度.
        /// </summary>
        MessageTooLong
    }
}
