/*
 * Identifies a chat participant by id, alias and icon address. Conversation embeds it as
 * conversation_client, and Message refers to a client through sender_client_id.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Client
    {
        public string client_id { get; set; }
        public string client_alias { get; set; }
        public string client_url_icon { get; set; }

        public Client(string clientId, string clientAlias, string clientUrlIcon)
        {
            client_id = clientId;
            client_alias = clientAlias;
            client_url_icon = clientUrlIcon;
        }
    }
}
