// Stands in for the product's cloud API and its categorization service: the data they hold, in memory.
// Field names are the API's JSON keys, so a seed file and the answers use the same shapes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RemoteServerStandIn
{
    public class State
    {
        // The keys the config exchange hands out (16 characters each).
        public string api_key = NewKey(), api_secret = NewKey(), encrypt_key = NewKey(), encrypt_iv = NewKey();
        public List<Account> accounts = new List<Account>();
        public List<Profile> profiles = new List<Profile>();
        public List<JObject> avatars = new List<JObject>();
        /// <summary>Host (or parent domain) → its category; category_group_id is matched against a profile's categories_list.</summary>
        public Dictionary<string, Site> sites = new Dictionary<string, Site>();
        public Dictionary<string, Device> devices = new Dictionary<string, Device>();
        public List<ChatClient> clients = new List<ChatClient>();
        public List<ChatConversation> conversations = new List<ChatConversation>();
        public string school_external_id;
        // What was asked for: forgotten passwords (emails), forgotten PINs (logins), request decisions (id → accepted).
        public List<string> forgotten_passwords = new List<string>(), forgotten_pins = new List<string>();
        public Dictionary<string, bool> decisions = new Dictionary<string, bool>();
        // Issued tokens: access token → (login, expiry); refresh token → login.
        public Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        public Dictionary<string, string> refresh_tokens = new Dictionary<string, string>();

        public static string NewKey() => Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    public class Account
    {
        public string login, password, pin, first_name, email, provider_token;
        public bool is_subuser, social_login_disabled;
    }

    public class Token
    {
        public string login;
        public DateTime expires;
    }

    public class Profile
    {
        public string uuid = Guid.NewGuid().ToString(), name, avatar_id, avatar_url;
        public int? protection_level, status;
        public List<JObject> categories_list = new List<JObject>();   // {category_id, name, is_blocked}
        public List<JObject> urls = new List<JObject>();              // {url, action: allow|block}
        public List<JObject> applications = new List<JObject>();      // {disabled, shop_id, app_name, platform, time_limit}
        public JArray device_usage_time = new JArray(), internet_usage_time = new JArray(); // {start_time, end_time, duration}
        public JObject settings = new JObject();                      // {interval, battery_refresh_time, volume_refresh_time}
        public List<JObject> application_requests = new List<JObject>(), url_requests = new List<JObject>();
    }

    public class Site
    {
        public int category_group_id, subcategory_id;
        public string category_group_name;
    }

    public class Device
    {
        public string profile_uuid, school_kid_id;
        public bool user_logged_out;
        public DateTime? heartbeat;
        public JObject attach, config, battery;
    }

    public class ChatClient
    {
        public string client_id = Guid.NewGuid().ToString(), client_alias, client_url_icon;
        /// <summary>Whose client it is: a profile uuid (kid_id), a sub-user id or a login.</summary>
        public string owner;
    }

    public class ChatConversation
    {
        public string conversation_id = Guid.NewGuid().ToString(), conversation_key = State.NewKey();
        public List<string> client_ids = new List<string>();
        /// <summary>Oldest first: {message_id, message_body, message_state, message_sent_at_timestamp_ms, conversation_id, sender_client_id}.</summary>
        public List<JObject> messages = new List<JObject>();
    }
}
