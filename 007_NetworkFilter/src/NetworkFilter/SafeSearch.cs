using System.Net;
using System.Threading;

namespace NetworkFilter {
    public class SafeSearch {
        private int _threadSafeBoolBackValueEnabledSafeSearch;

        public bool EnabledSafeSearch {
            get => Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledSafeSearch, 1, 1) == 1;
            set {
                if (value) {
                    Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledSafeSearch, 1, 0);
                } else {
                    Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledSafeSearch, 0, 1);
                }
            }
        }
        public static SafeSearch Instance { get; } = new SafeSearch();

        public string GoogleSafeSearch { get; private set; }
        public string BingSafeSearch { get; private set; }
        public string DuckDuckGoSafeSearch { get; private set; }

        private SafeSearch()
        {
            GetSafeSearchIpAddresses();
        }

        private void GetSafeSearchIpAddresses()
        {
            var googleIp = Dns.GetHostAddresses("forcesafesearch.google.com");
            GoogleSafeSearch = googleIp[0].ToString();
            var bingIp = Dns.GetHostAddresses("strict.bing.com");
            BingSafeSearch = bingIp[0].ToString();
            var duckDuckGoIp = Dns.GetHostAddresses("safe.duckduckgo.com");
            DuckDuckGoSafeSearch = duckDuckGoIp[0].ToString();
        }
    }
}
