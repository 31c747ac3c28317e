using System;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace NetworkFilter
{
    /// <summary>
    /// Optimized small dictionary to reserve space for known urls.
    /// </summary>
    public class DomainCache : IDisposable
    {
        private const int DefaultCapacity = 256;



        private readonly string[] _items;           // list of cached domains
        private readonly string[] _responses;       // dictionary of cached responses


        private int _currentIndex;                  // for overwriting when out of cache size
        public string Response
        {
            get
            {
                if (_searchIndex < 0 || _responses == null)
                    return null;
                return _responses[_searchIndex];
            }
        }

        private readonly Timer _expirationTimer;    // clears the cache after specific time 


        public DomainCache(int capacity = DefaultCapacity, int expirationTime = 0, bool takeResponse = false)
        {
            _items = new string[capacity];
            if (takeResponse)
            {
                _responses = new string[capacity];
            }
            
            // every "expiration" time cash will be cleared
            if (expirationTime != 0)
            {
                _expirationTimer = new Timer(expirationTime*1000);
                _expirationTimer.Elapsed += ExpirationTimer_Elapsed;
                _expirationTimer.Start();
            }
        }

        private void ExpirationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Clear();
        }


        public void Add(Uri uri, string response = null)
        {
            Add(uri.Host, response);
        }

        private void Add(string domain, string response = null)
        {
            if (Contains(domain))
                return;

            // add to response array
            if (response != null)
            {
                _responses[_currentIndex] = response;
            }

            lock (_items)
            {
                _items[_currentIndex++] = domain;

                if (_currentIndex >= _items.Length)
                    _currentIndex = 0;
            }
        }

        public void Clear()
        {
            lock (_items)
            {
                for (int i = 0; i < _items.Length; i++)
                    _items[i] = null;

                _currentIndex = 0;
            }
        }


        int _searchIndex = -1;
        public bool Contains(string domain)
        {
            if (domain == null)
                return false;

            lock (_items)
            {
                _searchIndex = -1;
                foreach (var item in _items)
                {
                    if (item == null)
                        return false;

                    if (string.Equals(domain, item, StringComparison.OrdinalIgnoreCase))
                    {
                        _searchIndex = Array.IndexOf(_items, item);
                        return true;
                    }
                }

                return false;
            }
        }
        public bool Contains(Uri uri)
        {
            return Contains(uri?.Host);
        }

        public void Dispose()
        {
            _expirationTimer?.Stop();
            _expirationTimer?.Dispose();
        }

    }
}
