using System.Threading;

namespace NetworkFilter
{
    public class Filter
    {
        private static int _threadSafeBoolBackValueEnabledFilter = 0;
        public static bool EnabledFilter
        {
            get => Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledFilter, 1, 1) == 1;
            set
            {
                if (value) Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledFilter, 1, 0);
                else Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledFilter, 0, 1);
            }
        }
    }
}
