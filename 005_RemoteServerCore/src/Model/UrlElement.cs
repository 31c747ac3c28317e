/*
 * Holds a list of URL rules, where each UrlItem pairs a URL with an action string. This code
 * checks action against no fixed set of values.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Urls
    {
        public List<UrlItem> urls { get; set; }

        public Urls(List<UrlItem> urls)
        {
            this.urls = urls;
        }
    }

    [Serializable]
    public class UrlItem
    {
        public string url { get; set; }
        public string action { get; set; }

        public UrlItem(string url, string action)
        {
            this.url = url;
            this.action = action;
        }
    }
}
