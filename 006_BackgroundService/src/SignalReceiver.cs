/*
 * Runs a local TLS TCP server that answers synchronous requests from a client process, each a
 * UTF-8 text of the form "signal|json". Each request is split into a header and a body, and the
 * header is dispatched through one large switch to the remote API client, the local AppContext
 * store or the network filter components. Start must be called first: it loads config keys
 * (blocking), then on a background task creates and stores a certificate and starts the WatsonTcp
 * server on the local IP at port 8089, retrying up to ten times. Most answers are a JSON string or
 * "True"/"False" from bool.ToString(). The API client sits in a static field that Action reads, so
 * Action depends on Start having set it.
 */
using Newtonsoft.Json;
using Repository;
using Repository.Model;
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using RemoteServer;
using SystemInformation;
using System.Threading;
using BackgroundService.Ssl;
using System.Security;
using Device = SystemInformation.Device;
using AppContext = Repository.AppContext;
using Filter = Repository.Model.Filter;
using SafeSearch = Repository.Model.SafeSearch;
using RemoteServer.Core;
using RemoteServer.Core.Model;
using System.Security.Principal;
using System.Collections.Generic;
using NetworkFilter;
using WatsonTcp;
using System.Globalization;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace BackgroundService
{
    /// <summary>
    /// Singleton: the static constructor builds the only instance, and the private constructor
    /// keeps any other code from creating a second one.
    /// </summary>
    public class SignalReceiver
    {
        /// <summary>
        /// Assigned in Start and read by most cases in Action, which would throw
        /// NullReferenceException if reached before Start; a few cases call ApiClient.Instance
        /// directly instead.
        /// </summary>
        static RemoteServer.Core.ApiClient _apiClient;
        /// <summary>
        /// Stays null until an attempt in Start's background task gets as far as constructing the
        /// server; Stop tolerates the null through the null-conditional call.
        /// </summary>
        WatsonTcpServer _server;
        /// <summary>
        /// Runs once, before Instance or any other static member is first used.
        /// </summary>
        static SignalReceiver()
        {
            Instance = new SignalReceiver();
        }

        public static SignalReceiver Instance { get; }

        SignalReceiver()
        {
        }
        /// <summary>
        /// Returns once the config keys are loaded, before the server is listening, because the
        /// server is started on a separate task; callers cannot assume connections are accepted
        /// when this returns.
        /// </summary>
        public void Start()
        {
            _apiClient = RemoteServer.Core.ApiClient.Instance;
            // Blocks until the config keys are set; if the call fails, its exception is thrown out
            // of Start wrapped in an AggregateException, and no server task is started.
            _apiClient.SetConfigKeys().Wait();
            Task.Run(() =>
            {
                // Up to ten attempts: a successful pass reaches the break, a failed one logs and
                // continues; if all ten fail the task ends with no running server and only log
                // entries to show for it.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        // Points the working directory at the application folder so the relative
                        // file names "server.pfx" and "server.cer" resolve there rather than
                        // wherever the process was launched from.
                        System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        CertGenerator cert = new CertGenerator();
                        // Creates a certificate for the given name, adds it to the Root store and
                        // returns the value that the server below uses as its certificate file.
                        var file = cert.CreateAndAddToStore(StoreName.Root, "nasklocal", "server.pfx", "server.cer", X509KeyStorageFlags.Exportable);

                        // NetworkCredential is used to turn the SecureString password into a plain
                        // string, which the WatsonTcp constructor needs.
                        _server = new WatsonTcpServer(Utils.GetLocalIpAddress(), 8089, file, new NetworkCredential(string.Empty, CertGenerator.SecureString).Password);
                        _server.Settings.AcceptInvalidCertificates = true;
                        // Requires connecting clients to present a certificate of their own during
                        // the TLS handshake.
                        _server.Settings.MutuallyAuthenticate = true;
                        // Handlers are attached before Start so no connection or request arriving
                        // right after startup is missed.
                        _server.Events.ClientConnected += ClientConnected;
                        _server.Events.ClientDisconnected += ClientDisconnected;
                        _server.Events.MessageReceived += MessageReceived;
                        // The sync-request callback is where all work happens; the async
                        // MessageReceived handler does nothing.
                        _server.Callbacks.SyncRequestReceived = SyncRequestReceived;
                        _server.Start();
                    }
                    catch (Exception exception)
                    {
                        // Waits half a second before logging and going on to the next attempt.
                        Thread.Sleep(500);
                        Logger.Log.Instance.Fatal(exception.Message);
                        Logger.Log.Instance.Fatal(exception.StackTrace);
                        continue;
                    }
                    // Reached only when every step above completed without an exception.
                    break;
                }
            });
        }

        /// <summary>
        /// Logs the client's ip:port on connect; no per-client state is kept.
        /// </summary>
        private static void ClientConnected(object sender, ConnectionEventArgs args)
        {
            Logger.Log.Instance.Info("Client connected: " + args.IpPort);
        }

        /// <summary>
        /// Logs the ip:port and the disconnect reason; nothing else is cleaned up.
        /// </summary>
        private static void ClientDisconnected(object sender, DisconnectionEventArgs args)
        {
            Logger.Log.Instance.Info("Client disconnected: " + args.IpPort + ": " + args.Reason.ToString());
        }

        /// <summary>
        /// Asynchronous messages are accepted and ignored; only synchronous requests receive an
        /// answer.
        /// </summary>
        private static void MessageReceived(object sender, MessageReceivedEventArgs args)
        {
        }

        /// <summary>
        /// Decodes the bytes as UTF-8, splits them, and blocks on Action until it completes. For
        /// example, "GetUser|true" gives header "GetUser" and body "true". An exception thrown
        /// inside Action comes out of .Result as an AggregateException. Holding the result as
        /// dynamic makes the SyncResponse constructor overload be chosen at run time from the
        /// actual type of the value.
        /// </summary>
        static SyncResponse SyncRequestReceived(SyncRequest req)
        {
            var request = Encoding.UTF8.GetString(req.Data);
            var header = Instance.GetSignalHeader(request);
            var body = Instance.GetSignalBody(request);
            dynamic action = Instance.Action(header, body).Result;
            return new SyncResponse(req, action);
        }

        /// <summary>
        /// Does nothing when no server was ever created; a failure while stopping is logged rather
        /// than thrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                _server?.Stop();
            }
            catch (Exception e)
            {
                Logger.Log.Instance.Fatal(e.Message);
            }
        }


        /// <summary>
        /// Returns the text before the first '|', or the whole request when there is none;
        /// "SetToken|\"abc\"" gives "SetToken" and "GetLang" gives "GetLang".
        /// </summary>
        public string GetSignalHeader(string request)
        {
            if (request.Contains('|'))
            {
                return request.Substring(0, request.IndexOf('|'));
            }
            else
            {
                return request;
            }
        }

        /// <summary>
        /// Returns everything after the first '|', later '|' characters included. For "A|b|c" the
        /// index is 1 and the length is 5 - 1 - 1 = 3, giving "b|c". Without a '|' the body is
        /// empty.
        /// </summary>
        public string GetSignalBody(string request)
        {
            if (request.Contains('|'))
            {
                return request.Substring(request.IndexOf('|') + 1, (request.Length - request.IndexOf('|')) - 1);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Matches the header exactly and case-sensitively; each case deserializes the body into
        /// its own type. Results are "True"/"False", a JSON string, null in some failure cases, or
        /// string.Empty for VerifyWebsite; an unknown signal falls through to a plain object.
        /// </summary>
        public async Task<object> Action(string signal, string data)
        {
            switch (signal)
            {
                case "VerifyLogin":
                    // The body is a JSON string literal, so the client sends the value in quotes,
                    // e.g. "\"value\"", not bare text.
                    string body = JsonConvert.DeserializeObject<string>(data);
                    var res = await _apiClient.VerifyLogin(body);
                    return res.ToString();

                case "RegisterUser":
                    UserRegister user = JsonConvert.DeserializeObject<UserRegister>(data);
                    var reg = await _apiClient.Register(user);
                    return reg.ToString();

                case "ForgotPassword":
                    Login userLogin = JsonConvert.DeserializeObject<Login>(data);
                    var status = await _apiClient.ForgotPassword(userLogin);
                    // "False" both when no response came back and when the status was anything
                    // other than 200.
                    return (status != null && status.StatusCode == HttpStatusCode.OK).ToString();

                // Reads the pin hash from the server and caches it locally. Any exception, from
                // the network or a missing Data, falls back to the cached pin, which serializes to
                // "null" when nothing is stored.
                case "GetPin":
                    try
                    {
                        var pinData = await _apiClient.GetDevicePin();
                        var pinValue = pinData.Data.pin_hash;

                        if (!string.IsNullOrEmpty(pinValue))
                        {
                            // Keeps a single pin record: an existing one is overwritten by reusing
                            // its Id, otherwise a first one is added.
                            var currentPinValue = AppContext.Instance.FirstOrDefault<Pin>(AppContext.Pin);
                            if (currentPinValue != null)
                            {
                                AppContext.Instance.Update(new Pin(pinValue, "SHA256", pinValue.Length) { Id = currentPinValue.Id }, AppContext.Pin);
                            }
                            else
                            {
                                AppContext.Instance.Add(new Pin(pinValue, "SHA256", pinValue.Length), AppContext.Pin);
                            }
                        }
                        // A null pin_hash makes pinValue.Length throw, so control moves to the
                        // catch and the cached pin is returned instead.
                        return JsonConvert.SerializeObject(new Pin(pinData.Data.pin_hash, "SHA256", pinValue.Length));
                    }
                    catch (Exception e)
                    {
                        //offline pin
                        Logger.Log.Instance.Debug(e.Message);
                        return JsonConvert.SerializeObject(AppContext.Instance.FirstOrDefault<Pin>(AppContext.Pin));
                    }

                case "ForgotPin":
                    var pinStatus = await _apiClient.ForgotPin();
                    return (pinStatus != null && pinStatus.StatusCode == HttpStatusCode.OK).ToString();

                // Needs a SID stored by SetCurrentUserSid, from which the device uuid is derived;
                // null is returned when no SID is stored or the server does not answer 200.
                case "GetKidToken":
                    string schoolExternalId = JsonConvert.DeserializeObject<string>(data);
                    var sid = AppContext.Instance.FirstOrDefault<CurrentUser>(AppContext.CurrentSid)?.Sid;
                    if (string.IsNullOrEmpty(sid)) return null;
                    var tokenResult = _apiClient.GetSchoolKidToken(Device.GetDeviceUuid(sid).ToString(), schoolExternalId);
                    if (tokenResult.Result.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.SerializeObject(tokenResult.Result?.Data);
                    }

                    return null;

                // Returns the first stored user whose IsAtSchool equals the requested flag, or
                // "null" when none match.
                case "GetUser":
                    bool atSchool = JsonConvert.DeserializeObject<bool>(data);
                    var currentUser = AppContext.Instance.FindAll<User>(AppContext.Users)
                        .FirstOrDefault(s => s.IsAtSchool == atSchool);

                    return JsonConvert.SerializeObject(currentUser);

                // Besides returning the stored language, sets the static ApiClient.Lang to its
                // two-letter code, so "en-US" becomes "en"; an unknown culture name makes the
                // CultureInfo constructor throw.
                case "GetLang":
                    var lang = AppContext.Instance.FindAll<Lang>(AppContext.Lang).FirstOrDefault();
                    if (lang != null)
                        ApiClient.Lang = new CultureInfo(lang.SelectedLanguage).TwoLetterISOLanguageName;
                    return JsonConvert.SerializeObject(lang);

                // Adds a new record on every call, while GetLang reads only the first record
                // FindAll yields; UpdateLang changes an existing record instead.
                case "AddLang":
                    string selectedLanguage = JsonConvert.DeserializeObject<string>(data);
                    AppContext.Instance.Add(new Lang(selectedLanguage), AppContext.Lang);
                    return true.ToString();

                case "UpdateLang":
                    Lang langObj = JsonConvert.DeserializeObject<Lang>(data);
                    AppContext.Instance.Update(langObj, AppContext.Lang);
                    return true.ToString();

                // Success means a non-null response with status 200. On success the cached pin is
                // refreshed the same way as in GetPin, but a failure there is only logged and does
                // not change the answer.
                case "Authenticate":
                    SignInUser signInUser = JsonConvert.DeserializeObject<SignInUser>(data);
                    var authResponse = await _apiClient.Authenticate(signInUser?.Username, signInUser?.Password);
                    bool response = authResponse != null && authResponse.StatusCode == HttpStatusCode.OK;
                    if (response)
                    {
                        try
                        {
                            var pinD = await _apiClient.GetDevicePin();
                            var pinV = pinD.Data.pin_hash;
                            if (!string.IsNullOrEmpty(pinV))
                            {
                                var currentPin = AppContext.Instance.FirstOrDefault<Pin>(AppContext.Pin);
                                if (currentPin != null)
                                {
                                    AppContext.Instance.Update(new Pin(pinV, "SHA256", pinV.Length) { Id = currentPin.Id }, AppContext.Pin);
                                }
                                else
                                {
                                    AppContext.Instance.Add(new Pin(pinV, "SHA256", pinV.Length), AppContext.Pin);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log.Instance.Debug(e.Message);
                        }
                    }

                    return response.ToString();

                // Blocks on the settings refresh; any exception is logged and reported as "False".
                case "InitOrRefreshCatSettings": //init
                    bool status1;
                    try
                    {
                        status1 = NetworkFilter.CatClient.Instance.InitOrRefreshSettings().Result;
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Instance.Fatal(e.Message);
                        status1 = false;
                    }
                    return status1.ToString();

                // Clears users, local users and the pin; each deletion runs on a thread-pool task
                // and is awaited before the next starts, so they run one after another.
                case "DeleteAllUsersAndLocalUsers":
                    await Task.Run(() => { AppContext.Instance.DeleteAll<User>(AppContext.Users); });
                    await Task.Run(() => { AppContext.Instance.DeleteAll<LocalUser>(AppContext.LocalUsers); });
                    await Task.Run(() => { AppContext.Instance.DeleteAll<Pin>(AppContext.Pin); });
                    return true.ToString();

                case "RemoveChildFromThisDevice":
                    bool removed = await _apiClient.RemoveChildFromThisDevice(data);
                    return removed.ToString();

                case "GetChildren":
                    // A Childs object with both flags false and an empty list, sent when there is
                    // no data, success is false or childs is null, so the client always gets an
                    // object it can parse.
                    string errorReturn = JsonConvert.SerializeObject(new Childs(false, false, new List<Child>()));
                    var children = await _apiClient.GetChildren();
                    if (children?.Data == null)
                        return errorReturn;

                    if (children.Data.success && children.Data.childs != null)
                    {
                        return JsonConvert.SerializeObject(children.Data);
                    }

                    return errorReturn;

                case "GetAvatars":
                    var avatars = await _apiClient.GetAvatars();
                    return avatars?.Data == null ? null : JsonConvert.SerializeObject(avatars.Data);

                // Loads the config keys again, just as Start does, blocking until done.
                case "SetConfigKeys":
                    _apiClient.SetConfigKeys().Wait();
                    return true.ToString();

                case "GetConfigKeys":
                    var configKeys = await _apiClient.GetConfig();
                    return configKeys == null ? null : JsonConvert.SerializeObject(configKeys);

                // Filters stored local users by ChildUuid; an empty JSON list is returned when
                // nothing is stored or nothing matches.
                case "GetCurrentChildren":
                    string childUuid = JsonConvert.DeserializeObject<string>(data);
                    var localUsers = AppContext.Instance.FindAll<LocalUser>(AppContext.LocalUsers);
                    if (localUsers == null || !localUsers.Any()) return JsonConvert.SerializeObject(new List<LocalUser>());
                    return JsonConvert.SerializeObject(localUsers.Where(s => s.ChildUuid == childUuid).ToList());

                case "GetLocalAccounts":
                    // Reads the machine's accounts through Helper rather than from the store.
                    return JsonConvert.SerializeObject(Helper.GetLocalAccounts());

                case "GetAllLocalUsers":
                    return JsonConvert.SerializeObject(AppContext.Instance.FindAll<LocalUser>(AppContext.LocalUsers));

                case "SetChildToThisDevice":
                    KidRequest kidRequest = JsonConvert.DeserializeObject<KidRequest>(data);
                    await _apiClient.SetChildToThisDevice(kidRequest);
                    return true.ToString();

                // The body is the integer Id of the record to delete.
                case "DeleteLocalUser":
                    int localUserId = JsonConvert.DeserializeObject<int>(data);
                    AppContext.Instance.Delete<LocalUser>(localUserId, AppContext.LocalUsers);
                    return true.ToString();

                case "DeleteUser":
                    int userId = JsonConvert.DeserializeObject<int>(data);
                    AppContext.Instance.Delete<User>(userId, AppContext.Users);
                    return true.ToString();

                case "GetFilter":
                    return JsonConvert.SerializeObject(AppContext.Instance.FindAll<Filter>(AppContext.Filter).FirstOrDefault());

                case "GetSafeSearch":
                    return JsonConvert.SerializeObject(AppContext.Instance.FindAll<SafeSearch>(AppContext.SafeSearch).FirstOrDefault());

                case "AddFilter":
                    // Stores a Filter record; the live filter is switched separately by
                    // EnabledFilter.
                    bool isEnabled = JsonConvert.DeserializeObject<bool>(data);
                    AppContext.Instance.Add(new Filter(isEnabled), AppContext.Filter);
                    return true.ToString();

                case "AddSafeSearch":
                    bool isEnabledSs = JsonConvert.DeserializeObject<bool>(data);
                    AppContext.Instance.Add(new SafeSearch(isEnabledSs), AppContext.SafeSearch);
                    return true.ToString();

                case "UpdateFilter":
                    var filter = JsonConvert.DeserializeObject<Filter>(data);
                    AppContext.Instance.Update(filter, AppContext.Filter);
                    return true.ToString();

                case "UpdateSafeSearch":
                    var safeSearch = JsonConvert.DeserializeObject<SafeSearch>(data);
                    AppContext.Instance.Update(safeSearch, AppContext.SafeSearch);
                    return true.ToString();

                // Tuple bodies are JSON objects with "Item1" and "Item2" keys; a body that
                // deserializes to null answers "False".
                case "ChangePassword":
                    var changePassword = JsonConvert.DeserializeObject<Tuple<string, string>>(data);
                    if (changePassword == null)
                        return false.ToString();
                    var prChange =
                        await _apiClient.ChangePassword(changePassword.Item1, changePassword.Item2, false);
                    return prChange.StatusCode == HttpStatusCode.OK ? true.ToString() : false.ToString();

                case "GetCategories":
                    string childUuidCategories = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetCategoriesList(childUuidCategories)
                        .Result.Data);

                case "GetBlackWhiteList":
                    string childUuidBlackWhiteList = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetBlackWhiteList(childUuidBlackWhiteList)
                        .Result.Data);

                // The body carries the child uuid in Item1 and the list in Item2; a null body
                // passes null for both.
                case "SetCategories":
                    var categories = JsonConvert.DeserializeObject<Tuple<string, CategoriesList>>(data);
                    return (_apiClient.SetCategoriesList(categories?.Item1, categories?.Item2).Result.StatusCode ==
                            HttpStatusCode.OK).ToString();

                case "SetBlackWhiteList":
                    var urlItemData = JsonConvert.DeserializeObject<Tuple<string, UrlItem>>(data);
                    return (_apiClient.SetBlackWhiteList(urlItemData?.Item1, urlItemData?.Item2)
                            .Result.StatusCode == HttpStatusCode.OK).ToString();

                case "DeleteBlackWhiteUrl":
                    var blackWhiteUrlData = JsonConvert.DeserializeObject<Tuple<string, string>>(data);
                    return (_apiClient.DeleteBlackWhiteUrl(blackWhiteUrlData?.Item1, blackWhiteUrlData?.Item2)
                            .Result.StatusCode == HttpStatusCode.OK).ToString();

                // Answers an empty string when the server does not return 200, otherwise the
                // serialized category only.
                case "VerifyWebsite":
                    Tuple<string, string> websiteVerificationData = JsonConvert.DeserializeObject<Tuple<string, string>>(data);
                    var websiteResponse = _apiClient.VerifyWebsite(websiteVerificationData?.Item1, websiteVerificationData?.Item2).Result;
                    if (websiteResponse.StatusCode != HttpStatusCode.OK) return string.Empty;
                    return JsonConvert.SerializeObject(websiteResponse.Data.category);

                case "GetApplications":
                    string childUuidApplications = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetApplications(childUuidApplications)
                        .Result.Data);

                case "UpdateApplication":
                    var updateApplicationData = JsonConvert.DeserializeObject<Tuple<string, Application>>(data);
                    return (_apiClient.UpdateApplication(updateApplicationData?.Item1, updateApplicationData?.Item2).Result.StatusCode ==
                            HttpStatusCode.OK).ToString();

                case "SetApplication":
                    var setApplicationData = JsonConvert.DeserializeObject<Tuple<string, ApplicationAdd>>(data);
                    return (_apiClient.SetApplication(setApplicationData?.Item1, setApplicationData?.Item2).Result.StatusCode ==
                            HttpStatusCode.OK).ToString();

                case "AddLocalUser":
                    var localUser = JsonConvert.DeserializeObject<LocalUser>(data);
                    AppContext.Instance.Add(localUser, AppContext.LocalUsers);
                    return true.ToString();

                case "UpdateLocalUser":
                    var localUserUpd = JsonConvert.DeserializeObject<LocalUser>(data);
                    AppContext.Instance.Update(localUserUpd, AppContext.LocalUsers);
                    return true.ToString();

                case "AddUser":
                    var newUser = JsonConvert.DeserializeObject<User>(data);
                    AppContext.Instance.Add(newUser, AppContext.Users);
                    return true.ToString();

                case "AddDeviceAtSchoolStatus":
                    var deviceAtSchool = JsonConvert.DeserializeObject<DeviceAtSchoolStatus>(data);
                    AppContext.Instance.Add(deviceAtSchool, AppContext.DeviceAtSchoolStatus);
                    return true.ToString();

                case "GetScreenTime":
                    string childUuidScreenTime = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetScreenTime(childUuidScreenTime).Result.Data);

                // The call is not awaited, so "True" is returned before it completes and says
                // nothing about its outcome.
                case "SetScreenTime":
                    var screenTimeData = JsonConvert.DeserializeObject<Tuple<string, ScreenTime>>(data);
                    _apiClient.SetScreenTime(screenTimeData?.Item1, screenTimeData?.Item2);
                    return true.ToString();

                // Sets the static flag of the running filter; nothing is written to the store.
                case "EnabledFilter":
                    bool filterStatus = JsonConvert.DeserializeObject<bool>(data);
                    NetworkFilter.Filter.EnabledFilter = filterStatus;
                    return true.ToString();

                // Changes the live safe-search component only; the stored SafeSearch record is
                // handled by AddSafeSearch and UpdateSafeSearch.
                case "EnabledSafeSearch":
                    bool isEnabledSafeSearch = JsonConvert.DeserializeObject<bool>(data);
                    NetworkFilter.SafeSearch.Instance.EnabledSafeSearch = isEnabledSafeSearch;
                    return true.ToString();

                case "InitProxy":
                    await NetworkFilter.Proxy.Instance.Init();
                    return true.ToString();

                // "True" whenever any DeviceAtSchoolStatus record exists, whatever it contains;
                // AddDeviceAtSchoolStatus and DeleteAllDeviceAtSchoolStatus switch this answer.
                case "IsDeviceAtSchool":
                    return AppContext.Instance.FindAll<DeviceAtSchoolStatus>(AppContext.DeviceAtSchoolStatus).Any().ToString();

                case "ChangedSchool":
                    return JsonConvert.SerializeObject(ApiClient.Instance.ChangedSchool().Result.Data);

                case "SetToken":
                    string nToken = JsonConvert.DeserializeObject<string>(data);
                    _apiClient.SetToken(nToken);
                    return true.ToString();

                case "DeleteAllDeviceAtSchoolStatus":
                    AppContext.Instance.DeleteAll<DeviceAtSchoolStatus>(AppContext.DeviceAtSchoolStatus);
                    return true.ToString();

                // Like GetKidToken it needs the stored SID to derive the device uuid; no SID or a
                // non-200 answer gives "False".
                case "DeleteSchoolKidToken":
                    var sidSchoolKidToken = AppContext.Instance.FirstOrDefault<CurrentUser>(AppContext.CurrentSid)?.Sid;
                    if (string.IsNullOrEmpty(sidSchoolKidToken)) return false.ToString();
                    var tokenResultDel = RemoteServer.Core.ApiClient.Instance.DeleteSchoolKidToken(Device.GetDeviceUuid(sidSchoolKidToken).ToString());
                    if (tokenResultDel.Result.StatusCode != HttpStatusCode.OK) return false.ToString();
                    return true.ToString();

                case "GetCurrentConversation":
                    // Newtonsoft maps value tuples by Item1, Item2 and Item3, since element names
                    // exist only at compile time, so the client must use those keys.
                    var conversationData = JsonConvert.DeserializeObject<(string ClientId, string ConversationId, uint Page)>(data);
                    return JsonConvert.SerializeObject(ApiClient.Instance
                        .GetCurrentConversation(conversationData.ClientId, conversationData.ConversationId, conversationData.Page).Result.Data);

                case "ChangeMessageState":
                    var changeMessageStateData = JsonConvert.DeserializeObject<(string ClientId, string ConversationId, string MessageId)>(data);
                    // Not awaited; "True" comes back immediately whatever the server does.
                    RemoteServer.Core.ApiClient.Instance.ChangeMessageState(changeMessageStateData.ClientId, changeMessageStateData.ConversationId, changeMessageStateData.MessageId);
                    return true.ToString();

                case "GetConversation":
                    string parentUuid = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(ApiClient.Instance.GetConversations(parentUuid).Result.Data);

                case "NewMessage":
                    var newMessageData = JsonConvert.DeserializeObject<(string ClientId, string ConversationId, string Text)>(data);
                    // Not awaited either; the answer only confirms that the call was started.
                    RemoteServer.Core.ApiClient.Instance.NewMessage(newMessageData.ClientId, newMessageData.ConversationId, newMessageData.Text);
                    return true.ToString();

                case "GetClient":
                    var clientData = JsonConvert.DeserializeObject<(string ChildUuid, bool IsSubUser)>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetClient(clientData.ChildUuid, clientData.IsSubUser).Result.Data);

                case "AddNewProfile":
                    var newProfile = JsonConvert.DeserializeObject<AddNewProfile>(data);
                    var prNewProfile = _apiClient.AddNewProfile(newProfile).Result;
                    return (prNewProfile.StatusCode == HttpStatusCode.OK).ToString();

                case "SocialMediaAuth":
                    var smProvider = JsonConvert.DeserializeObject<SocialMediaProvider>(data);
                    var auth = RemoteServer.Core.ApiClient.Instance.SocialMediaAuthenticate(smProvider).Result;
                    return JsonConvert.SerializeObject(auth);

                // Deletes every CurrentUser record before adding the new one, so at most one SID
                // is stored for GetKidToken, DeleteSchoolKidToken and GetCurrentUserSid to read.
                case "SetCurrentUserSid":
                    string value = JsonConvert.DeserializeObject<string>(data);
                    AppContext.Instance.DeleteAll<CurrentUser>(AppContext.CurrentSid);
                    AppContext.Instance.Add(new CurrentUser(value), AppContext.CurrentSid);
                    return true.ToString();

                case "GetCurrentUserSid":
                    return JsonConvert.SerializeObject(AppContext.Instance.FirstOrDefault<CurrentUser>(AppContext.CurrentSid));

                case "GetRequests":
                    string childUuidGr = JsonConvert.DeserializeObject<string>(data);
                    return JsonConvert.SerializeObject(_apiClient.GetRequests(childUuidGr).Result.Data);

                case "SetRequests":
                    // The body is a value tuple with Item1 as the request uuid and Item2 as the
                    // accept flag; the bool result is turned into "True" or "False".
                    var reqData = JsonConvert.DeserializeObject<(string RequestUuId, bool Accept)>(data);
                    return (_apiClient.SetRequest(reqData.RequestUuId, reqData.Accept).Result)
                        ? true.ToString()
                        : false.ToString();

                case "RefreshApp":
                    // Starts a refresh of the blocked and allowed apps without waiting on a
                    // result.
                    NetworkFilter.CatClient.Instance.RefreshBlockedAllowsApps();
                    return true.ToString();
            }
            // Reached only by signals that match no case; a plain object is returned rather than
            // null.
            return new object();
        }
    }
}
