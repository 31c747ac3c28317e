using System;

namespace NetworkFilter
{
    public class ValidationEventArgs : EventArgs
    {
        public Uri Uri { get; }
        public ValidationState State { get; }
        public string Category { get; }

        public ValidationEventArgs(Uri uri, ValidationState state, string category = null)
        {
            Uri = uri;
            State = state;
            Category = category;
        }
    }
}
