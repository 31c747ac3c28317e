/*
 * Result of checking one website: its category name plus separate white-list and black-list flags.
 * The two flags are independent, so both can be true.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class WebsiteVerification
    {
        public string category { get; set; }
        public bool isWhiteList { get; set; }
        public bool isBlackList { get; set; }

        public WebsiteVerification(string category, bool isWhiteList, bool isBlackList)
        {
            this.category = category;
            this.isWhiteList = isWhiteList;
            this.isBlackList = isBlackList;
        }
    }
}
