using System;

namespace NetworkFilter
{
    public class WhiteListEventArgs
    {
        public Uri Uri { get; }
        public bool IsWhiteListed { get; set; }

        public WhiteListEventArgs(Uri uri)
        {
            Uri = uri;
        }
    }
}
