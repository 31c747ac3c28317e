using System.Collections.Generic;

namespace NetworkFilter {
    public class WhiteList {
        public static List<string> DomainList { get; }
            = new List<string>
            {
                "localhost",
                "cdnjs.cloudflare.com",
                "openstreetmap.org",
                "vivaldi.net",
                "firefox.com",
                "opera.com",
                "microsoft.com",
                "windowsupdate.com",
                "aspnetcdn.com",
                "s-microsoft.com",
                "live.com",
                "msdn.com",
                "gfx.ms",
                "geforce.com",
                "nvidia.com",
                "intel.com",
                "amd.com",
                "googleapis.com",
                "google-analytics.com",
                "gstatic.com",
                "googleusercontent.com",
                "filter-vendor.example",
                "storage.filter-vendor.example",
                "edu.pl",
                "gov.pl",
                "ghostery.com",
                "client-cf.dropbox.com",
                "mdn.com"
            };
    }
}
