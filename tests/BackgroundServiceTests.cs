using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BackgroundService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteServer.Core;
using RemoteServer.Core.Model;
using RemoteServerStandIn;
using Repository.Model;
using Xunit;
using AppContext = Repository.AppContext;

namespace Tests
{
    /// <summary>The service's signals, through SignalReceiver as SignalSender (the app) sends them, against the stand-in.</summary>
    [Collection("remote")]
    public class BackgroundServiceTests : TempFolder
    {
        private const string Sid = "S-1-5-21-2000";
        private readonly StandInServer _server;

        /// <summary>The service's start, once: config keys, certificate, the IPC server on 8089; then the app's sender connects.</summary>
        private static readonly Lazy<bool> Receiver = new Lazy<bool>(() =>
        {
            SignalReceiver.Instance.Start();
            return SpinWait.SpinUntil(() =>
            {
                try { using (new TcpClient(Utils.GetLocalIpAddress(), 8089)) return true; }
                catch (SocketException) { return false; }
            }, 60000) && SignalSender.Instance.IsServerAlive();
        });

        public BackgroundServiceTests(RemoteServerFixture fixture)
        {
            _server = fixture.Server;
            Assert.True(Receiver.Value);
            // The service and the sender work in their own folder (certificate): back to this test's.
            Environment.CurrentDirectory = Folder;
        }

        private static string Act(string signal, object body = null) =>
            (string)Task.Run(() => SignalReceiver.Instance.Action(signal, body == null ? "" : JsonConvert.SerializeObject(body))).Result;

        private static T Act<T>(string signal, object body = null) => JsonConvert.DeserializeObject<T>(Act(signal, body));

        private Account SignedIn()
        {
            var account = new Account { login = Guid.NewGuid() + "@example.org", password = "secret", pin = "1234" };
            lock (_server.State)
                _server.State.accounts.Add(account);
            Assert.Equal("True", Act("Authenticate", new SignInUser(account.login, "secret")));
            return account;
        }

        private RemoteServerStandIn.Profile NewProfile(params JObject[] applications)
        {
            var profile = new RemoteServerStandIn.Profile { name = "kid " + Guid.NewGuid(), applications = applications.ToList() };
            lock (_server.State)
                _server.State.profiles.Add(profile);
            return profile;
        }

        private bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(() => { lock (_server.State) return condition(); }, 5000);

        [Fact]
        public async Task TheAppsSignalSenderReachesTheServiceOverTlsAndGetsItsAnswers()
        {
            var account = new Account { login = Guid.NewGuid() + "@example.org", password = "secret", pin = "1234" };
            lock (_server.State)
                _server.State.accounts.Add(account);

            Assert.True(await SignalSender.Instance.Authenticate(new SignInUser(account.login, "secret")));
            Assert.Equal(account.login, SignalSender.Instance.GetUser(false).Username);
        }

        [Fact]
        public void AccountsAreVerifiedRegisteredSignedInChangedAndKeptAsUsers()
        {
            var login = Guid.NewGuid() + "@example.org";
            Assert.Equal("False", Act("VerifyLogin", login));
            Assert.Equal("True", Act("RegisterUser", new UserRegister(login, "secret", "Ann", "1234", login)));
            Assert.Equal("True", Act("VerifyLogin", login));
            Assert.Equal("True", Act("ForgotPassword", new Login(login)));
            Assert.Contains(login, _server.State.forgotten_passwords);

            Assert.Equal("True", Act("Authenticate", new SignInUser(login, "secret")));
            Assert.Equal("True", Act("ChangePassword", Tuple.Create("secret", "changed")));
            Assert.Equal("changed", _server.State.accounts.Single(a => a.login == login).password);
            var user = Act<User>("GetUser", false);
            Assert.True(_server.State.tokens.ContainsKey(user.Token));
            Act("AddUser", new User("school", "t", "r", false, login, true));
            Assert.Equal("school", Act<User>("GetUser", true).Username);
            Act("DeleteUser", user.Id);
            Assert.Equal("null", Act("GetUser", false));
        }

        [Fact]
        public void SocialSignInGivesATokenThatSetTokenPutsInUse()
        {
            SignedIn();
            var social = new Account { login = Guid.NewGuid() + "@example.org", pin = "1", provider_token = Guid.NewGuid().ToString() };
            lock (_server.State)
                _server.State.accounts.Add(social);

            var token = Act<TokenJWT>("SocialMediaAuth", new SocialMediaProvider { provider_token = social.provider_token, provider_type = "google" });
            Assert.Equal("True", Act("SetToken", token.token));
            Assert.Equal("True", Act("ForgotPin"));
            Assert.Contains(social.login, _server.State.forgotten_pins);
        }

        [Fact]
        public void ThePinIsTheServersOnlineAndTheLastStoredOneOffline()
        {
            var account = SignedIn();
            lock (_server.State)
                account.pin = "98765";

            var online = Act<Pin>("GetPin");
            Assert.Equal(Hash("98765"), online.pin_hash);
            SignOut();
            var offline = Act<Pin>("GetPin");
            Assert.Equal(online.pin_hash, offline.pin_hash);
            Assert.Equal(online.pin_length, offline.pin_length);

            // Signing in stores the server's PIN over the stored one.
            lock (_server.State)
                account.pin = "4321";
            Assert.Equal("True", Act("Authenticate", new SignInUser(account.login, "secret")));
            SignOut();
            Assert.Equal(Hash("4321"), Act<Pin>("GetPin").pin_hash);
        }

        private static string Hash(string pin) => string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(pin)).Select(b => b.ToString("x2")));

        private void SignOut()
        {
            lock (_server.State)
            {
                _server.State.tokens.Clear();
                _server.State.refresh_tokens.Clear();
            }
        }

        [Fact]
        public void TheCertificateIsSavedUnderTheGivenNameThatItGivesBack()
        {
            var pfx = Path.Combine(Folder, "other.pfx");
            Assert.Equal(pfx, new BackgroundService.Ssl.CertGenerator().CreateAndAddToStore(StoreName.My, "other", pfx, Path.Combine(Folder, "other.cer"), X509KeyStorageFlags.Exportable));
            Assert.True(File.Exists(pfx));
        }

        [Fact]
        public void TheLanguageIsStoredUpdatedAndGivenToTheApiClient()
        {
            Assert.Equal("True", Act("AddLang", "pl-PL"));
            var lang = Act<Lang>("GetLang");
            Assert.Equal("pl", ApiClient.Lang);

            lang.SelectedLanguage = "en-GB";
            Act("UpdateLang", lang);
            Assert.Equal("en-GB", Act<Lang>("GetLang").SelectedLanguage);
        }

        [Fact]
        public void AProfileIsAddedWithItsAvatarAndAttachedToAndDetachedFromThisDevice()
        {
            SignedIn();
            var name = "Tom " + Guid.NewGuid();
            lock (_server.State)
                _server.State.avatars.Add(new JObject { ["avatar_id"] = "a1", ["avatar_url"] = "http://127.0.0.1/a1.png" });
            Assert.Contains(Act<Avatars>("GetAvatars").avatars, a => a.avatar_id == "a1");

            Assert.Equal("True", Act("AddNewProfile", new AddNewProfile { profile_name = name, avatar_id = "a1" }));
            var child = Act<Childs>("GetChildren").childs.Single(c => c.name == name);
            Assert.Equal("http://127.0.0.1/a1.png", child.avatar_url);

            var device = Guid.NewGuid().ToString();
            Assert.Equal("True", Act("SetChildToThisDevice", new KidRequest(device, "pc", child.uuid, "serial")));
            Assert.Equal(child.uuid, _server.State.devices[device].profile_uuid);
            Assert.NotNull(_server.State.devices[device].config);
            Assert.Equal("True", Act("RemoveChildFromThisDevice", device));
            Assert.Null(_server.State.devices[device].profile_uuid);
        }

        [Fact]
        public void LocalUsersAndTheCurrentAccountAreKept()
        {
            Act("SetCurrentUserSid", Sid);
            Assert.Equal(Sid, Act<CurrentUser>("GetCurrentUserSid").Sid);

            Act("AddLocalUser", new LocalUser(Sid, "child-1"));
            var local = Act<List<LocalUser>>("GetCurrentChildren", "child-1").Single();
            local.ChildUuid = "child-2";
            Act("UpdateLocalUser", local);
            Assert.Equal("child-2", Act<List<LocalUser>>("GetAllLocalUsers").Single().ChildUuid);
            Act("DeleteLocalUser", local.Id);
            Assert.Empty(Act<List<LocalUser>>("GetAllLocalUsers"));

            Act("AddLocalUser", new LocalUser(Sid, "child-3"));
            Assert.Equal("True", Act("DeleteAllUsersAndLocalUsers"));
            Assert.Empty(Act<List<LocalUser>>("GetAllLocalUsers"));
        }

        [Fact]
        public void FilterAndSafeSearchAreStoredAndSwitched()
        {
            Act("AddFilter", true);
            Act("AddSafeSearch", true);
            var filter = Act<Repository.Model.Filter>("GetFilter");
            filter.IsEnabled = false;
            Act("UpdateFilter", filter);
            var safeSearch = Act<Repository.Model.SafeSearch>("GetSafeSearch");
            safeSearch.IsEnabled = false;
            Act("UpdateSafeSearch", safeSearch);
            Assert.False(Act<Repository.Model.SafeSearch>("GetSafeSearch").IsEnabled);

            Act("SetCurrentUserSid", Sid);
            Directory.CreateDirectory("system32/drivers/etc");
            File.WriteAllText("system32/drivers/etc/hosts", "");
            Assert.Equal("True", Act("InitOrRefreshCatSettings"));
            Assert.False(NetworkFilter.Filter.EnabledFilter);
            Act("EnabledFilter", true);
            Assert.True(NetworkFilter.Filter.EnabledFilter);
            Act("EnabledSafeSearch", true);
            Assert.True(NetworkFilter.SafeSearch.Instance.EnabledSafeSearch);
        }

        [Fact]
        public void CategoriesUrlListAndSiteCheckOfAProfile()
        {
            SignedIn();
            var profile = NewProfile();
            lock (_server.State)
                _server.State.sites["bad.example"] = new Site { category_group_id = 7, category_group_name = "adult" };

            Assert.Equal("True", Act("SetCategories", Tuple.Create(profile.uuid, new CategoriesList(new List<Category> { new Category(7, "adult", true) }))));
            Assert.True(Act<CategoriesList>("GetCategories", profile.uuid).categories_list.Single().is_blocked);
            Assert.Equal("True", Act("SetBlackWhiteList", Tuple.Create(profile.uuid, new UrlItem("bad.example", "block"))));
            Assert.Equal("block", Act<Urls>("GetBlackWhiteList", profile.uuid).urls.Single().action);
            Assert.Equal("adult", Act<string>("VerifyWebsite", Tuple.Create(profile.uuid, "http://bad.example/page")));
            Assert.Equal("True", Act("DeleteBlackWhiteUrl", Tuple.Create(profile.uuid, "bad.example")));
            Assert.Empty(profile.urls);
        }

        [Fact]
        public void ApplicationsAreListedUpdatedAddedAndTheirBlocksRefreshed()
        {
            SignedIn();
            var profile = NewProfile(new JObject { ["disabled"] = false, ["shop_id"] = "game", ["app_name"] = "Game", ["platform"] = "windows", ["time_limit"] = false });
            Assert.False(Act<Applications>("GetApplications", profile.uuid).applications.Single().disabled);

            Assert.Equal("True", Act("UpdateApplication", Tuple.Create(profile.uuid, new Application(true, "game", "Game", "windows", false))));
            Assert.Equal("True", Act("SetApplication", Tuple.Create(profile.uuid, new ApplicationAdd(true, "chat", "Chat", "windows", false))));
            Act("SetCurrentUserSid", Sid);
            Act("AddLocalUser", new LocalUser(Sid, profile.uuid));
            Act("EnabledSafeSearch", true);
            Assert.Equal("True", Act("RefreshApp"));
            Assert.Equal(new[] { "chat", "game" }, AppContext.Instance.FindAll<Repository.Model.Program>(AppContext.Programs)
                .Where(p => p.Disabled).Select(p => p.ShopId).OrderBy(s => s));
        }

        [Fact]
        public void ScreenTimeIsSetAndReadBack()
        {
            SignedIn();
            var profile = NewProfile();
            List<string> One(string value) => new List<string> { value };
            var screenTime = new ScreenTime { device_start_time = One("08:00"), device_end_time = One("20:00"), device_duration = One("120"),
                internet_start_time = One("09:00"), internet_end_time = One("19:00"), internet_duration = One("60") };

            Assert.Equal("True", Act("SetScreenTime", Tuple.Create(profile.uuid, screenTime)));
            Assert.True(Eventually(() => profile.device_usage_time.Count == 1));
            var read = Act<ScreenTime>("GetScreenTime", profile.uuid);
            Assert.Equal(One("08:00"), read.device_start_time);
            Assert.Equal(One("60"), read.internet_duration);
        }

        [Fact]
        public void RequestsAreListedAndAnAcceptedOneAnswersTrue()
        {
            SignedIn();
            var profile = NewProfile();
            var id = Guid.NewGuid().ToString();
            lock (_server.State)
                profile.url_requests.Add(new JObject { ["request_id"] = id, ["url"] = "games.example" });

            Assert.Equal(id, Act<Request>("GetRequests", profile.uuid).url_requests.Single().request_id);
            Assert.Equal("True", Act("SetRequests", (id, true)));
            Assert.True(_server.State.decisions[id]);
            Assert.Equal("False", Act("SetRequests", (id, true)));
        }

        [Fact]
        public void ClientsConversationsAndMessages()
        {
            var account = SignedIn();
            var profile = NewProfile();
            var kid = Act<Client>("GetClient", (profile.uuid, false));
            var parent = Act<Client>("GetClient", ((string)null, false));
            Assert.Equal(profile.name, kid.client_alias);
            Assert.Equal(account.login, parent.client_alias);
            var conversation = new ChatConversation { client_ids = { parent.client_id, kid.client_id } };
            lock (_server.State)
                _server.State.conversations.Add(conversation);

            Assert.Equal(kid.client_id, Act<Conversations>("GetConversation", parent.client_id).conversations.Single().conversation_client.client_id);
            Assert.Equal("True", Act("NewMessage", (parent.client_id, conversation.conversation_id, "hello")));
            Assert.True(Eventually(() => conversation.messages.Count == 1));
            var message = Act<Messages>("GetCurrentConversation", (kid.client_id, conversation.conversation_id, 1u)).messages.Single();
            Assert.Equal("hello", message.message_body);
            Act("ChangeMessageState", (kid.client_id, conversation.conversation_id, message.message_id));
            Assert.True(Eventually(() => (int)conversation.messages[0]["message_state"] == 1));
        }

        [Fact]
        public void SchoolStatusChangedSchoolAndKidToken()
        {
            SignedIn();
            lock (_server.State)
                _server.State.school_external_id = "school-1";
            try
            {
                Assert.Equal("school-1", Act<School>("ChangedSchool").school_external_id);
                Act("SetCurrentUserSid", Sid);
                var kid = Act<SchoolKid>("GetKidToken", "school-1");
                Assert.Equal("school-1", kid.school_kid_id);
                Assert.True(_server.State.tokens.ContainsKey(kid.school_token.token));
                Assert.Equal("True", Act("DeleteSchoolKidToken"));
                Assert.Null(_server.State.devices[SystemInformation.Device.GetDeviceUuid(Sid).ToString()].school_kid_id);
            }
            finally
            {
                lock (_server.State)
                    _server.State.school_external_id = null;
            }

            Act("AddDeviceAtSchoolStatus", new DeviceAtSchoolStatus(true));
            Assert.Equal("True", Act("IsDeviceAtSchool"));
            Act("DeleteAllDeviceAtSchoolStatus");
            Assert.Equal("False", Act("IsDeviceAtSchool"));
        }

        [Fact]
        public void ConfigKeysAreTheServersAndAreSet()
        {
            var keys = Act<SystemKeys>("GetConfigKeys");
            Assert.Equal(_server.State.api_key, keys.api_key);
            Assert.Equal(_server.State.encrypt_iv, keys.encrypt_iv);
            Assert.Equal("True", Act("SetConfigKeys"));
            Assert.Equal(_server.State.api_secret, EndPointsConfig.WsSecret);
        }
    }
}
