/*
 * Avatar list shape, where each Avatar has an id, a URL and a content description. Both types are
 * filled through a default constructor and setters.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Avatars
    {
        public List<Avatar> avatars { get; set; }
    }

    [Serializable]
    public class Avatar
    {
        public string avatar_id { get; set; }
        public string avatar_url { get; set; }
        public string avatar_content_description { get; set; }
    }
}
