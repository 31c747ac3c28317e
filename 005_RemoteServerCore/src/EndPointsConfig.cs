/*
 * Central table of service addresses and client identity. EndPointsConfig holds the base hosts
 * (Api, WsApi, WebSite and School come from the running program's appSettings, else the literals
 * below), relative paths, builders that put profile, device or client ids into paths, and four
 * settable key strings that start empty. UserAgent works out the OS name, architecture and entry assembly
 * version once, in its static constructor, and builds two identity strings from them on first
 * read.
 */
using System;
using System.Configuration;

namespace RemoteServer.Core
{
    public static class EndPointsConfig
    {
        /// <summary>
        /// These four start empty and can be assigned from anywhere, so code that reads one before
        /// it is set gets an empty string, not null.
        /// </summary>
        public static string WsKey { get; set; } = string.Empty;
        public static string WsSecret { get; set; } = string.Empty;
        public static string AesKeyString { get; set; } = string.Empty;
        public static string AesIvString { get; set; } = string.Empty;

        public static readonly string WebSite = ConfigurationManager.AppSettings["WebSite"] ?? "https://parent.pelnera.example";
        /// <summary>
        /// The relative paths below have no leading slash and begin with a version segment such as
        /// v4.
        /// </summary>
        public static readonly string Api = ConfigurationManager.AppSettings["Api"] ?? "https://api.pelnera.example/api";
        public static readonly string WsApi = ConfigurationManager.AppSettings["WsApi"] ?? "https://cat.pelnera.example/cc";
        public const string UserRegister = "v4/user";
        public const string PasswordForgot = "v4/user/password/forgot";
        public const string PartnerName = "obderex";
        public const string JwtToken = "v4/jwt/token";
        public const string JwtTokenRefresh = "v4/jwt/refresh";
        public const string Client = "v4/client";
        public static string VerifyLogin => "v4/user/verify";
        /// <summary>
        /// Builders insert ids without escaping. ServerConfig of abc gives v4/device/abc/config,
        /// and a null id leaves an empty segment, giving v4/device//config.
        /// </summary>
        public static string ServerConfig(string deviceId) => $"v4/device/{deviceId}/config";
        public static string ChildSet(string profileUuid, string deviceUuid) => $"v4/profile/{profileUuid}/device/{deviceUuid}/attach";
        public static string ChildRemove(string deviceUuid) => $"v4/device/{deviceUuid}/logout";
        public static string ParentRemove(string deviceUuid) => $"v4/device/{deviceUuid}/user/logout";
        public static string HeartBeat(string deviceUuid) => $"v4/device/{deviceUuid}/hb";
        public static string InternetCategoryList(string profileUuid) => $"v4/profile/{profileUuid}/settings/internet/categories-list";
        public static string InternetBlackWhiteList(string profileUuid) => $"v4/profile/{profileUuid}/internet/url";
        public static string InternetVerifyWebsite(string profileUuid) => $"v4/profile/{profileUuid}/verify-website";
        public static string ApplicationsExceptions(string profileUuid) => $"v4/profile/{profileUuid}/settings/applications";
        public static string Applications(string profileUuid) => $"v4/child/{profileUuid}/settings/applications";
        /// <summary>
        /// ScreenTime uses the v3 prefix, as do Childs, Block and ForgotPin.
        /// </summary>
        public static string ScreenTime(string profileUuid) => $"v3/child/{profileUuid}/settings/screentime";
        public static string DeviceConfig(string deviceUuid) => $"v4/device/{deviceUuid}/config/common";
        public static string DeviceBatteryConfig(string deviceUuid) => $"v4/device/{deviceUuid}/config/battery";
        public static string DeviceVolumeConfig(string deviceUuid) => $"v4/device/{deviceUuid}/config/volume";
        public static string ProfileSettings(string profileUuid) => $"v4/profile/{profileUuid}/settings/refresh";
        public static string Conversations(string clientId) => $"v4/client/{clientId}/conversations";
        /// <summary>
        /// The page is a uint placed as the last segment, so page 2 of conversation c1 for client a
        /// gives v4/client/a/conversations/c1/2.
        /// </summary>
        public static string GetCurrentConversation(string clientId, string conversationId, uint page) => $"v4/client/{clientId}/conversations/{conversationId}/{page}";
        public static string NewConversationMessage(string clientId, string conversationId) => $"v4/client/{clientId}/conversations/{conversationId}";
        public static string ChangeConversationMessageState(string clientId, string conversationId, string messageId) => $"v4/client/{clientId}/conversations/{conversationId}/message/{messageId}";
        public static string DeleteSchoolKid(string deviceId) => $"v4/device/{deviceId}/school";
        public static string SchoolKid(string deviceId, string externalId) => $"v4/device/{deviceId}/school/{externalId}";
        public static string GetRequests(string profileUuid) => $"v4/profile/{profileUuid}/requests";
        public static string AllowBlockRequest(string requestId) => $"v4/request/{requestId}";

        /// <summary>
        /// Mutable static fields, unlike the const paths above, so any code can reassign them at
        /// run time.
        /// </summary>
        public static string Childs = "v3/childs";
        public static string DevicePin = "v4/user";
        public static string Block = "v3/block";
        public static string ChangePassword = "v4/user/password/update";
        public static string Avatars = "v4/user/avatars";
        /// <summary>
        /// School holds a full address, not a path relative to Api.
        /// </summary>
        public static string School = ConfigurationManager.AppSettings["School"] ?? "https://mock.address.pl/school";
        public static string AddNewProfile = "v4/profile";
        public static string UserProvider = "v4/user/provider";
        public static string ForgotPin = "v3/user/forgotten-pin";
    }

    public static class UserAgent
    {
        private const string MicrosoftPrefix = "Microsoft ";
        
        private static readonly string Arch;
        private static readonly OperatingSystem OsVersion;
        private static readonly string OsFullName;
        private static readonly string OsName;
        private static readonly Version Osv;
        private static readonly string Osn;
        private static readonly Version AppVersion;
        
        /// <summary>
        /// Lazy caches for the two identity strings, filled on first read.
        /// </summary>
        private static string _edge;
        private static string _obderexApiV3;
        
        /// <summary>
        /// Built once from Osn, Arch and Osv.Build. On a 64-bit OS where Osn is Windows NT 10.0 and
        /// the build is 17763, it gets the segment (Windows NT 10.0; Win64; x64) and ends in
        /// 18.17763. Concurrent first reads may each build the string, but they produce the same
        /// text.
        /// </summary>
        public static string Edge => _edge ?? (_edge = $"Mozilla/5.0 ({Osn}; {Arch}) " +  
                                            $"AppleWebKit/537.36 (KHTML, like Gecko) Chrome/70.0.3538.102 Safari/537.36 " +  
                                            $"Edge/18.{Osv.Build}");

        public static string ObderexApiV3 => _obderexApiV3 ?? (_obderexApiV3 = $"Obderex Windows ({AppVersion}; Windows {Osv}; http://www.obderex.example) Obderex");

        /// <summary>
        /// Fields are assigned in this order because later ones read earlier ones: OsName needs
        /// OsFullName, and Osn needs both OsName and Osv.
        /// </summary>
        static UserAgent()
        {
            Arch = Environment.Is64BitOperatingSystem ? "Win64; x64" : "Win32; x86";
            OsVersion = Environment.OSVersion;
            OsFullName = OsVersion.VersionString;
            OsName = OsFullName.Replace(MicrosoftPrefix, "");
            Osv = OsVersion.Version;
            // Removes the build and revision. With OsName Windows NT 10.0.17763.0 and Osv
            // 10.0.17763.0, the result is Windows NT 10.0; if that text is not found, the name
            // stays whole.
            Osn = OsName.Replace($".{Osv.Build}.{Osv.Revision}", "");
            // GetEntryAssembly returns null when there is no managed entry point, and in that case
            // the version comes from the executing assembly.
            AppVersion = (System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).GetName().Version;
        }
    }
}
