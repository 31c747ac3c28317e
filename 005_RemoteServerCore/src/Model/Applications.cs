/*
 * Shapes for app rules. Applications wraps a list of Application entries, each naming an app by
 * shop id, name and platform with disabled and time-limit flags. ApplicationAdd has the same
 * fields plus isException, which is true after either constructor runs.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Applications
    {
        public List<Application> applications { get; set; }

        public Applications(List<Application> applications)
        {
            this.applications = applications;
        }
    }

    [Serializable]
    public class Application
    {
        public bool disabled { get; set; }
        public string shop_id { get; set; }
        public string app_name { get; set; }
        public string platform { get; set; }
        public bool time_limit { get; set; }

        /// <summary>
        /// The parameterless constructor lets a serializer create an empty entry and then fill it
        /// through the setters.
        /// </summary>
        public Application() { }

        public Application(bool disabled, string shopId, string appName, string platform, bool timeLimit)
        {
            this.disabled = disabled;
            shop_id = shopId;
            app_name = appName;
            this.platform = platform;
            time_limit = timeLimit;
        }
    }

    [Serializable]
    public class ApplicationAdd
    {
        public bool disabled { get; set; }
        /// <summary>
        /// The initializer covers the parameterless constructor, which does not assign isException
        /// itself.
        /// </summary>
        public bool isException { get; set; } = true;
        public string shop_id { get; set; }
        public string app_name { get; set; }
        public string platform { get; set; }
        public bool time_limit { get; set; }

        public ApplicationAdd() { }

        public ApplicationAdd(bool disabled, string shopId, string appName, string platform, bool timeLimit)
        {
            this.disabled = disabled;
            shop_id = shopId;
            app_name = appName;
            this.platform = platform;
            time_limit = timeLimit;
            // Repeats the initializer's value, so isException is true no matter which constructor
            // runs.
            isException = true;
        }
    }
}
