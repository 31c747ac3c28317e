/*
 * Holds the string names of the messages exchanged between the service and its clients. Each
 * constant's value is spelled exactly like its identifier, so the text carried is the name used in
 * code.
 */
namespace BackgroundService
{
    /// <summary>
    /// These are const fields, so their values are copied at compile time into every assembly that
    /// references them. Changing a value requires rebuilding those assemblies, or they keep using
    /// the old text.
    /// </summary>
    public static class SignalType
    {
        /// <summary>
        /// Every value in this list is distinct. A new entry must use a string not already present,
        /// or two constants would become the same name and could no longer be told apart.
        /// </summary>
        public const string VerifyLogin = "VerifyLogin";
        public const string RegisterUser = "RegisterUser";
        public const string ForgotPassword = "ForgotPassword";
        public const string GetPin = "GetPin";
        public const string ForgotPin = "ForgotPin";
        public const string GetUser = "GetUser";
        /// <summary>
        /// GetLang, AddLang and UpdateLang follow the same Get/Add/Update pattern as the filter and
        /// safe-search entries below, with one constant per operation rather than one per resource.
        /// </summary>
        public const string GetLang = "GetLang";
        public const string AddLang = "AddLang";
        public const string UpdateLang = "UpdateLang";
        public const string Authenticate = "Authenticate";
        public const string InitOrRefreshCatSettings = "InitOrRefreshCatSettings";
        public const string DeleteAllUsersAndLocalUsers = "DeleteAllUsersAndLocalUsers";
        public const string RemoveChildFromThisDevice = "RemoveChildFromThisDevice";
        public const string GetChildren = "GetChildren";
        public const string GetAvatars = "GetAvatars";
        public const string SetConfigKeys = "SetConfigKeys";
        public const string GetLocalAccounts = "GetLocalAccounts";
        /// <summary>
        /// GetCurrentChildren differs from GetChildren only by the Current prefix, as
        /// GetCurrentConversation does from GetConversation. Each is a separate name and must be
        /// spelled out in full.
        /// </summary>
        public const string GetCurrentChildren = "GetCurrentChildren";
        public const string GetAllLocalUsers = "GetAllLocalUsers";
        public const string SetChildToThisDevice = "SetChildToThisDevice";
        public const string DeleteLocalUser = "DeleteLocalUser";
        public const string GetFilter = "GetFilter";
        public const string GetSafeSearch = "GetSafeSearch";
        public const string AddFilter = "AddFilter";
        public const string AddSafeSearch = "AddSafeSearch";
        public const string UpdateFilter = "UpdateFilter";
        public const string UpdateSafeSearch = "UpdateSafeSearch";
        public const string ChangePassword = "ChangePassword";
        public const string GetCategories = "GetCategories";
        public const string SetCategories = "SetCategories";
        public const string GetBlackWhiteList = "GetBlackWhiteList";
        public const string SetBlackWhiteList = "SetBlackWhiteList";
        public const string DeleteBlackWhiteUrl = "DeleteBlackWhiteUrl";
        public const string VerifyWebsite = "VerifyWebsite";
        public const string GetApplications = "GetApplications";
        public const string UpdateApplication = "UpdateApplication";
        public const string AddLocalUser = "AddLocalUser";
        public const string UpdateLocalUser = "UpdateLocalUser";
        public const string GetScreenTime = "GetScreenTime";
        public const string SetScreenTime = "SetScreenTime";
        /// <summary>
        /// EnabledFilter and EnabledSafeSearch use an Enabled prefix rather than Get or Set, so
        /// their exact spelling matters wherever they are matched.
        /// </summary>
        public const string EnabledFilter = "EnabledFilter";
        public const string EnabledSafeSearch = "EnabledSafeSearch";
        public const string InitProxy = "InitProxy";
        public const string IsDeviceAtSchool = "IsDeviceAtSchool";
        public const string ChangedSchool = "ChangedSchool";
        public const string DeleteUser = "DeleteUser";
        public const string SetToken = "SetToken";
        /// <summary>
        /// DeleteAllDeviceAtSchoolStatus and AddDeviceAtSchoolStatus pair with IsDeviceAtSchool
        /// above, spread across the list rather than grouped.
        /// </summary>
        public const string DeleteAllDeviceAtSchoolStatus = "DeleteAllDeviceAtSchoolStatus";
        public const string DeleteSchoolKidToken = "DeleteSchoolKidToken";
        public const string AddUser = "AddUser";
        public const string AddDeviceAtSchoolStatus = "AddDeviceAtSchoolStatus";
        public const string GetKidToken = "GetKidToken";
        public const string GetCurrentConversation = "GetCurrentConversation";
        public const string ChangeMessageState = "ChangeMessageState";
        public const string GetConversation = "GetConversation";
        public const string NewMessage = "NewMessage";
        public const string GetClient = "GetClient";
        public const string GetConfigKeys = "GetConfigKeys";
        public const string SetApplication = "SetApplication";
        public const string AddNewProfile = "AddNewProfile";
        public const string SocialMediaAuth = "SocialMediaAuth";
        public const string GetCurrentUserSid = "GetCurrentUserSid";
        public const string SetCurrentUserSid = "SetCurrentUserSid";
        public const string GetRequests = "GetRequests";
        public const string SetRequests = "SetRequests";
        public const string RefreshApp = "RefreshApp";
        /// <summary>
        /// Order carries no meaning for const fields, so new entries need not be appended after
        /// this one.
        /// </summary>
        public const string IsAlive = "IsAlive";
    }
}
