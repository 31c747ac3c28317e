/*
 * Returns the current time as Unix epoch milliseconds, read anew on each access.
 */
using System;

namespace SystemInformation
{
    public class Timestamp
    {
        public static long GetInMilliseconds => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
}
