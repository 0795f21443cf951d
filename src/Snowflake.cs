/*
 * Process-wide generator of time-ordered 64-bit ids. The millisecond count since a fixed epoch
 * sits above the low 22 bits; of those, the upper 10 stay zero and the lower 12 hold a
 * per-millisecond sequence. One lock guards the last timestamp and the sequence, so concurrent
 * callers cannot get the same id.
 */
using System;

namespace QuasaRio.Utility
{
    /// <summary>
    /// 雪花ID：41位毫秒时间、10位机器号（单机为0）、12位序号
    /// </summary>
    public class Snowflake
    {
        private const long Epoch = 1577836800000L;
        private const int WorkerBits = 10;
        private const int SequenceBits = 12;
        private const long SequenceMask = (1L << SequenceBits) - 1;

        private static readonly Snowflake instance = new Snowflake();
        private readonly object locker = new object();
        private long lastTimestamp = -1;
        private long sequence;

        private Snowflake()
        {
        }

        /// <summary>
        /// 全局唯一实例
        /// </summary>
        /// <returns></returns>
        public static Snowflake Instance()
        {
            return instance;
        }

        /// <summary>
        /// 获取下一个ID
        /// </summary>
        /// <returns></returns>
        public long GetId()
        {
            lock (locker)
            {
                long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // 时钟回拨或同一毫秒内，沿用上次时间并递增序号，序号用完则进入下一毫秒
                if (timestamp <= lastTimestamp)
                {
                    timestamp = lastTimestamp;
                    sequence = (sequence + 1) & SequenceMask;
                    if (sequence == 0)
                    {
                        // After 4096 ids in one millisecond the sequence wraps to 0 and the id
                        // borrows the next millisecond. lastTimestamp can then run ahead of the
                        // clock, and later calls keep counting from it until the clock catches up.
                        timestamp++;
                    }
                }
                else
                {
                    sequence = 0;
                }
                lastTimestamp = timestamp;
                // Example: 1 ms after the epoch with sequence 3 gives (1 << 22) | 3 = 4194307.
                return ((timestamp - Epoch) << (WorkerBits + SequenceBits)) | sequence;
            }
        }
    }
}
