/*
 * Runs the client side of a request/response channel over TCP with TLS to a server on this
 * machine's IPv4 address, port 8089. A single instance is created on first use and connects with
 * the server.pfx certificate. Every public call then becomes one blocking text request on that
 * shared _client: CreateSignalTypeWithBody forms "Name|json" (or a bare name when there is no
 * argument), Send waits for the UTF-8 reply, and the caller parses it with bool.TryParse or
 * Newtonsoft deserialization. Start runs only from the constructor, so if connecting fails there,
 * every later call yields false or null. The async methods only move the blocking Send onto the
 * thread pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BackgroundService.Ssl;
using Logger;
using RemoteServer.Core.Model;
using Repository.Model;
using SystemInformation;
using WatsonTcp;
using Path = System.IO.Path;

namespace BackgroundService
{
    public class SignalSender
    {
        /// <summary>
        /// Set once by the static constructor, so the first access to Instance runs the whole
        /// connect sequence and can block that thread for several seconds.
        /// </summary>
        public static SignalSender Instance { get; }
        /// <summary>
        /// Null if the certificate check fails or every client construction throws. Otherwise it
        /// holds the last client built in Start, which may be unconnected if Connect threw on every
        /// attempt.
        /// </summary>
        private WatsonTcpClient _client;

        static SignalSender()
        {
            Instance = new SignalSender();
        }

        private SignalSender()
        {
            // The certificate is later opened by the relative name "server.pfx", so the working
            // directory is pinned to the application base directory before anything is resolved.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The check uses the executing assembly's folder, while WatsonTcpClient reads
            // "server.pfx" relative to the current directory. Both point to the same file only
            // when these two folders are the same.
            if (FileChecker.CheckExistsAndWaitForFile(folderPath + "\\server.pfx"))
            {
                Start();
                return;
            }
            // On this path Start is never called, _client stays null, and every request falls
            // through to the empty-string result in Send.
            Logger.Log.Instance.Fatal("Cannot read cert " + folderPath + "\\server.pfx");   
        }

        private void Start()
        {
            // Makes at most 10 attempts. A successful Connect breaks out at once. A failed attempt
            // sleeps 500 ms before logging, so a full failure costs at least about 5 seconds plus
            // the time spent in Connect.
            for(int i=0;i<10;i++)
            {
                try
                {
                    // Set again on every attempt, because other code may have changed the
                    // process-wide current directory since the constructor ran.
                    Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    // GetLocalIpAddress throws when the host has no IPv4 address, which this catch
                    // block counts as a failed attempt. The certificate password is read as plain
                    // text from CertGenerator.SecureString through NetworkCredential.Password.
                    _client = new WatsonTcpClient(Utils.GetLocalIpAddress(), 8089, "server.pfx",
                        new NetworkCredential(String.Empty, CertGenerator.SecureString).Password);
                    _client.Settings.AcceptInvalidCertificates = true;
                    _client.Settings.MutuallyAuthenticate = true;
                    // Each attempt builds a new client, so these handlers are attached once per
                    // client object and are not stacked on one instance.
                    _client.Events.ServerConnected += ServerConnected;
                    _client.Events.ServerDisconnected += ServerDisconnected;
                    _client.Events.MessageReceived += MessageReceived;
                    // Any synchronous request started by the server gets the same fixed reply from
                    // SyncRequestReceived.
                    _client.Callbacks.SyncRequestReceived = SyncRequestReceived;
                    _client.Connect();
                    break;
                }
                catch (Exception exception)
                {
                    Thread.Sleep(500);
                    Logger.Log.Instance.Fatal(exception.Message);
                }
            }
        }

        static void MessageReceived(object sender, MessageReceivedEventArgs args)
        {
            // Only logs unsolicited messages from the server. Replies to SendAndWait come back as
            // the return value of that call, not through this event.
            Logger.Log.Instance.Debug("Message from " + args.IpPort + ": " + Encoding.UTF8.GetString(args.Data) + "");
        }

        static void ServerConnected(object sender, EventArgs args)
        {
            Log.Instance.Info("Server " + args + " connected");
        }
        static void ServerDisconnected(object sender, EventArgs args)
        {
            Log.Instance.Info("Server " + args + " disconnected");
        }

        /// <summary>
        /// Answers every server-initiated synchronous request with the same text and ignores its
        /// content.
        /// </summary>
        static SyncResponse SyncRequestReceived(SyncRequest req)
        {
            return new SyncResponse(req, "Sync request");
        }

        /// <summary>
        /// Returns the raw reply text, or an empty string when there is no connected client or the
        /// 120000 ms (two-minute) wait times out. Any other exception goes back to the caller. An
        /// empty result turns into false through bool.TryParse, and into null for reference types
        /// through Newtonsoft deserialization.
        /// </summary>
        private string Send(string data)
        {
            try
            {
                if (_client != null && _client.Connected)
                {
                    // Blocks the calling thread until the reply arrives or the timeout ends. This
                    // is why most public methods wrap the call in Task.Run.
                    var ret = _client.SendAndWait(120000, data, null);
                    return Encoding.UTF8.GetString(ret.Data);
                }
            }
            catch (TimeoutException exception)
            {
                Log.Instance.Info(exception.Message);
            }
            return String.Empty;
        }
        /// <summary>
        /// The server must answer with text bool.TryParse accepts, such as "True" or "true". Any
        /// other reply, an empty one included, leaves isExists false.
        /// </summary>
        public async Task<bool> VerifyLogin(string email)
        {
            var isExists = false;
            await Task.Run(() =>
            {
                // A string body is serialized as a JSON string, so the email a@b goes out as
                // VerifyLogin|"a@b".
                bool.TryParse(Send(CreateSignalTypeWithBody("VerifyLogin", email)), out isExists);
            });
            return isExists;
        }
        public async Task<bool> RegisterUser(UserRegister userRegister)
        {
            var isExists = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("RegisterUser", userRegister)), out isExists);
            });
            return isExists;
        }
        public async Task<bool> ForgotPassword(Login login)
        {
            var sentWithoutErrors = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("ForgotPassword", login)), out sentWithoutErrors);
            });
            return sentWithoutErrors;
        }
        /// <summary>
        /// Returns null when the reply is empty, for example on timeout or with no connection.
        /// </summary>
        public async Task<Pin> GetPin()
        {
            Pin response = null;
            await Task.Run(() =>
            {
                // With an empty string as the argument, the request text is GetPin|"" and not a
                // bare GetPin.
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Pin>(Send(CreateSignalTypeWithBody("GetPin", String.Empty)));
            });
            return response;
        }
        public async Task<bool> ForgotPin()
        {
            var sentWithoutErrors = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("ForgotPin", String.Empty)), out sentWithoutErrors);
            });
            return sentWithoutErrors;
        }
        public async Task<SchoolKid> GetKidToken(string schoolExternalId)
        {
            SchoolKid response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<SchoolKid>(Send(CreateSignalTypeWithBody("GetKidToken", schoolExternalId)));
            });
            return response;
        }
        /// <summary>
        /// Synchronous, so the calling thread can block for the full two-minute timeout. A false
        /// argument is sent as GetUser|false.
        /// </summary>
        public User GetUser(bool atSchool)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<User>(Send(CreateSignalTypeWithBody("GetUser", atSchool)));
        }
        /// <summary>
        /// Sends the bare name with no "|" separator. The receiver has to accept both forms.
        /// </summary>
        public Lang GetLang()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Lang>(Send("GetLang"));
        }
        public async Task<bool> AddLang(string langToAdd)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("AddLang", langToAdd)), out response);
            });
            return response;
        }
        public async Task<bool> UpdateLang(Lang langToUpdate)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("UpdateLang", langToUpdate)), out response);
            });
            return response;
        }
        public async Task<bool> Authenticate(SignInUser signInUser)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("Authenticate", signInUser)), out response);
            });
            return response;
        }
        public async Task<bool> InitOrRefreshCatSettings()
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send("InitOrRefreshCatSettings"), out response);
            });
            return response;
        }
        public async Task<bool> DeleteAllUsersAndLocalUsers()
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send("DeleteAllUsersAndLocalUsers"), out response);
            });
            return response;
        }
        public async Task<bool> RemoveChildFromThisDevice(string deviceUuid)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("RemoveChildFromThisDevice", deviceUuid)), out response);
            });
            return response;
        }
        public async Task<Childs> GetChildren()
        {
            Childs response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Childs>(Send("GetChildren"));
            });
            return response;
        }
        public async Task<Avatars> GetAvatars()
        {
            Avatars response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Avatars>(Send("GetAvatars"));
            });
            return response;
        }
        public async Task<bool> SetConfigKeys()
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send("SetConfigKeys"), out response);
            });
            return response;
        }
        public async Task<ConfigKeys> GetConfigKeys()
        {
            ConfigKeys response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigKeys>(Send("GetConfigKeys"));
            });
            return response;
        }
        /// <summary>
        /// The starting empty list is always overwritten, so an empty reply still makes this method
        /// return null, not an empty list.
        /// </summary>
        public async Task<List<LocalAccount>> GetLocalAccounts()
        {
            var response = new List<LocalAccount>();
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LocalAccount>>(Send("GetLocalAccounts"));
            });
            return response;
        }

        public List<LocalUser> GetCurrentChildren(string childUuid)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<LocalUser>>(Send(CreateSignalTypeWithBody("GetCurrentChildren", childUuid)));
        }
        public List<LocalUser> GetAllLocalUsers()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<LocalUser>>(Send("GetAllLocalUsers"));
        }
        public async Task<bool> SetChildToThisDevice(KidRequest kidRequest)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetChildToThisDevice", kidRequest)), out response);
            });
            return response;
        }
        /// <summary>
        /// A null id is serialized as the JSON literal null, giving DeleteLocalUser|null. Whether
        /// that is accepted depends on the receiver.
        /// </summary>
        public async Task<bool> DeleteLocalUser(int? id)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("DeleteLocalUser", id)), out response);
            });
            return response;
        }
        public async Task<bool> DeleteUser(int? id)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("DeleteUser", id)), out response);
            });
            return response;
        }
        public async Task<bool> SetToken(string token)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetToken", token)), out response);
            });
            return response;
        }
        public Filter GetFilter()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Filter>(Send("GetFilter"));
        }
        public SafeSearch GetSafeSearch()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SafeSearch>(Send("GetSafeSearch"));
        }
        public async Task<bool> AddFilter(bool isEnable)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("AddFilter", isEnable)), out response);
            });
            return response;
        }
        public async Task<bool> AddSafeSearch(bool isEnable)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("AddSafeSearch", isEnable)), out response);
            });
            return response;
        }
        public async Task<bool> UpdateFilter(Filter filter)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("UpdateFilter", filter)), out response);
            });
            return response;
        }
        public async Task<bool> UpdateSafeSearch(SafeSearch safeSearch)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("UpdateSafeSearch", safeSearch)), out response);
            });
            return response;
        }
        /// <summary>
        /// Newtonsoft serializes Tuple as an object with Item1 and Item2 properties, so the body
        /// has the form {"Item1":...,"Item2":...}.
        /// </summary>
        public async Task<bool> ChangePassword(Tuple<string, string> passwords)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("ChangePassword", passwords)), out response);
            });
            return response;
        }
        public async Task<CategoriesList> GetCategories(string childUuid)
        {
            CategoriesList response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<CategoriesList>(Send(CreateSignalTypeWithBody("GetCategories", childUuid)));
            });
            return response;
        }
        public async Task<Urls> GetBlackWhiteList(string childUuid)
        {
            Urls response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Urls>(Send(CreateSignalTypeWithBody("GetBlackWhiteList", childUuid)));
            });
            return response;
        }
        public async Task<bool> SetCategories(Tuple<string, CategoriesList> childAndCategories)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetCategories", childAndCategories)), out response);
            });
            return response;
        }
        public async Task<bool> SetBlackWhiteList(Tuple<string, UrlItem> childAndUrlItem)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetBlackWhiteList", childAndUrlItem)), out response);
            });
            return response;
        }
        public async Task<bool> DeleteBlackWhiteUrl(Tuple<string, string> childAndUrlItem)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("DeleteBlackWhiteUrl", childAndUrlItem)), out response);
            });
            return response;
        }
        /// <summary>
        /// The reply must be a JSON string literal. A reply of "x" in quotes yields x, while
        /// unquoted text makes Newtonsoft throw inside the task, which the await then rethrows.
        /// </summary>
        public async Task<string> VerifyWebsite(Tuple<string, string> childAndUrlItem)
        {
            string response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(Send(CreateSignalTypeWithBody("VerifyWebsite", childAndUrlItem)));
            });
            return response;
        }
        public async Task<Applications> GetApplications(string childUuid)
        {
            Applications response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Applications>(Send(CreateSignalTypeWithBody("GetApplications", childUuid)));
            });
            return response;
        }
        public async Task<bool> UpdateApplication(Tuple<string, Application> childUuidAndApplication)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("UpdateApplication", childUuidAndApplication)), out response);
            });
            return response;
        }
        public async Task<bool> SetApplication(Tuple<string, ApplicationAdd> childUuidAndApplication)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetApplication", childUuidAndApplication)), out response);
            });
            return response;
        }
        public async Task<bool> InitProxy()
        {
            var response = false;
            await Task.Run(() =>
            {
               bool.TryParse(Send("InitProxy"), out response);
            });
            return response;
        }
        /// <summary>
        /// The synchronous methods from here on call Send directly on the caller's thread, with the
        /// same empty-reply-means-false rule.
        /// </summary>
        public bool IsDeviceAtSchool()
        {
            bool.TryParse(Send("IsDeviceAtSchool"), out var response);
            return response;
        }
        public async Task<School> ChangedSchool()
        {
            School response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<School>(Send("ChangedSchool"));
            });
            return response;
        }
        public bool AddLocalUser(LocalUser localUser)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("AddLocalUser", localUser)), out var response);
            return response;
        }
        public bool UpdateLocalUser(LocalUser localUser)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("UpdateLocalUser", localUser)), out var response);
            return response;
        }
        public bool AddUser(User user)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("AddUser", user)), out var response);
            return response;
        }
        public bool AddDeviceAtSchoolStatus(DeviceAtSchoolStatus deviceAtSchool)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("AddDeviceAtSchoolStatus", deviceAtSchool)), out var response);
            return response;
        }
        /// <summary>
        /// The signal sent is "EnabledFilter", not the method name. The receiver sees only this
        /// string.
        /// </summary>
        public bool EnableFilter(bool isEnable)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("EnabledFilter", isEnable)), out var response);
            return response;
        }
        /// <summary>
        /// The signal sent is "EnabledSafeSearch", which differs from the method name.
        /// </summary>
        public bool EnableSafeSearch(bool isEnable)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("EnabledSafeSearch", isEnable)), out var response);
            return response;
        }
        public bool DeleteAllDeviceAtSchoolStatus()
        {
            bool.TryParse(Send("DeleteAllDeviceAtSchoolStatus"), out var response);
            return response;
        }
        public async Task<bool> DeleteSchoolKidToken()
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send("DeleteSchoolKidToken"), out response);
            });
            return response;
        }
        /// <summary>
        /// The element names of value tuples are not serialized, so the body carries Item1, Item2
        /// and Item3 in declaration order, and the receiver must read them by position.
        /// </summary>
        public async Task<Messages> GetCurrentConversation((string clientId, string conversationId, uint page) tuple)
        {
            Messages response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Messages>(Send(CreateSignalTypeWithBody("GetCurrentConversation", tuple)));
            });
            return response;
        }
        public async Task<bool> ChangeMessageState((string clientId, string conversationId, string messageId) tuple)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("ChangeMessageState", tuple)), out response);
            });
            return response;
        }
        public async Task<Conversations> GetConversation(string clientId)
        {
            Conversations response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Conversations>(Send(CreateSignalTypeWithBody("GetConversation", clientId)));
            });
            return response;
        }
        public async Task<bool> NewMessage((string clientId, string conversationId, string message) tuple)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("NewMessage", tuple)), out response);
            });
            return response;
        }
        public async Task<Client> GetClient((string childUuid, bool isSubUser) tuple)
        {
            Client response = null;
            await Task.Run(() =>
            {
                response = Newtonsoft.Json.JsonConvert.DeserializeObject<Client>(Send(CreateSignalTypeWithBody("GetClient", tuple)));
            });
            return response;
        }
        public async Task<bool> AddNewProfile(AddNewProfile addNewProfile)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("AddNewProfile", addNewProfile)), out response);
            });
            return response;
        }
        /// <summary>
        /// Same request pattern, but it returns the Task.Run result directly instead of going
        /// through a captured local.
        /// </summary>
        public async Task<TokenJWT> SocialMediaAuth(SocialMediaProvider socialMediaProvider)
        {
            return await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<TokenJWT>(Send(CreateSignalTypeWithBody("SocialMediaAuth", socialMediaProvider))));

        }
        public async Task<Request> GetRequests(string profileUuid)
        {
            return await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<Request>(Send(CreateSignalTypeWithBody("GetRequests", profileUuid))));

        }
        /// <summary>
        /// Sent as "SetRequests", plural, so the method name and the signal name differ.
        /// </summary>
        public async Task<bool> SetRequest((string requestUuid, bool accept) tuple)
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send(CreateSignalTypeWithBody("SetRequests", tuple)), out response);
            });
            return response;
        }
        /// <summary>
        /// The signal sent is the bare name "RefreshApp".
        /// </summary>
        public async Task<bool> RefreshBlockedAllowsApps()
        {
            var response = false;
            await Task.Run(() =>
            {
                bool.TryParse(Send("RefreshApp"), out response);
            });
            return response;
        }
        public bool SetCurrentUserSid(string sid)
        {
            bool.TryParse(Send(CreateSignalTypeWithBody("SetCurrentUserSid", sid)), out var response);
            return response;
        }
        /// <summary>
        /// The null-conditional returns null when the reply is empty or deserializes to null,
        /// instead of throwing.
        /// </summary>
        public string GetCurrentUserSid()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CurrentUser>(Send("GetCurrentUserSid"))?.Sid;
        }

        /// <summary>
        /// Reports only the client's connection flag and sends nothing. A server that is connected
        /// but not responding still counts as alive here.
        /// </summary>
        public bool IsServerAlive()
        {
            return _client != null && _client.Connected;
        }
        /// <summary>
        /// Joins the name and the JSON body with a single "|". A body that itself contains "|" (for
        /// example inside a string) is not escaped, so the receiver must split on the first
        /// separator only. Example: ("AddFilter", true) gives AddFilter|true.
        /// </summary>
        private static string CreateSignalTypeWithBody<T>(string signalType, T objectToSerialize)
        {
            return signalType + "|" + Newtonsoft.Json.JsonConvert.SerializeObject(objectToSerialize);
        }
    }
}
