// Stands in for the product's cloud API and its categorization service: an HttpListener server with
// in-memory state (optionally seeded from JSON) that answers the calls ApiClient and CatClient make,
// from the seed and from what was posted. Paths match by their ending, so any base address works.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServerStandIn
{
    public class Call
    {
        public string[] P;
        public JObject Body;
        public Account Account;
        public HttpListenerRequest Request;
        public HttpListenerResponse Response;
    }

    public class StandInServer
    {
        private class Reply { public int Status; public object Body; }

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<(string Method, Regex Path, bool Open, Func<Call, object> Answer)> _routes = new List<(string, Regex, bool, Func<Call, object>)>();
        public State State { get; }
        public TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        public StandInServer(string prefix, string seedJson)
        {
            _listener.Prefixes.Add(prefix);
            State = seedJson == null ? new State() : JsonConvert.DeserializeObject<State>(seedJson);

            // Without a token: config, accounts and sign-in, categorization.
            On("POST", @"v4/device/([^/]+)/config", Config, true);
            On("GET", @"v4/user/verify", c => State.accounts.Any(a => a.login == c.Request.QueryString["login"]) ? Status(403) : null, true);
            On("POST", @"v4/user", c => State.accounts.Any(a => a.login == (string)c.Body["login"]) ? Status(409) : Add(State.accounts, c.Body.ToObject<Account>()), true);
            On("POST", @"v4/user/password/forgot", c => Account(a => a.login == (string)c.Body["email"] || a.email == (string)c.Body["email"]) == null ? Status(404) : Add(State.forgotten_passwords, (string)c.Body["email"]), true);
            On("POST", @"v4/jwt/token", c => Account(a => a.login == (string)c.Body["username"] && a.password == (string)c.Body["password"]) is Account a ? Issue(a) : Status(401), true);
            On("POST", @"v4/jwt/refresh", c => State.refresh_tokens.TryGetValue((string)c.Body["refresh_token"] ?? "", out var login) ? Issue(Account(a => a.login == login)) : Status(401), true);
            On("POST", @"v4/user/provider", c => Account(a => a.provider_token != null && a.provider_token == (string)c.Body["provider_token"]) is Account a
                ? a.social_login_disabled ? Status(403, new { message = "User has disabled social login" }) : Issue(a) : Status(401), true);
            On("GET", @"cc", Categorize, true);

            // With a valid Bearer token.
            On("GET", @"v4/user", c => new { pin_hash = Sha256Hex(c.Account.pin), pin_hash_type = "SHA256", pin_length = c.Account.pin.Length });
            On("GET", @"v3/user/forgotten-pin", c => Add(State.forgotten_pins, c.Account.login));
            On("PUT", @"v4/user/password/update", c => c.Account.password != (string)c.Body["old_password"] ? Status(400) : Done(c.Account.password = (string)c.Body["new_password"]));
            On("GET", @"v3/childs", c => new { success = true, current_uuid = false, childs = State.profiles.Select(p => new { p.name, p.uuid, p.avatar_url, p.protection_level, p.status }) });
            On("POST", @"v4/profile", AddProfile);
            On("GET", @"v4/user/avatars", c => new { State.avatars });
            On("POST", @"v4/profile/([^/]+)/device/([^/]+)/attach", c => Done(Profile(c.P[0]), Device(c.P[1]).profile_uuid = c.P[0], Device(c.P[1]).attach = c.Body));
            On("POST", @"v4/device/([^/]+)/logout", c => State.devices.TryGetValue(c.P[0], out var d) ? Done(d.profile_uuid = null) : Status(404));
            On("DELETE", @"v4/device/([^/]+)/user/logout", c => Done(Device(c.P[0]).user_logged_out = true));
            On("PATCH", @"v4/device/([^/]+)/hb", c => Done(Device(c.P[0]).heartbeat = DateTime.UtcNow));
            On("POST", @"v4/device/([^/]+)/config/common", c => Done(Device(c.P[0]).config = c.Body));
            On("PUT", @"v4/device/([^/]+)/config/battery", c => Done(Device(c.P[0]).battery = c.Body));
            On("POST", @"v4/profile/([^/]+)/settings/refresh", c => Done(Profile(c.P[0]).settings = c.Body));
            On("GET", @"v4/profile/([^/]+)/settings/refresh", c => Profile(c.P[0]).settings);
            On("GET", @"v4/profile/([^/]+)/settings/internet/categories-list", c => new { Profile(c.P[0]).categories_list });
            On("PUT", @"v4/profile/([^/]+)/settings/internet/categories-list", c => Done(Profile(c.P[0]).categories_list = c.Body["categories_list"].ToObject<List<JObject>>()));
            On("GET", @"v4/profile/([^/]+)/internet/url", c => new { Profile(c.P[0]).urls });
            On("POST", @"v4/profile/([^/]+)/internet/url", c => Upsert(Profile(c.P[0]).urls, "url", c.Body));
            On("DELETE", @"v4/profile/([^/]+)/internet/url", c => Profile(c.P[0]).urls.RemoveAll(u => (string)u["url"] == (string)c.Body["url"]) == 0 ? Status(404) : null);
            On("POST", @"v4/profile/([^/]+)/verify-website", c => new { category = Site(HostOf((string)c.Body["url"]))?.category_group_name,
                isWhiteList = UrlAction(Profile(c.P[0]), HostOf((string)c.Body["url"])) == "allow", isBlackList = UrlAction(Profile(c.P[0]), HostOf((string)c.Body["url"])) == "block" });
            On("POST", @"v4/profile/([^/]+)/settings/applications", c => new { applications = Profile(c.P[0]).applications.Where(a => a["platform"] == null || (string)a["platform"] == (string)c.Body["type"]) });
            On("PUT", @"v4/child/([^/]+)/settings/applications", c => Profile(c.P[0]).applications.Any(a => (string)a["shop_id"] == (string)c.Body["shop_id"]) ? Upsert(Profile(c.P[0]).applications, "shop_id", c.Body) : Status(404));
            On("POST", @"v4/child/([^/]+)/settings/applications", c => Upsert(Profile(c.P[0]).applications, "shop_id", c.Body));
            On("GET", @"v3/child/([^/]+)/settings/screentime", ScreenTime);
            On("POST", @"v3/child/([^/]+)/settings/screentime", c => Done(Profile(c.P[0]).device_usage_time = (JArray)c.Body["device_usage_time"], Profile(c.P[0]).internet_usage_time = (JArray)c.Body["internet_usage_time"]));
            On("GET", @"v4/profile/([^/]+)/requests", c => new { Profile(c.P[0]).application_requests, Profile(c.P[0]).url_requests });
            On("PUT", @"v4/request/([^/]+)", Decide);
            On("GET", @"v4/client", Client);
            On("GET", @"v4/client/([^/]+)/conversations", Conversations);
            On("GET", @"v4/client/([^/]+)/conversations/([^/]+)/(\d+)", Page);
            On("POST", @"v4/client/([^/]+)/conversations/([^/]+)", c => Add(Conversation(c.P[1]).messages, JObject.FromObject(new { message_id = Guid.NewGuid().ToString(),
                message_body = (string)c.Body["text"], message_state = 0, message_sent_at_timestamp_ms = (long)c.Body["client_time_ms"], conversation_id = c.P[1], sender_client_id = c.P[0] })));
            On("PUT", @"v4/client/([^/]+)/conversations/([^/]+)/message/([^/]+)", c => Done(Conversation(c.P[1]).messages.First(m => (string)m["message_id"] == c.P[2])["message_state"] = c.Body["state"]));
            On("GET", @"school", c => State.school_external_id == null ? Status(404) : new { State.school_external_id });
            On("PATCH", @"v4/device/([^/]+)/school/([^/]+)", c => new { school_kid_id = Device(c.P[0]).school_kid_id = c.P[1], school_token = Issue(c.Account) });
            On("DELETE", @"v4/device/([^/]+)/school", c => Device(c.P[0]).school_kid_id == null ? Status(404) : Done(Device(c.P[0]).school_kid_id = null));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        /// <summary>Makes every access token issued so far expired, so the next call gets 401 and must refresh.</summary>
        public void ExpireTokens()
        {
            lock (State)
                foreach (var token in State.tokens.Values)
                    token.expires = DateTime.UtcNow.AddSeconds(-1);
        }

        private void On(string method, string path, Func<Call, object> answer, bool open = false) => _routes.Add((method, new Regex("/" + path + "$"), open, answer));

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                lock (State)
                    Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var status = 404;
            object answer = null;
            foreach (var route in _routes)
            {
                var match = route.Path.Match(request.Url.AbsolutePath.TrimEnd('/'));
                if (route.Method != request.HttpMethod || !match.Success)
                    continue;
                var call = new Call
                {
                    P = match.Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray(),
                    Body = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : null,
                    Account = Bearer(request.Headers["Authorization"]),
                    Request = request,
                    Response = response
                };
                if (!route.Open && call.Account == null)
                {
                    status = 401;
                    break;
                }
                try
                {
                    answer = route.Answer(call);
                    status = answer is Reply reply ? reply.Status : 200;
                    answer = answer is Reply r ? r.Body : answer;
                }
                catch (KeyNotFoundException) { status = 404; }
                catch (Exception e) { status = 500; answer = new { message = e.Message }; }
                break;
            }
            response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        private static Reply Status(int code, object body = null) => new Reply { Status = code, Body = body };

        /// <summary>For answers that only store what was posted: 200 with no body.</summary>
        private static object Done(params object[] stored) => null;

        private static object Add<T>(List<T> list, T item)
        {
            list.Add(item);
            return item;
        }

        private static object Upsert(List<JObject> list, string key, JObject item)
        {
            list.RemoveAll(x => (string)x[key] == (string)item[key]);
            list.Add(item);
            return null;
        }

        private Account Account(Func<Account, bool> which) => State.accounts.FirstOrDefault(which);

        /// <summary>The account of a Bearer token the stand-in issued and that has not expired, else null (401).</summary>
        private Account Bearer(string authorization)
        {
            var token = authorization?.Replace("Bearer ", "") ?? "";
            return State.tokens.TryGetValue(token, out var t) && t.expires > DateTime.UtcNow ? Account(a => a.login == t.login) : null;
        }

        private object Issue(Account account)
        {
            string token = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            State.tokens[token] = new Token { login = account.login, expires = DateTime.UtcNow + TokenLifetime };
            State.refresh_tokens[refresh] = account.login;
            return new { token, refresh_token = refresh, account.is_subuser, owner_id = account.login };
        }

        private Profile Profile(string uuid) => State.profiles.FirstOrDefault(p => p.uuid == uuid) ?? throw new KeyNotFoundException();

        private Device Device(string uuid) => State.devices.TryGetValue(uuid, out var d) ? d : State.devices[uuid] = new Device();

        private ChatConversation Conversation(string id) => State.conversations.FirstOrDefault(v => v.conversation_id == id) ?? throw new KeyNotFoundException();

        private static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>AES-CBC with the first 16 characters of key and iv (UTF-8), base64 out.</summary>
        private static string Aes(string key, string iv, string text, PaddingMode padding)
        {
            using (var aes = new AesCryptoServiceProvider { Mode = CipherMode.CBC, Padding = padding })
            {
                aes.Key = Encoding.UTF8.GetBytes(key.Substring(0, 16));
                aes.IV = Encoding.UTF8.GetBytes(iv.Substring(0, 16));
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// The server half of the Diffie-Hellman exchange: device_public is the modulus, device_uuid_key the base,
        /// key_part_device the device's half. The shared secret makes the AES key "GalraVia{secret}Config", the
        /// device uuid the IV; each key is sent quoted, padded with spaces to whole blocks.
        /// </summary>
        private object Config(Call c)
        {
            var modulus = BigInteger.Parse((string)c.Body["device_public"]);
            var secret = new BigInteger(new Random().Next(2, int.MaxValue));
            var key = "GalraVia" + BigInteger.ModPow(BigInteger.Parse((string)c.Body["key_part_device"]), secret, modulus) + "Config";
            string Encrypt(string value) => Aes(key, c.P[0], ('"' + value + '"').PadRight(32), PaddingMode.None);
            return new
            {
                api_key = Encrypt(State.api_key), api_secret = Encrypt(State.api_secret), encrypt_key = Encrypt(State.encrypt_key),
                encrypt_iv = Encrypt(State.encrypt_iv), key_part_server = BigInteger.ModPow(BigInteger.Parse((string)c.Body["device_uuid_key"]), secret, modulus).ToString()
            };
        }

        private static string HostOf(string url) => url.Contains("://") ? new Uri(url).Host : url.Split('/')[0];

        /// <summary>The site-table entry of the host or of its nearest parent domain.</summary>
        private Site Site(string host)
        {
            for (var h = host; h != null; h = h.Contains(".") ? h.Substring(h.IndexOf('.') + 1) : null)
                if (State.sites.TryGetValue(h, out var site))
                    return site;
            return null;
        }

        /// <summary>allow or block when the profile's URL list names the host or a parent domain of it, else null.</summary>
        private static string UrlAction(Profile profile, string host) => profile.urls.Where(u => host == HostOf((string)u["url"]) || host.EndsWith("." + HostOf((string)u["url"])))
            .Select(u => (string)u["action"]).FirstOrDefault();

        /// <summary>Result: 300 unknown profile, 121 URL blocked by the profile, 0 allowed by it, 111 category blocked, else 0.</summary>
        private object Categorize(Call c)
        {
            var profile = State.profiles.FirstOrDefault(p => p.uuid == c.Request.Headers["UserId"]);
            var host = HostOf(c.Request.Headers["Request"]);
            var site = Site(host);
            if (site != null)
            {
                c.Response.AddHeader("category-group-id", site.category_group_id.ToString());
                c.Response.AddHeader("category-group-name", site.category_group_name);
                c.Response.AddHeader("subcategory-id", site.subcategory_id.ToString());
            }
            var action = profile == null ? null : UrlAction(profile, host);
            var categoryBlocked = site != null && profile != null && profile.categories_list.Any(k => (int)k["category_id"] == site.category_group_id && (bool)k["is_blocked"]);
            c.Response.AddHeader("Result", profile == null ? "300" : action == "block" ? "121" : action == "allow" ? "0" : categoryBlocked ? "111" : "0");
            return null;
        }

        private object AddProfile(Call c)
        {
            var profile = new Profile
            {
                name = (string)c.Body["profile_name"], avatar_id = (string)c.Body["avatar_id"],
                avatar_url = (string)State.avatars.FirstOrDefault(a => (string)a["avatar_id"] == (string)c.Body["avatar_id"])?["avatar_url"],
                device_usage_time = c.Body["device_usage_time"] as JArray ?? new JArray(), internet_usage_time = c.Body["internet_usage_time"] as JArray ?? new JArray()
            };
            State.profiles.Add(profile);
            return new { profile_uuid = profile.uuid };
        }

        /// <summary>The stored usage periods, as the parallel lists ScreenTime reads.</summary>
        private object ScreenTime(Call c)
        {
            var p = Profile(c.P[0]);
            List<string> Column(JArray periods, string field) => periods.Select(x => (string)x[field]).ToList();
            return new
            {
                success = true, kid_id = p.uuid,
                internet_start_time = Column(p.internet_usage_time, "start_time"), internet_end_time = Column(p.internet_usage_time, "end_time"), internet_duration = Column(p.internet_usage_time, "duration"),
                device_start_time = Column(p.device_usage_time, "start_time"), device_end_time = Column(p.device_usage_time, "end_time"), device_duration = Column(p.device_usage_time, "duration")
            };
        }

        /// <summary>Accepting a URL request allows the URL; accepting an application request enables the application.</summary>
        private object Decide(Call c)
        {
            var accept = (bool)c.Body["accept"];
            foreach (var p in State.profiles)
            {
                var app = p.application_requests.FirstOrDefault(r => (string)r["request_id"] == c.P[0]);
                var url = p.url_requests.FirstOrDefault(r => (string)r["request_id"] == c.P[0]);
                if (app == null && url == null)
                    continue;
                p.application_requests.Remove(app);
                p.url_requests.Remove(url);
                if (accept && url != null)
                    Upsert(p.urls, "url", new JObject { ["url"] = url["url"], ["action"] = "allow" });
                if (accept && app != null)
                    Upsert(p.applications, "shop_id", new JObject { ["disabled"] = false, ["shop_id"] = app["app_id"], ["app_name"] = app["app_name"], ["platform"] = "windows", ["time_limit"] = false });
                return Done(State.decisions[c.P[0]] = accept);
            }
            throw new KeyNotFoundException();
        }

        /// <summary>The chat client of a profile (kid_id), a sub-user (subuser_id) or the signed-in account, made on first use.</summary>
        private object Client(Call c)
        {
            var owner = c.Request.QueryString["kid_id"] ?? c.Request.QueryString["subuser_id"] ?? c.Account.login;
            var client = State.clients.FirstOrDefault(k => k.owner == owner);
            if (client == null)
                State.clients.Add(client = new ChatClient { owner = owner, client_alias = State.profiles.FirstOrDefault(p => p.uuid == owner)?.name ?? owner });
            return client;
        }

        /// <summary>The client's conversations; each key is encrypted with the encrypt key and IV (AES-CBC, PKCS7, base64).</summary>
        private object Conversations(Call c) => new
        {
            conversations = State.conversations.Where(v => v.client_ids.Contains(c.P[0])).Select(v => new
            {
                v.conversation_id,
                conversation_key = Aes(State.encrypt_key, State.encrypt_iv, v.conversation_key, PaddingMode.PKCS7),
                conversation_client = State.clients.FirstOrDefault(k => k.client_id == v.client_ids.FirstOrDefault(id => id != c.P[0])),
                conversation_unviewied_messages = v.messages.Count(m => (string)m["sender_client_id"] != c.P[0] && (int)m["message_state"] != 1),
                conversation_last_message = v.messages.LastOrDefault()
            })
        };

        /// <summary>Page n (from 1) of 20 messages, newest first.</summary>
        private object Page(Call c)
        {
            var all = Enumerable.Reverse(Conversation(c.P[1]).messages).ToList();
            var page = int.Parse(c.P[2]);
            return new { is_more = all.Count > page * 20, total_messages = all.Count, messages = all.Skip((page - 1) * 20).Take(20) };
        }
    }
}
