/*
 * School-mode shapes: School holds an external id, and SchoolKid pairs a kid id with its own
 * TokenJWT pair.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class School
    {
        public string school_external_id { get; set; }
    }

    [Serializable]
    public class SchoolKid
    {
        public string school_kid_id { get; set; }
        public TokenJWT school_token { get; set; }
    }
}
