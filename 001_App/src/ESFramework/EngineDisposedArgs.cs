namespace ESFramework
{
    /// <summary>
    /// 被释放的通信引擎.
    /// </summary>
    internal interface EngineDisposedArgs
    {
    }
}
