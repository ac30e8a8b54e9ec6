namespace Statuses
{
    /// <summary>
    /// living1.dll调用的返回值；Initial表示成功.
    /// </summary>
    internal enum ConnectionStatus
    {
        Initial = 0
    }
}
