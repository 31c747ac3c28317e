/*
 * Shapes for approval requests. Request holds the pending application and URL requests as server
 * lists, where each item has an id, a category and a long timestamp. RequestItem is a flat form
 * with string fields for either kind, plus a Type string, and it keeps DateTime as text.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class RequestItem
    {
        public string Type { get; set; }
        public string RequestId { get; set; }
        public string AppId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// A string, not System.DateTime, and the property name hides the DateTime type inside this
        /// class, so code here must write System.DateTime to reach that type.
        /// </summary>
        public string DateTime { get; set; }

        public RequestItem(string type, string requestId, string appId, string name, string icon, string category,
            string dateTime)
        {
            Type = type;
            RequestId = requestId;
            AppId = appId;
            Name = name;
            Icon = icon;
            Category = category;
            DateTime = dateTime;
        }
    }

    [Serializable]
    public class Request
    {
        public List<AppRequest> application_requests { get; set; }
        public List<UrlRequest> url_requests { get; set; }
    }

    [Serializable]
    public class AppRequest
    {
        public string request_id { get; set; }
        public string app_id { get; set; }
        public string app_name { get; set; }
        public string app_icon { get; set; }
        public string category { get; set; }
        /// <summary>
        /// A long whose unit is not fixed here, unlike message_sent_at_timestamp_ms in Message.
        /// </summary>
        public long timestamp { get; set; }
    }

    [Serializable]
    public class UrlRequest
    {
        public string request_id { get; set; }
        public string url { get; set; }
        public string category { get; set; }
        public long timestamp { get; set; }
    }
}
