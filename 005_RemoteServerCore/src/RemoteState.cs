/*
 * Holds a process-wide school flag as an int that is 0 or 1 and is changed only through
 * Interlocked calls.
 */
using System.Threading;

namespace RemoteServer.Core
{
    public class RemoteState
    {
        private static int _isAtSchool = 0;
        public static bool IsAtSchool
        {
            // CompareExchange with 1 and 1 never changes the value and returns the current one, so
            // the getter is an atomic read.
            get => Interlocked.CompareExchange(ref _isAtSchool, 1, 1) == 1;
            set
            {
                if (value)
                    Interlocked.CompareExchange(ref _isAtSchool, 1, 0);
                else
                    Interlocked.CompareExchange(ref _isAtSchool, 0, 1);
            }
        }
    }
}
