/*
 * Wraps the remote REST API for this app behind one lazily built singleton, holding a
 * JWT-authenticated RestSharp client for the main API and a second client for URL categorization.
 * Most calls build a request, add partner, key and language headers through SetRequestHeaders, and
 * send it through RefreshTokenIfNeeded. That path first loads the config keys through a
 * key-exchange request when any is empty, and on a 401 refreshes the JWT from the stored user,
 * saves it and retries once. Authenticate and SocialMediaAuthenticate install the token and store
 * the user record that later lookups find by RemoteState.IsAtSchool. Three timers started by the
 * constructor send heartbeats, push battery state and poll profile settings, which can retune the
 * battery timer's period.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NodaTime;
using RemoteServer.Algorithms;
using RemoteServer.Core.Model;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using Logger;
using AppContext = Repository.AppContext;

namespace RemoteServer.Core
{
    /// <summary>
    /// Callers reach it only through Instance, because the constructor is private; the instance
    /// shares its two clients, the token state and the timers across all callers.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Main API client with a 10 second timeout; its Authenticator is swapped whenever a new
        /// JWT arrives (constructor, SetToken, Authenticate, refresh, social login).
        /// </summary>
        private readonly IRestClient _restClient;
        /// <summary>
        /// Client for the categorization endpoint; it has no JWT authenticator, and requests sent
        /// through it carry their own key headers and HMAC signature instead.
        /// </summary>
        private readonly IRestClient _catClient;
        /// <summary>
        /// Sent only as volume_refresh_time in SetProfileSettings; nothing in this class changes
        /// it.
        /// </summary>
        private readonly int _volumeIntervalInSeconds = 1800;
        /// <summary>
        /// The timers are held in fields so they stay referenced for the life of the singleton; a
        /// System.Threading.Timer with no live reference can be collected and stop firing.
        /// </summary>
        private Timer _timerHeartBeat;
        private Timer _timerBattery;
        private Timer _timerIntervalSettings;
        /// <summary>
        /// Backing int for NeedRefreshToken, kept at 0 or 1 and changed only through Interlocked so
        /// timer threads and callers see a consistent value.
        /// </summary>
        private int _threadSafeBoolBackValueNeedRefreshToken;
        /// <summary>
        /// Period of the battery timer in seconds, 1800 (30 minutes) at start; the settings timer
        /// replaces it with any positive, different battery_refresh_time from the server, and
        /// SetProfileSettings posts the current value.
        /// </summary>
        private int _batteryIntervalInSeconds = 1800;

        /// <summary>
        /// The static constructor runs once, on first use of the type, so the stored-user lookup
        /// and the timer start both happen at that point and never again.
        /// </summary>
        static ApiClient() { Instance = new ApiClient(); }
        public static ApiClient Instance { get; }
        
        public static string Lang { get; set; }

        /// <summary>
        /// Set to true by RefreshTokenIfNeeded after a successful token refresh; this class never
        /// clears it, so resetting it to false is left to whoever reads it.
        /// </summary>
        public bool NeedRefreshToken
        {
            // CompareExchange with equal new and comparand values never changes the field; it is
            // used here only as an atomic read that returns 1 when the flag is set.
            get => Interlocked.CompareExchange(ref _threadSafeBoolBackValueNeedRefreshToken, 1, 1) == 1;
            set
            {
                // Each branch flips the value only from the opposite state, so setting true on an
                // already-true flag, or false on a false one, leaves it untouched.
                if (value)
                    Interlocked.CompareExchange(ref _threadSafeBoolBackValueNeedRefreshToken, 1, 0);
                else
                    Interlocked.CompareExchange(ref _threadSafeBoolBackValueNeedRefreshToken, 0, 1);
            }
        }
        
        /// <summary>
        /// Builds both clients before anything reads them, then starts the timers, then restores
        /// the saved JWT; with no stored user the client stays unauthenticated until SetToken,
        /// Authenticate or SocialMediaAuthenticate runs.
        /// </summary>
        private ApiClient()
        {
            _restClient = new RestClient(EndPointsConfig.Api)
            {
                Timeout = 10000,
            };
            // Default and null values are serialized rather than dropped, so JSON bodies sent by
            // this client keep every property, null ones included.
            _restClient.UseNewtonsoftJson(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Include
            });

            _catClient = new RestClient(EndPointsConfig.WsApi);
            _catClient.UseNewtonsoftJson();
            // Revalidate lets a cached categorization response be used only after the server
            // confirms it is still current.
            _catClient.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Revalidate);

            // Only the first stored user whose IsAtSchool matches the current RemoteState is used;
            // RefreshTokenIfNeeded and GetDevicePin look users up the same way.
            var user = AppContext.Instance.FindAll<Repository.Model.User>(AppContext.Users).FirstOrDefault(u => u.IsAtSchool == RemoteState.IsAtSchool);
            // Timers start before the user check, so they run even when no token is stored; each
            // callback skips its work while there is no current SID.
            SetTimers();

            if (user == null)
                return;

            _restClient.Authenticator = new JwtAuthenticator(user.Token);
            _restClient.PreAuthenticate = true;
        }

        /// <summary>
        /// Replaces the authenticator without touching stored users, so a later 401 is still
        /// refreshed from the stored user's refresh token.
        /// </summary>
        public void SetToken(string token)
        {
            _restClient.Authenticator = new JwtAuthenticator(token);
            _restClient.PreAuthenticate = true;
        }

        /// <summary>
        /// Timer callbacks are async lambdas invoked on thread-pool threads; the catch below covers
        /// only creating the timers, not code that runs later inside the callbacks.
        /// </summary>
        private void SetTimers()
        {
            try
            {
                // First heartbeat after 60 seconds, then every 15 minutes, and only while a
                // current user SID is stored.
                _timerHeartBeat = new Timer(async e =>
                {
                    var currentSid = AppContext.Instance.FirstOrDefault<Repository.Model.CurrentUser>(AppContext.CurrentSid)?.Sid;
                    if (!string.IsNullOrEmpty(currentSid))
                        await SendHeartBeat(currentSid);
                }, null, TimeSpan.FromSeconds(60), TimeSpan.FromMinutes(15));

                // First battery report after 2 minutes, then every _batteryIntervalInSeconds (1800
                // s, i.e. 30 minutes, until the settings timer changes it).
                _timerBattery = new Timer(async e =>
                {
                    var currentSid = AppContext.Instance.FirstOrDefault<Repository.Model.CurrentUser>(AppContext.CurrentSid)?.Sid;
                    if (!string.IsNullOrEmpty(currentSid))
                    {
                        // The local user links the Windows SID to a child profile; when none
                        // matches, profileUuid is sent as null.
                        var localUser = AppContext.Instance.FindAll<Repository.Model.LocalUser>(AppContext.LocalUsers).FirstOrDefault(u => u.Sid == currentSid && u.IsAtSchool == RemoteState.IsAtSchool);
                        await UpdateDeviceBatteryConfig(new DeviceBattery(
                            SystemInformation.Device.IsBatteryCharging(),
                            SystemInformation.Device.GetBatteryLevel(),
                            SystemInformation.Timestamp.GetInMilliseconds), SystemInformation.Device.GetDeviceUuid(currentSid).ToString(), localUser?.ChildUuid);
                    }
                }, null, TimeSpan.FromMinutes(2), TimeSpan.FromSeconds(_batteryIntervalInSeconds));
                
                // Every 10 minutes, after a 60 second delay, reads the profile's settings and
                // adopts the server's battery period when it differs.
                _timerIntervalSettings = new Timer(async e =>
                {
                    var currentSid = AppContext.Instance.FirstOrDefault<Repository.Model.CurrentUser>(AppContext.CurrentSid)?.Sid;
                    if (!string.IsNullOrEmpty(currentSid))
                    {
                        var localUser = AppContext.Instance.FindAll<Repository.Model.LocalUser>(AppContext.LocalUsers).FirstOrDefault(u => u.Sid == currentSid && u.IsAtSchool == RemoteState.IsAtSchool);
                        var response = await GetProfileSettings(localUser?.ChildUuid);
                        // Zero, negative or unchanged values are ignored; for example a server
                        // value of 600 while the field is 1800 sets the field to 600 and
                        // reschedules the battery timer.
                        if (response?.Data != null && response.Data.battery_refresh_time != _batteryIntervalInSeconds && response.Data.battery_refresh_time > 0)
                        {
                            _batteryIntervalInSeconds = response.Data.battery_refresh_time;
                            // The next battery report fires 10 seconds later and repeats every new
                            // period, so the change takes effect without waiting out the old 30
                            // minutes.
                            _timerBattery.Change(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(_batteryIntervalInSeconds));
                        }
                    }
                }, null, TimeSpan.FromSeconds(60), TimeSpan.FromMinutes(10));
            }
            catch (Exception exception)
            {
                Log.Instance.Fatal(exception.StackTrace);
            }
        }

        /// <summary>
        /// Fetches keys when any one of the four values is empty; if the fetch fails they stay
        /// empty, and the next call tries again.
        /// </summary>
        public async Task CheckConfigKeysAndRefreshIfNeeded()
        {
            if (string.IsNullOrEmpty(EndPointsConfig.WsKey) ||
                string.IsNullOrEmpty(EndPointsConfig.WsSecret) ||
                string.IsNullOrEmpty(EndPointsConfig.AesIvString) ||
                string.IsNullOrEmpty(EndPointsConfig.AesKeyString))
                await SetConfigKeys();
        }

        /// <summary>
        /// A null result leaves all four values as they were, so a failed exchange never blanks out
        /// keys already held.
        /// </summary>
        public async Task SetConfigKeys()
        {
            var configKeys = await GetConfig();
            if (configKeys == null)
                return;
            EndPointsConfig.WsKey = configKeys.api_key;
            EndPointsConfig.WsSecret = configKeys.api_secret;
            EndPointsConfig.AesKeyString = configKeys.encrypt_key;
            EndPointsConfig.AesIvString = configKeys.encrypt_iv;
        }

        /// <summary>
        /// Returns true only for a 403 answer; success, other errors and network failures (status
        /// 0) all give false.
        /// </summary>
        public async Task<bool> VerifyLogin(string email)
        {
            await CheckConfigKeysAndRefreshIfNeeded();
            // Sent on the shared client but with the register/forgot-password headers, so the
            // account's JWT, if any, is also attached.
            var request = new RestRequest(EndPointsConfig.VerifyLogin, Method.GET);
            request.AddParameter("login", email, ParameterType.QueryString);
            AddOrUpdateRegisterForgotPasswordHeaders(request);
            var response = await _restClient.ExecuteAsync(request);
            return response.StatusCode == HttpStatusCode.Forbidden;
        }

        /// <summary>
        /// Uses a fresh client with the same settings as the main one but without an authenticator,
        /// so registration never carries a stored JWT.
        /// </summary>
        public async Task<bool> Register(UserRegister userRegister)
        {
            IRestClient restClient = new RestClient(EndPointsConfig.Api)
            {
                Timeout = 10000,
            };
            restClient.UseNewtonsoftJson(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Include
            });

            var lang = AppContext.Instance.FindAll<Repository.Model.Lang>(AppContext.Lang).FirstOrDefault();
            if (lang != null)
            {
                // The stored language name is reduced to its two-letter code, e.g. "de-DE" becomes
                // "de"; a name CultureInfo does not know throws CultureNotFoundException.
                CultureInfo culture = new CultureInfo(lang.SelectedLanguage);
                userRegister.lang = culture.TwoLetterISOLanguageName;
            }

            // Keys must be present before the headers are built, because the headers copy WsKey
            // and WsSecret at that moment.
            await CheckConfigKeysAndRefreshIfNeeded();
            var request = new RestRequest(EndPointsConfig.UserRegister);
            request.Method = Method.POST;
            AddOrUpdateRegisterForgotPasswordHeaders(request);
            request.AddJsonBody(userRegister, RestContentType.Json);
            var result = await restClient.ExecuteAsync(request);

            // Errors from the transport (timeouts, DNS, refused connections) appear in
            // ErrorMessage and are logged; HTTP error statuses leave it empty and only make the
            // result false.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
                Log.Instance.Fatal(result.ErrorMessage);
            
            // Only 200 counts as success; 201 or any other status returns false.
            return result.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns the response only for a 200 answer and null for every other outcome, so callers
        /// cannot read error bodies from it.
        /// </summary>
        public async Task<IRestResponse<object>> ForgotPassword(Login login)
        {
            IRestClient restClient = new RestClient(EndPointsConfig.Api)
            {
                Timeout = 10000,
            };
            restClient.UseNewtonsoftJson(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Include
            });

            await CheckConfigKeysAndRefreshIfNeeded();
            var request = new RestRequest(EndPointsConfig.PasswordForgot, Method.POST);
            var parameters = new
            {
                email = login.login
            };
            request.AddJsonBody(parameters, RestContentType.Json);
            AddOrUpdateRegisterForgotPasswordHeaders(request);

            var response = await restClient.ExecuteAsync<object>(request);

            if (!string.IsNullOrEmpty(response.ErrorMessage))
                Log.Instance.Fatal(response.ErrorMessage);

            if (response.StatusCode == HttpStatusCode.OK)
                return response;
            
            return null;
        }

        /// <summary>
        /// used during register or forgot password requests to aply proper headers
        /// </summary>
        /// <param name="request"></param>
        private void AddOrUpdateRegisterForgotPasswordHeaders(RestRequest request)
        {
            // The header language comes from the stored language when present, otherwise from the
            // current UI culture; both are reduced to a two-letter code such as "fr".
            var lang = AppContext.Instance.FindAll<Repository.Model.Lang>(AppContext.Lang).FirstOrDefault();
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (lang != null)
            {
                CultureInfo cultureInfo = new CultureInfo(lang.SelectedLanguage);
                language = cultureInfo.TwoLetterISOLanguageName;
            }

            // AddOrUpdateParameter replaces a parameter of the same name, so calling this twice on
            // one request leaves one copy of each header.
            request.AddOrUpdateParameter("X-SK-Partner", EndPointsConfig.PartnerName, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("X-SK-API-KEY", EndPointsConfig.WsKey, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("X-SK-API-SECRET", EndPointsConfig.WsSecret, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("user-agent", UserAgent.ObderexApiV3, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("Accept-Language", language, ParameterType.HttpHeader);
        }

        public async Task<SystemKeys> GetConfig()
        {
            // The device config UUID is computed three times here; the route, the request body and
            // the key derivation all use it.
            var restRequest = new RestRequest(EndPointsConfig.ServerConfig(SystemInformation.Device.GetConfigDeviceUuid().ToString()), Method.POST)
            {
                RequestFormat = DataFormat.Json,
            };

            // The body comes from DiffieHellman.GetConfigRequest and the server's ConfigKeys reply
            // goes to DiffieHellman.GenerateKeys, which turns it into the API key, secret and AES
            // key/IV that SetConfigKeys stores.
            restRequest.AddJsonBody(DiffieHellman.GetConfigRequest(SystemInformation.Device.GetConfigDeviceUuid().ToString()), RestContentType.Json);
            // Sent directly rather than through RefreshTokenIfNeeded, because that path calls back
            // into key loading and would recurse while keys are empty.
            var response = await _restClient.ExecuteAsync<ConfigKeys>(restRequest);
            return await DiffieHellman.GenerateKeys(response.Data, SystemInformation.Device.GetConfigDeviceUuid().ToString());
        }

        /// <summary>
        /// On failure the response is returned untouched, so Data may be null; callers must check
        /// IsSuccessful before reading the token.
        /// </summary>
        public async Task<IRestResponse<TokenJWT>> Authenticate(string username, string password)
        {
            await CheckConfigKeysAndRefreshIfNeeded();
            var restRequest = new RestRequest(EndPointsConfig.JwtToken)
            {
                Method = Method.POST,
                RequestFormat = DataFormat.Json
            };

            restRequest.AddJsonBody(new LoginJWT(username, password), RestContentType.Json);
            var response = await _restClient.ExecuteAsync<TokenJWT>(restRequest);
            if (!response.IsSuccessful)
                return response;

            // The new token is used by every later request on the shared client, including those
            // from the timers.
            _restClient.Authenticator = new JwtAuthenticator(response.Data.token);
            _restClient.PreAuthenticate = true;
            var dbContext = AppContext.Instance;

            // The stored record keeps both tokens and the current IsAtSchool state, which is how
            // the constructor and RefreshTokenIfNeeded find it again.
            Repository.Model.User modelUser = new Repository.Model.User(username, response.Data.token, response.Data.refresh_token,
                response.Data.is_subuser, response.Data.owner_id, RemoteState.IsAtSchool);

            dbContext.Add(modelUser, AppContext.Users);
            return response;
        }

        /// <summary>
        /// Central send path: any status other than 401 is returned as is; on a 401 the stored
        /// refresh token gets a new JWT, which is installed and saved before the same request
        /// object is sent a second time.
        /// </summary>
        private async Task<IRestResponse<T>> RefreshTokenIfNeeded<T>(IRestRequest restRequest)
        {
            await CheckConfigKeysAndRefreshIfNeeded();
            var response = await _restClient.ExecuteAsync<T>(restRequest);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            var dbContext = AppContext.Instance;
            // With no matching stored user or no refresh token, the original 401 response is
            // returned to the caller.
            var user = dbContext.FindAll<Repository.Model.User>(AppContext.Users).FirstOrDefault(u => u.IsAtSchool == RemoteState.IsAtSchool);
            if (user?.RefreshToken == null)
                return response;

            var newToken = await RefreshToken(user.RefreshToken);
            // A failed refresh also returns the first 401 response, not the refresh response, so
            // callers always see the status of their own request.
            if (!newToken.IsSuccessful)
                return response;
            _restClient.Authenticator = new JwtAuthenticator(newToken.Data.token);
            _restClient.PreAuthenticate = true;

            user.Token = newToken.Data.token;
            // Persisting the new token lets the constructor restore it after a restart; the
            // refresh token itself is kept as it was.
            dbContext.Update(user, AppContext.Users);

            // Signals elsewhere that the token changed; it is set only on this successful-refresh
            // path.
            NeedRefreshToken = true;

            // The retry happens once; a second 401 is returned without another refresh.
            return await _restClient.ExecuteAsync<T>(restRequest);
        }

        private async Task<IRestResponse<TokenJWT>> RefreshToken(string refreshToken)
        {
            await CheckConfigKeysAndRefreshIfNeeded();
            var restRequest = new RestRequest(EndPointsConfig.JwtTokenRefresh, Method.POST)
            {
                RequestFormat = DataFormat.Json
            };

            restRequest.AddJsonBody(new RefreshJWT(refreshToken), RestContentType.Json);
            // Sent on the shared client directly; going through RefreshTokenIfNeeded here could
            // loop on a 401.
            return await _restClient.ExecuteAsync<TokenJWT>(restRequest);
        }

        public async Task<IRestResponse<Childs>> GetChildren()
        {
            var restRequest = new RestRequest(EndPointsConfig.Childs, Method.GET);
            // Unlike most calls this adds none of the shared partner/key/language headers; only
            // the JWT authenticator and the key check apply.
            return await RefreshTokenIfNeeded<Childs>(restRequest);
        }

        public async Task<IRestResponse<Avatars>> GetAvatars()
        {
            var restRequest = new RestRequest(EndPointsConfig.Avatars, Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Avatars>(restRequest);
        }

        public async Task<IRestResponse<object>> SetChildToThisDevice(KidRequest kidRequest)
        {
            // NodaTime's TZDB provider gives an IANA zone id such as "Europe/Warsaw" rather than a
            // Windows zone name.
            var timeZone = DateTimeZoneProviders.Tzdb.GetSystemDefault().Id;
            // The child's profile is bound to this device through the route; the body describes
            // the device itself (machine name, time zone, OS version, app version).
            var restRequest = new RestRequest(EndPointsConfig.ChildSet(kidRequest.child_uuid, kidRequest.device_uuid), Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(new
            {
                name = Environment.MachineName,
                timezone = timeZone,
                os = new
                {
                    type = "windows",
                    version = Environment.OSVersion.VersionString
                },
                pushtoken = new
                {
                    strategy = "SKIP_NOTIFICATION_DEVICE_WITHOUT_PUSH_TOKEN",
                    type = "fcm"
                },
                app = new
                {
                    version_code = SystemInformation.Version.Code,
                    version_name = SystemInformation.Version.Name
                }
            }, RestContentType.Json);
            // The two config calls below run whatever this result is; their own responses are
            // discarded and only this first response is returned.
            var result = await RefreshTokenIfNeeded<object>(restRequest);
            
            //I'm sending this two requests to create config for specific device - default setting
            await AddDeviceConfig(new DeviceConfig(kidRequest.child_uuid, new DeviceBattery(
                    SystemInformation.Device.IsBatteryCharging(),
                    SystemInformation.Device.GetBatteryLevel(),
                    SystemInformation.Timestamp.GetInMilliseconds),
                new DeviceVolume(SystemInformation.Device.GetVolumeLevel(),
                    SystemInformation.Device.GetVolumeSoundMode(),
                    SystemInformation.Device.IsHeadphonesConnected(),
                    SystemInformation.Timestamp.GetInMilliseconds)), kidRequest.device_uuid);
            
            // Posts the current battery and volume periods so the server holds a default profile
            // configuration for this child.
            await SetProfileSettings(kidRequest.child_uuid);
            
            return result;
        }

        public async Task<bool> RemoveChildFromThisDevice(string deviceUuid)
        {
            // Strips surrounding double quotes, e.g. "\"abc\"" becomes "abc", so a JSON-quoted id
            // can be passed straight in; a null argument throws here.
            deviceUuid = deviceUuid.Trim('\"');
            var restRequest = new RestRequest(EndPointsConfig.ChildRemove(deviceUuid), Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            var result = await RefreshTokenIfNeeded<string>(restRequest);
            
            // The second call's outcome is ignored; the return value reflects only the
            // child-removal call.
            var restRequestParent = new RestRequest(EndPointsConfig.ParentRemove(deviceUuid), Method.DELETE);
            restRequestParent = SetRequestHeaders(restRequestParent);
            await RefreshTokenIfNeeded<string>(restRequestParent);
            return result.StatusCode == HttpStatusCode.OK;
        }

        public async Task<IRestResponse<object>> SendHeartBeat(string localAccountSid)
        {
            // The device UUID is derived from the local account SID, so each Windows account
            // reports as its own device.
            var restRequest = new RestRequest(EndPointsConfig.HeartBeat(SystemInformation.Device.GetDeviceUuid(localAccountSid).ToString()), Method.PATCH);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        /// <summary>
        /// Returns null without sending anything when no user for the current IsAtSchool state is
        /// stored.
        /// </summary>
        public async Task<IRestResponse<Pin>> GetDevicePin()
        {
            var restRequest = new RestRequest(EndPointsConfig.DevicePin, Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            var dbContext = AppContext.Instance;
            var user = dbContext.FindAll<Repository.Model.User>(AppContext.Users).FirstOrDefault(u => u.IsAtSchool == RemoteState.IsAtSchool);
            if (user == null)
                return null;
            // Adds the stored raw token as an Authorization header in addition to the client's
            // authenticator.
            restRequest.AddOrUpdateParameter("Authorization", user.Token, ParameterType.HttpHeader);
            return await RefreshTokenIfNeeded<Pin>(restRequest);
        }

        /// <summary>
        /// Uses the categorization client with no resource path, so the request goes to the WsApi
        /// base URL; it skips RefreshTokenIfNeeded, so there is no key loading and no token retry
        /// here.
        /// </summary>
        public async Task<IRestResponse> ValidateUrl(Uri uri, string childUuid)
        {
            var categorizeRequest = new RestRequest(Method.GET);
            categorizeRequest.AddHeaders(GetStaticCategorizeHeaders());
            // The target URL, its signature and the child id are attached as headers after the
            // static set.
            categorizeRequest = SetCategorizeRequestHeaders(categorizeRequest, uri, childUuid);
            return await _catClient.ExecuteAsync(categorizeRequest);
        }

        /// <summary>
        /// Returns the block page with the unlock hooks injected for a 200 answer and null for any
        /// other status.
        /// </summary>
        public async Task<string> GetLockScreenHtml(Uri uri, string childUuid, int validationState)
        {
            var categorizeInjectScreenRequest = new RestRequest(EndPointsConfig.Block, Method.GET);
            categorizeInjectScreenRequest.AddHeaders(GetStaticInjectionScreenHeaders());
            // validationState is sent as its decimal text in the sk-code header, e.g. 3 becomes
            // "3".
            categorizeInjectScreenRequest = SetCategorizeInjectScreenHeaders(categorizeInjectScreenRequest, uri,
                childUuid, validationState);
            var response = await _restClient.ExecuteAsync<string>(categorizeInjectScreenRequest);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return InjectLockScreenScript(response.Content);
            }

            return null;
        }

        /// <summary>
        /// Every "&lt;/script&gt;" gets a getInputs function placed in front of it, and the element
        /// with id "submit" gets an onclick that passes "requestUnlock;" plus the page's input
        /// names and values to window.external.notify, then returns false to stop the normal
        /// submit. An input named pin with value 1234 yields
        /// "requestUnlock;[{name:\"pin\",value:\"1234\"}]". getInputs exists only if the page
        /// contains at least one closing script tag.
        /// </summary>
        private string InjectLockScreenScript(string html)
        {
            return html.Replace("</script>", 
                "function getInputs(){ var items = '[' + [].map.call(document.getElementsByTagName('input'),function(node){return ('{name:\"'+ node.name + '\",value:\"' + node.value + '\"}')}).join(',') + ']'; return items;}</script>")
                .Replace("id=\"submit\"", "id=\"submit\" onclick=\" window.external.notify('requestUnlock;' + getInputs());return false;\"");
        }

        /// <summary>
        /// Built fresh on each call, so the key and secret headers carry whatever values
        /// EndPointsConfig holds at that moment.
        /// </summary>
        private static Dictionary<string, string> GetStaticCategorizeHeaders()
        {
            return new Dictionary<string, string>
            {
                {"Connection", "Keep-Alive"},
                {"UserAction", "1"},
                {"Mode", "0"},
                {"X-SK-Partner", EndPointsConfig.PartnerName},
                {"X-SK-API-KEY", EndPointsConfig.WsKey},
                {"X-SK-API-SECRET", EndPointsConfig.WsSecret},
                {"User-Agent", UserAgent.ObderexApiV3},
                {"Accept", RestContentType.Json}
            };
        }

        /// <summary>
        /// Returns the same request instance after adding headers, so the reassignment at the call
        /// site keeps the same object.
        /// </summary>
        private static RestRequest SetCategorizeRequestHeaders(RestRequest request, Uri uri, string childUuid)
        {
            request.AddOrUpdateParameter("Request", uri.ToString(), ParameterType.HttpHeader);
            request.AddOrUpdateParameter("X-SK-SIGNATURE", SignValidationRequest(uri, childUuid), ParameterType.HttpHeader);
            request.AddOrUpdateParameter("UserId", childUuid, ParameterType.HttpHeader);
            return request;
        }

        /// <summary>
        /// Language here always comes from the current UI culture; the stored language that
        /// SetRequestHeaders uses is not consulted.
        /// </summary>
        private static Dictionary<string, string> GetStaticInjectionScreenHeaders()
        {
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return new Dictionary<string, string>
            {
                {"Accept", RestContentType.Html},
                {"Accept-Language", language},
                {"X-SK-Partner", EndPointsConfig.PartnerName},
                {"X-SK-API-KEY", EndPointsConfig.WsKey},
                {"X-SK-API-SECRET", EndPointsConfig.WsSecret},
                {"User-Agent", UserAgent.ObderexApiV3},
            };
        }

        private static RestRequest SetCategorizeInjectScreenHeaders(RestRequest request, Uri uri, string childUuid,
            int validationState)
        {
            request.AddOrUpdateParameter("sk-url", uri.OriginalString, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("sk-code", validationState.ToString(), ParameterType.HttpHeader);
            request.AddOrUpdateParameter("Child-uuid", childUuid, ParameterType.HttpHeader);
            return request;
        }

        /// <summary>
        /// Produces a lowercase hex HMAC-SHA256 of the URL, profile id and a fixed action, keyed
        /// with the UTF-8 bytes of AesKeyString; the server can recompute it to check the headers
        /// match.
        /// </summary>
        private static string SignValidationRequest(Uri uri, string profileId)
        {
            var body = $"<url>{uri}</url><uuid>{profileId}</uuid><action>1</action>";

            // AesKeyString must be loaded before use; Encoding.GetBytes throws
            // ArgumentNullException for a null string, and nothing on the ValidateUrl path loads
            // the keys.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(EndPointsConfig.AesKeyString)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(body));
                // BitConverter gives text like "AB-01-FF"; removing dashes and lowercasing gives
                // "ab01ff", so the 32-byte hash becomes 64 hex characters.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        public async Task<IRestResponse<CategoriesList>> GetCategoriesList(string childUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetCategoryList(childUuid), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<CategoriesList>(restRequest);
        }

        public async Task<IRestResponse<string>> SetCategoriesList(string childUuid, CategoriesList categoriesList)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetCategoryList(childUuid), Method.PUT);
            restRequest.AddJsonBody(categoriesList, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }

        public async Task<IRestResponse<Urls>> GetBlackWhiteList(string childUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetBlackWhiteList(childUuid), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Urls>(restRequest);
        }

        public async Task<IRestResponse<string>> SetBlackWhiteList(string childUuid, UrlItem urlItem)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetBlackWhiteList(childUuid), Method.POST);
            restRequest.AddJsonBody(urlItem, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }

        public async Task<IRestResponse<string>> DeleteBlackWhiteUrl(string childUuid, string url)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetBlackWhiteList(childUuid), Method.DELETE);
            // The anonymous object serializes as {"url": "..."}, sent as a body on a DELETE
            // request.
            restRequest.AddJsonBody(new {url}, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }

        public async Task<IRestResponse<WebsiteVerification>> VerifyWebsite(string childUuid, string url)
        {
            var restRequest = new RestRequest(EndPointsConfig.InternetVerifyWebsite(childUuid), Method.POST);
            restRequest.AddJsonBody(new {url}, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<WebsiteVerification>(restRequest);
        }

        public async Task<IRestResponse<Applications>> GetApplications(string childUuid)
        {
            // Sent as POST with a platform filter body, asking for the Windows entries only.
            var restRequest = new RestRequest(EndPointsConfig.ApplicationsExceptions(childUuid), Method.POST);
            restRequest.AddJsonBody(new
            {
                type = "windows"
            }, RestContentType.Json);

            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Applications>(restRequest);
        }

        public async Task<IRestResponse<object>> UpdateApplication(string childUuid, Application application)
        {
            var restRequest = new RestRequest(EndPointsConfig.Applications(childUuid), Method.PUT);
            restRequest.AddJsonBody(application, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<object>(restRequest);
        }
        
        public async Task<IRestResponse<string>> SetApplication(string childUuid, ApplicationAdd application)
        {
            var restRequest = new RestRequest(EndPointsConfig.Applications(childUuid), Method.POST);
            restRequest.AddJsonBody(application, RestContentType.Json);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }
        
        public async Task<IRestResponse<ScreenTime>> GetScreenTime(string childUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.ScreenTime(childUuid), Method.GET);
            // Like GetChildren, this sends without the shared partner/key/language headers.
            return await RefreshTokenIfNeeded<ScreenTime>(restRequest);
        }
        
        public async Task<IRestResponse<string>> SetScreenTime(string childUuid, ScreenTime screenTime)
        {
            // The start, end and duration arrays are paired by index, so the end and duration
            // arrays must be at least as long as the start array or the lookup throws; e.g. starts
            // [a,b], ends [c,d], durations [e,f] give (a,c,e) and (b,d,f).
            var deviceUsageTimeList = screenTime.device_start_time.Select((t, i) => new DeviceUsageTime(t, 
                screenTime.device_end_time[i], 
                screenTime.device_duration[i])).ToList();

            // Internet usage is paired the same way from its own three arrays.
            var internetUsageTimeList = screenTime.internet_start_time.Select((t, i) => new InternetUsageTime(t, 
                screenTime.internet_end_time[i], 
                screenTime.internet_duration[i])).ToList();
            
            // No shared headers are added to this request; only the JWT and the key check apply.
            var restRequest = new RestRequest(EndPointsConfig.ScreenTime(childUuid), Method.POST);

            var usageTime = new UsageTime {device_usage_time = deviceUsageTimeList, internet_usage_time = internetUsageTimeList};
            restRequest.AddJsonBody(usageTime, RestContentType.Json);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }
        
        /// <summary>
        /// close_sessions defaults to false, so other sessions stay signed in unless the caller
        /// asks otherwise.
        /// </summary>
        public async Task<IRestResponse<string>> ChangePassword(string currentPassword, string newPassword, bool isCloseSession = false)
        {
            var restRequest = new RestRequest(EndPointsConfig.ChangePassword, Method.PUT);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(new
            {
                old_password = currentPassword,
                new_password = newPassword,
                close_sessions = isCloseSession
            }, RestContentType.Json);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }
        
        /// <summary>
        /// Called from SetChildToThisDevice with the current battery and volume readings as the
        /// initial device config.
        /// </summary>
        public async Task<IRestResponse<string>> AddDeviceConfig(DeviceConfig deviceConfig, string deviceUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.DeviceConfig(deviceUuid), Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(deviceConfig, RestContentType.Json);
            return await RefreshTokenIfNeeded<string>(restRequest);
        }
        
        /// <summary>
        /// special method for updating battery settings, because this is timer method, i want to only update child uuid
        /// </summary>
        /// <param name="deviceBattery"></param>
        /// <returns></returns>
        public async Task<IRestResponse<object>> UpdateDeviceBatteryConfig(DeviceBattery deviceBattery, string deviceUuid, string profileUuid)
        {
            // PUT to the battery-only route; the body pairs the profile id (null when no local
            // user matched) with the battery reading taken when the timer fired.
            var restRequest = new RestRequest(EndPointsConfig.DeviceBatteryConfig(deviceUuid), Method.PUT);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(new {profile_uuid = profileUuid, battery = deviceBattery}, RestContentType.Json);
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        /// <summary>
        /// special method for updating volume level settings, because we don't have update endpoint on ws part i had to create this..
        /// </summary>
        /// <param name="deviceVolume"></param>
        /// <param name="deviceUuid"></param>
        /// <param name="profileUuid"></param>
        public async Task<IRestResponse<object>> UpdateDeviceVolumeConfig(DeviceVolume deviceVolume, string deviceUuid, string profileUuid)
        {
            // Same shape as the battery update, carrying a volume reading under "volume".
            var restRequest = new RestRequest(EndPointsConfig.DeviceVolumeConfig(deviceUuid), Method.PUT);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(new {profile_uuid = profileUuid, volume = deviceVolume}, RestContentType.Json);
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        public async Task<IRestResponse<object>> SetProfileSettings(string profileUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.ProfileSettings(profileUuid), Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            
            // The interval of 25 is fixed; the two refresh periods send the fields' current
            // values, so a battery period adopted from the server is echoed back.
            restRequest.AddJsonBody(new
            {
                interval = 25,
                battery_refresh_time = _batteryIntervalInSeconds,
                volume_refresh_time = _volumeIntervalInSeconds
            });
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        /// <summary>
        /// Read by the settings timer, whose battery_refresh_time drives the battery timer period.
        /// </summary>
        public async Task<IRestResponse<ProfileSettings>> GetProfileSettings(string profileUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.ProfileSettings(profileUuid), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<ProfileSettings>(restRequest);
        }
        
        public async Task<IRestResponse<Client>> GetClient(string childUuid, bool subUser)
        {
            var restRequest = new RestRequest(EndPointsConfig.Client, Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            // A non-empty childUuid goes out as kid_id for a main user or as subuser_id for a
            // subuser; an empty or null one adds no filter. The non-short-circuit & on the next
            // check evaluates both sides but gives the same result as &&.
            if (!string.IsNullOrEmpty(childUuid) && !subUser)
                restRequest.AddParameter("kid_id", childUuid, ParameterType.QueryString);
            if (!string.IsNullOrEmpty(childUuid) & subUser)
                restRequest.AddParameter("subuser_id", childUuid, ParameterType.QueryString);
            return await RefreshTokenIfNeeded<Client>(restRequest);
        }
        
        public async Task<IRestResponse<Conversations>> GetConversations(string clientId)
        {
            var restRequest = new RestRequest(EndPointsConfig.Conversations(clientId), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Conversations>(restRequest);
        }
        
        public async Task<IRestResponse<Messages>> GetCurrentConversation(string clientId, string conversationId, uint page)
        {
            // The page number is built into the route; paging rules are left to EndPointsConfig
            // and the server.
            var restRequest = new RestRequest(EndPointsConfig.GetCurrentConversation(clientId, conversationId, page), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Messages>(restRequest);
        }
        
        public async Task<IRestResponse<object>> NewMessage(string clientId, string conversationId, string message)
        {
            var restRequest = new RestRequest(EndPointsConfig.NewConversationMessage(clientId, conversationId), Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            // client_time_ms records the send time in milliseconds from this device's clock.
            restRequest.AddJsonBody(new
            {
                text = message,
                client_time_ms = SystemInformation.Timestamp.GetInMilliseconds
            });
            return await RefreshTokenIfNeeded<object>(restRequest);
        }
        
        public async Task<IRestResponse<object>> ChangeMessageState(string clientId, string conversationId, string messageId)
        {
            var restRequest = new RestRequest(EndPointsConfig.ChangeConversationMessageState(clientId, conversationId, messageId), Method.PUT);
            restRequest = SetRequestHeaders(restRequest);
            // Sends a fixed state value of 1 for the given message.
            restRequest.AddJsonBody(new
            {
                state = 1
            });
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        public async Task<IRestResponse<School>> ChangedSchool()
        {
            var restRequest = new RestRequest(EndPointsConfig.School, Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<School>(restRequest);
        }

        public async Task<IRestResponse<object>> ForgotPin()
        {
            var restRequest = new RestRequest(EndPointsConfig.ForgotPin, Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            
            // Transport errors are logged; the response is returned only for 200 and null
            // otherwise.
            var response = await RefreshTokenIfNeeded<object>(restRequest);

            if (!string.IsNullOrEmpty(response.ErrorMessage))
                Log.Instance.Fatal(response.ErrorMessage);

            if (response.StatusCode == HttpStatusCode.OK)
                return response;
            
            return null;
        }

        public async Task<IRestResponse<SchoolKid>> GetSchoolKidToken(string deviceId, string externalId)
        {
            // PATCH to a route built from the device and external ids; the answer is typed as
            // SchoolKid.
            var restRequest = new RestRequest(EndPointsConfig.SchoolKid(deviceId, externalId), Method.PATCH);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<SchoolKid>(restRequest);
        }

        public async Task<IRestResponse<SchoolKid>> DeleteSchoolKidToken(string deviceId)
        {
            var restRequest = new RestRequest(EndPointsConfig.DeleteSchoolKid(deviceId), Method.DELETE);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<SchoolKid>(restRequest);
        }

        public async Task<IRestResponse> AddNewProfile(AddNewProfile addNewProfile)
        {
            var restRequest = new RestRequest(EndPointsConfig.AddNewProfile, Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(addNewProfile, RestContentType.Json);
            return await RefreshTokenIfNeeded<object>(restRequest);
        }

        public async Task<IRestResponse<Request>> GetRequests(string profileUuid)
        {
            var restRequest = new RestRequest(EndPointsConfig.GetRequests(profileUuid), Method.GET);
            restRequest = SetRequestHeaders(restRequest);
            return await RefreshTokenIfNeeded<Request>(restRequest);
        }

        /// <summary>
        /// Returns true only for a 200 answer; the typed body is not read.
        /// </summary>
        public async Task<bool> SetRequest(string requestId, bool accept)
        {
            var restRequest = new RestRequest(EndPointsConfig.AllowBlockRequest(requestId), Method.PUT);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(new
            {
                accept,
            });
            var response = await RefreshTokenIfNeeded<Request>(restRequest);
            return response.StatusCode == HttpStatusCode.OK;
        }

        public async Task<TokenJWT> SocialMediaAuthenticate(SocialMediaProvider socialMediaProvider)
        {
            var restRequest = new RestRequest(EndPointsConfig.UserProvider, Method.POST);
            restRequest = SetRequestHeaders(restRequest);
            restRequest.AddJsonBody(socialMediaProvider, RestContentType.Json);
            // Goes through RefreshTokenIfNeeded, so a 401 here triggers a refresh with whatever
            // user is already stored before the provider token is retried.
            var response = await RefreshTokenIfNeeded<TokenJWT>(restRequest);

            // A 403 with this exact message returns a token with empty strings and false, so
            // callers can tell a disabled social login apart from the null returned for other
            // failures.
            if (response.StatusCode == HttpStatusCode.Forbidden && response.Content.Contains("User has disabled social login"))
            {
                response.Data = new TokenJWT(string.Empty, string.Empty, false, string.Empty);
                return response.Data;
            }

            if (response.StatusCode != HttpStatusCode.OK)
                return null;

            // As in Authenticate, the new token becomes the shared client's authenticator for all
            // later requests.
            _restClient.Authenticator = new JwtAuthenticator(response.Data.token);
            _restClient.PreAuthenticate = true;
            var dbContext = AppContext.Instance;

            // The provider type is stored in the user record's name slot, since no email or user
            // name is known here.
            Repository.Model.User modelUser = new Repository.Model.User(socialMediaProvider.provider_type, response.Data.token,
                response.Data.refresh_token, response.Data.is_subuser, response.Data.owner_id, RemoteState.IsAtSchool);

            dbContext.Add(modelUser, AppContext.Users);
            return response.Data;
        }
        
        /// <summary>
        /// sets repeatable request headers 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static RestRequest SetRequestHeaders(RestRequest request)
        {
            // Reads the stored language on every request, so a language change applies to the next
            // call without rebuilding anything.
            var lang = AppContext.Instance.FindAll<Repository.Model.Lang>(AppContext.Lang).FirstOrDefault();
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (lang != null)
            {
                CultureInfo cultureInfo = new CultureInfo(lang.SelectedLanguage);
                language = cultureInfo.TwoLetterISOLanguageName;
            }

            request.AddOrUpdateParameter("X-SK-Partner", EndPointsConfig.PartnerName, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("X-SK-API-KEY", EndPointsConfig.WsKey, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("X-SK-API-SECRET", EndPointsConfig.WsSecret, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("user-agent", UserAgent.ObderexApiV3, ParameterType.HttpHeader);
            request.AddOrUpdateParameter("Accept-Language", language, ParameterType.HttpHeader);
            // Returns the same request so calls can be written as restRequest =
            // SetRequestHeaders(restRequest).
            return request;
        }
    }
}
