/*
 * Chat shapes. Conversations lists Conversation entries, and each entry carries its id, its key,
 * the other Client, an unviewed message count and the last Message. Messages holds one fetched
 * list of Message objects with an is_more flag and a total count; pages are requested by number
 * through EndPointsConfig.GetCurrentConversation.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
////////////////////////////////////// Conversation //////////////////////////////////

    [Serializable]
    public class Conversations
    {
        public List<Conversation> conversations { get; set; }

        public Conversations() { }
        public Conversations(List<Conversation> conversations)
        {
            this.conversations = conversations;
        }
    }

    [Serializable]
    public class Conversation
    {
        public string conversation_id { get; set; }
        public string conversation_key { get; set; }
        public Client conversation_client { get; set; }
        /// <summary>
        /// A signed int, so nothing here stops the count from going negative.
        /// </summary>
        public int conversation_unviewied_messages { get; set; }
        public Message conversation_last_message { get; set; }

        public Conversation() { }
        public Conversation(string conversationId, string conversationKey, Client conversationClient, int conversationUnviewiedMessages, Message conversationLastMessage)
        {
            conversation_id = conversationId;
            conversation_key = conversationKey;
            conversation_client = conversationClient;
            conversation_unviewied_messages = conversationUnviewiedMessages;
            conversation_last_message = conversationLastMessage;
        }
    }

////////////////////////////////////// Messages //////////////////////////////////

    [Serializable]
    public class Messages
    {
        public bool is_more { get; set; }
        /// <summary>
        /// uint, so the total cannot be negative.
        /// </summary>
        public uint total_messages { get; set; }
        public List<Message> messages { get; set; }
    }

    [Serializable]
    public class Message
    {
        /// <summary>
        /// message_owner is not a constructor parameter, so a Message built in code starts with it
        /// false.
        /// </summary>
        public bool message_owner { get; set; }
        public string message_id { get; set; }
        public string message_body { get; set; }
        public int message_state { get; set; }
        public long message_sent_at_timestamp_ms { get; set; }
        public string conversation_id { get; set; }
        public string sender_client_id { get; set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET must call this constructor to create a
        /// Message when it deserializes one.
        /// </summary>
        public Message(string messageId, string messageBody, int messageState, long messageSentAtTimestampMs,
            string conversationId, string senderClientId)
        {
            message_id = messageId;
            message_body = messageBody;
            message_state = messageState;
            message_sent_at_timestamp_ms = messageSentAtTimestampMs;
            conversation_id = conversationId;
            sender_client_id = senderClientId;
        }
    }
}
