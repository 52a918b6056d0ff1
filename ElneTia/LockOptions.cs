/*
 * Groups an optional timeout with a boolean flag in one value type.
 */
using System;

namespace ElneTia
{
    public struct LockOptions
    {
        public TimeSpan? Timeout;
        public bool ThrowUntilReleased;
    }
}
