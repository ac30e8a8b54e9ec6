/*
 * Holds a datagram's bytes and id together with a last-sent time and a retry count. IncrementRetry
 * raises the count by one on each call.
 */
namespace Reliability;

using System;

internal class PendingDatagram(byte[] _enhancedData, ulong _datagramID)
{
    public ulong GetDatagramId()
    {
        return datagramID;
    }

    public byte[] GetEnhancedData()
    {
        return enhancedData;
    }

    public DateTime GetLastSent()
    {
        return lastSent;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }
    private byte[] enhancedData = _enhancedData;
    private DateTime createTime = DateTime.Now;
    private ulong datagramID = _datagramID;
    /// <summary>
    /// Both timestamps take the local DateTime.Now at construction.
    /// </summary>
    private DateTime lastSent = DateTime.Now;
    private int retryCount = 0;
    public void IncrementRetry()
    {
        retryCount++;
    }
}
