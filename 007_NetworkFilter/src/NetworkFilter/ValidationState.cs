namespace NetworkFilter
{
    public enum ValidationState {
        WhiteListed = -2,
        Invalid = -1,
        Allowed = 0,
        InternetAccessForbidden = 100,
        CategoryBlockedAdmin = 110,
        CategoryBlockedCustom = 111,
        CategoryBlockedGlobal = 112,
        UrlBlockedAdmin = 120,
        UrlBlockedCustom = 121,
        UrlBlockedGlobal = 122,
        IpReputationCheckFailed = 200,
        UnknownUser = 300,
    }
}
