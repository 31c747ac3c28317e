/*
 * Models the list of child profiles. Childs wraps a success flag, a current_uuid flag and the
 * profile list, and each Child carries a name, a UUID, an avatar address, and a nullable
 * protection level and status.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Childs
    {
        public bool success { get; set; }
        /// <summary>
        /// Declared as bool, so it holds a true or false flag, not an identifier.
        /// </summary>
        public bool current_uuid { get; set; }
        public List<Child> childs { get; set; }

        public Childs(bool success, bool currentUuid, List<Child> childs)
        {
            this.success = success;
            current_uuid = currentUuid;
            this.childs = childs;
        }
    }

    [Serializable]
    public class Child
    {
        public string name { get; set; }
        public string uuid { get; set; }
        public string avatar_url { get; set; }
        /// <summary>
        /// Nullable, so a missing level or status stays distinct from 0.
        /// </summary>
        public int? protection_level { get; set; }
        public int? status { get; set; }
        /// <summary>
        /// The constructor does not set these two fields, so they stay null until something assigns
        /// them.
        /// </summary>
        public string additionalInfo { get; set; }
        public string additionalDescription { get; set; }

        public Child(string name, string uuid, string avatarUrl, int? protectionLevel, int? status)
        {
            this.name = name;
            this.uuid = uuid;
            avatar_url = avatarUrl;
            protection_level = protectionLevel;
            this.status = status;
        }
    }
}
