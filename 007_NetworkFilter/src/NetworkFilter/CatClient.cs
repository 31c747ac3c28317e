using RemoteServer.Core;
using Repository;
using Repository.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ApplicationWatcher;
using Logger;
using Newtonsoft.Json;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Models;
using AppContext = Repository.AppContext;

namespace NetworkFilter
{
    public class CatClient
    {
        private User _user;

        public static CatClient Instance { get; } = new CatClient();

        public LocalUser LocalUser { get; private set; }

        /// <summary>
        /// Cache of url accepted by Cat-Client (white-listed)
        /// </summary>
        private readonly DomainCache _whiteListCache = new DomainCache(4096, 30);

        /// <summary>
        /// Cache of urls rejected by Cat-Client (black-listed)
        /// </summary>
        private readonly DomainCache _blackListCache = new DomainCache(4096, 30, true);

        private readonly HttpClient _client = new HttpClient();

        private CatClient()
        {
            _apiClient = ApiClient.Instance;
        }

        private const int IgnoreImagesBelow = 4096; // Images files are ignored if they are smaller than this value (in bytes)

        public async Task<bool> InitOrRefreshSettings()
        {
            var configKeysLoaded = await Config.SetConfigKeys();
            var appContext = AppContext.Instance;
            string currentSid = appContext.FirstOrDefault<CurrentUser>(AppContext.CurrentSid).Sid;
            LocalUser = appContext.FindAll<LocalUser>(AppContext.LocalUsers).FirstOrDefault(u => u.Sid == currentSid && u.IsAtSchool == RemoteState.IsAtSchool);
            _user = appContext.FindAll<User>(AppContext.Users).FirstOrDefault(u => u.IsAtSchool == RemoteState.IsAtSchool);
            var filter = appContext.FindAll<Repository.Model.Filter>(AppContext.Filter).FirstOrDefault();
            var safeSearch = appContext.FindAll<Repository.Model.SafeSearch>(AppContext.SafeSearch).FirstOrDefault();
            if (filter == null)
            {
                appContext.Add(new Repository.Model.Filter(true), AppContext.Filter);
                Filter.EnabledFilter = true;
            }
            else
            {
                Filter.EnabledFilter = filter.IsEnabled;
            }



            if (LocalUser != null)
            {
                HostsEditor.Add();
                if (safeSearch == null)
                {
                    appContext.Add(new Repository.Model.SafeSearch(true), AppContext.SafeSearch);
                    SafeSearch.Instance.EnabledSafeSearch = true;
                }
                else
                {
                    SafeSearch.Instance.EnabledSafeSearch = safeSearch.IsEnabled;
                }
                ProgramManager.Instance.Start(LocalUser.ChildUuid);
                
            }
            else
            {
                SafeSearch.Instance.EnabledSafeSearch = false;
                ProgramManager.Instance.Stop();
                HostsEditor.Clean();
            }

            return configKeysLoaded;
        }
        public void RefreshBlockedAllowsApps()
        {

            if (SafeSearch.Instance.EnabledSafeSearch)
            {
                var appContext = AppContext.Instance;
                string currentSid = appContext.FirstOrDefault<CurrentUser>(AppContext.CurrentSid).Sid;
                LocalUser = appContext.FindAll<LocalUser>(AppContext.LocalUsers).FirstOrDefault(u => u.Sid == currentSid && u.IsAtSchool == RemoteState.IsAtSchool);

                ProgramManager.Instance.AllowAll();
                ProgramManager.Instance.BlockNotAllowed(LocalUser?.ChildUuid);
            }
        }

        public void AllowAllApps()
        {
            ProgramManager.Instance.AllowAll();
        }
        public bool Filter_UriValidationFast(Uri uri, SessionEventArgs e)
        {
            if (uri == null)
                return true;

            if (!e.HttpClient.Request.Headers.HeaderExists("User-Agent"))
                return true;

            // Check if the URL is white-listed
            lock (_whiteListCache)
            {
                if (_whiteListCache.Contains(uri))
                    return true;
            }

            // check if the URI is an XML
            string localPath = e.HttpClient.Request.RequestUri.LocalPath; // Does not contain url parameters
            if (localPath.EndsWith(".xml") || localPath.EndsWith(".ico"))
                return true;

            if (_blackListCache.Contains(uri))
            {
                e.Ok(_blackListCache.Response);
                return true;
            }
            return false;
        }

        public bool Filter_SmallImagesWhiteListing(SessionEventArgs e)
        {
            // Images files are ignored if they are smaller than this value (in bytes)
            if (e.HttpClient.Response.HasBody && e.HttpClient.Response.ContentLength < IgnoreImagesBelow
                && e.HttpClient.Response.ContentType != "image/x-icon")
            {
                lock (_whiteListCache)
                {
                    _whiteListCache.Add(e.HttpClient.Request.RequestUri);
                }
                return true;
            }
            return false;
        }

        public void Filter_UriValidationFull(Uri uri, SessionEventArgs e)
        {
            SiteCategory response = ValidateUrlAsync(uri, LocalUser?.ChildUuid).Result;
            if (response?.ValidationState == ValidationState.Allowed || response?.ValidationState == ValidationState.WhiteListed)
            {
                lock (_whiteListCache)
                {
                    _whiteListCache.Add(uri);
                }
            }
            else
            {
                var body = GetLockScreenHtml();
                if (body == null)
                    return;
                e.Ok(body);
                _blackListCache.Add(uri, body);
            }
        }


        public event EventHandler<WhiteListEventArgs> WhiteListCheck;


        /// <summary>
        /// Block for OBDEREX Validation, if the website is white-lusted it will be not tested
        /// </summary>
        /// <returns>Info with is webstite valied or not</returns>
        public async Task<SiteCategory> ValidateUrlAsync(Uri uri, string childUuid)
        {
            if (GetWhiteListing(uri))
            {
                return new SiteCategory(ValidationState.WhiteListed);
            }
            if (childUuid == null)
            {
                return new SiteCategory(ValidationState.Invalid);
            }
            var request = GetRequest(HttpMethod.Get, RequestUri(EndPointsConfig.WsApi), new Dictionary<string, string>
            {
                ["Connection"] = "Keep-Alive",
                ["UserAction"] = "1",
                ["Mode"] = "0",
                ["Request"] = uri.ToString(),
                ["UserId"] = childUuid,
                ["X-SK-Partner"] = EndPointsConfig.PartnerName,
                ["X-SK-SIGNATURE"] = SignValidationRequest(uri, childUuid),
                ["X-SK-API-KEY"] = EndPointsConfig.WsKey,
                ["X-SK-API-SECRET"] = EndPointsConfig.WsSecret
            });

            AcceptJson(request);
            HttpResponseMessage response = null;

            try
            {
                response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return new SiteCategory(response.Headers);
                }
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.Message);
            }
            finally
            {
                request?.Dispose();
                response?.Dispose();
            }
            return new SiteCategory(ValidationState.Invalid);



        }
        private static void AcceptJson(HttpRequestMessage request)
        {
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(RestContentType.Json));
        }

        /// <summary>
        /// White-listing a site
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private bool GetWhiteListing(Uri uri)
        {
            if (WhiteListCheck == null)
                return false;
            var args = new WhiteListEventArgs(uri);
            WhiteListCheck.Invoke(this, args);
            return args.IsWhiteListed;
        }
        /// <summary>
        /// Sign a request for SK validation
        /// </summary>
        /// <param name="uri">url of your request</param>
        /// <param name="profileId">id of profile</param>
        /// <returns></returns>
        private static string SignValidationRequest(Uri uri, string profileId)
        {
            string signatureKeyString = $"<url>{uri}</url><uuid>{profileId}</uuid><action>1</action>";
            using (var hmacsha256 = new HMACSHA256(Encoding.UTF8.GetBytes(EndPointsConfig.AesKeyString)))
                return BitConverter.ToString(hmacsha256.ComputeHash(Encoding.UTF8.GetBytes(signatureKeyString))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Html code for site rejection
        /// </summary>
        /// <returns></returns>
        public string GetLockScreenHtml()
        {
            return File.ReadAllText("Assets/Block/block.html", Encoding.UTF8);
        }

        private HttpRequestMessage GetRequest(HttpMethod method, Uri uri, Dictionary<string, string> headers = null, Dictionary<string, string> data = null)
        {
            var request = new HttpRequestMessage(method, uri);
            request.Headers.Clear();
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            request.Headers.Add("User-Agent", UserAgent.ObderexApiV3);
            if (data != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, RestContentType.Json);
            }
            return request;
        }


        private static Uri RequestUri(params string[] parts)
        {
            return new Uri(UrlCombine(parts));
        }

        private static string UrlCombine(params string[] parts)
        {
            return string.Join("/", parts.Select(i => i.Trim('/')));
        }
        private static ApiClient _apiClient = null;
    }
}
