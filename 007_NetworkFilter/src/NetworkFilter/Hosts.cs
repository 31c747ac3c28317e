/*
 * Supplies two fixed host lists: wildcard host patterns from GetAllowedHosts, and hosts-file lines
 * from GetHosts that pair search and video domains with values read from SafeSearch.Instance. Both
 * methods build a new list on each call and keep no state between calls. HostsEditor.Add appends
 * the GetHosts lines to the Windows hosts file. HostsEditor.Clean calls GetHosts again and drops
 * every file line that exactly equals one of the returned lines. Because the match is exact,
 * GetHosts must produce the same text during Clean as it did during Add, down to the spacing and
 * the SafeSearch values.
 */
using System.Collections.Generic;
using System.Linq;

namespace NetworkFilter
{
    /// <summary>
    /// Holds no fields, and both methods are static. Each call builds its result from literals, and
    /// GetHosts also reads SafeSearch.Instance. A caller may therefore change a returned list
    /// without affecting what the next call returns.
    /// </summary>
    public class Hosts
    {
        /// <summary>
        /// Returns patterns that each begin with an asterisk followed by a domain or domain suffix.
        /// Nothing in this method interprets the asterisk, so how it is matched against a host is
        /// decided by whichever code consumes the list.
        /// </summary>
        public static List<string> GetAllowedHosts()
        {
            // Entries keep their written order and include repeats. For example, *microsoft.com,
            // *azureedge.net, *aspnetcdn.com, *optimizely.com and *docs.google.com each appear
            // twice. As a result, Count is larger than the number of distinct patterns, and a
            // caller that needs distinct values has to remove the repeats itself.
            return new List<string>
            {
                "*ose.gov.pl",
                "*dropbox.com",
                "*microsoft.com",
                "*teams.microsoft.com",
                "*microsoftonline.com",
                "*slack.com",
                "*oracle.com",
                "*outlook.com",
                "*office.com",
                "*office365.com",
                "*office.net",
                "*onedrive.com",
                "*sharepoint.com",
                "*optimizely.com",
                "*microsoftonline.com",
                "*production.us.trafficmanager.net",
                "*microsoft.com",
                "*live.com",
                "*oneclient.sfx.ms",
                "*sharepointonline.com",
                "*spoprod-a.akamaihd.net",
                "*prod.msocdn.com",
                "*svc.ms",
                "*lync.com",
                "*broadcast.skype.com",
                "*skypeforbusiness.com",
                "*sfbassets.com",
                "*skypemaprdsitus.trafficmanager.net",
                "*windowsupdate.com",
                "*msecnd.net",
                "*aspnetcdn.com",
                "*live.net",
                "*aka.ms",
                "*akadns.net",
                "*azure.net",
                "*windows.com",
                "*windows.net",
                "*msedge.net",
                "*mstea.ms",
                "*skypeassets.com",
                "*azureedge.net",
                "*tenor.com",
                "*microsoftstream.com",
                "*assets-yammer.com",
                "*azureedge.net",
                "*onenote.com",
                "*onenote.net",
                "*aspnetcdn.com",
                "*optimizely.com",
                "*msappproxy.net",
                "*msftidentity.com",
                "*msidentity.com",
                "*windowsazure.com",
                "*microsoftazuread-sso.com",
                "*microsoftonline-p.net",
                "*msauth.net",
                "*msauthimages.net",
                "*msftauth.net",
                "*msftauthimages.net",
                "*phonefactor.net",
                "*visualstudio.com",
                "*cloudapp.net",
                "*staffhub.ms",
                "*gfx.ms",
                "*appex.bing.com",
                "*msn.com",
                "*appex-rf.msn.com",
                "*getmicrosoftkey.com",
                "*atdmt.com",
                "*yammer.com",
                "*yammerusercontent.com",
                "*sway-cdn.com",
                "*sway-extensions.com",
                "*sway.com",
                "*google.com", // Google
                "*accounts.google.com",
                "*googledrive.com",
                "*drive.google.com",
                "*docs.google.com",
                "*docs.google.com",
                "*c.docs.google.com",
                "*sheets.google.com",
                "*slides.google.com",
                "*talk.google.com",
                "*takeout.google.com",
                "*gg.google.com",
                "*script.google.com",
                "*ssl.google-analytics.com",
                "*video.google.com",
                "*s.ytimg.com",
                "*apis.google.com",
                "*clients.google.com",
                "*googleapis.com", // Google
                "*googleusercontent.com",
                "*gstatic.com",
                "*gvt1.com",
                "*client-channel.google.com",
                "*clients.google.com",
                "*inputtools.google.com"
            };
        }

        /// <summary>
        /// Builds the lines that HostsEditor.Add writes and HostsEditor.Clean later removes. Each
        /// line is a SafeSearch value followed by host names, and the hosts file format reads the
        /// first field as the address that the names on that line resolve to. The Google value
        /// serves every Google country domain and the YouTube line, the Bing value serves bing.com,
        /// and the DuckDuckGo value serves duckduckgo.com. SafeSearch.Instance is read at call
        /// time, so Clean only recognises lines whose values still match the ones used by Add. A
        /// null value concatenates as an empty string, so that line would then start with the
        /// separating spaces.
        /// </summary>
        public static List<string> GetHosts()
        {
            return (SafeSearch.Instance.GoogleSafeSearch + @"  google.com www.google.com
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ad www.google.ad
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ae www.google.ae
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.af www.google.com.af
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ag www.google.com.ag
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ai www.google.com.ai
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.al www.google.al
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.am www.google.am
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ao www.google.co.ao
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ar www.google.com.ar
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.as www.google.as
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.at www.google.at
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.au www.google.com.au
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.az www.google.az
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ba www.google.ba
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.bd www.google.com.bd
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.be www.google.be
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bf www.google.bf
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bg www.google.bg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.bh www.google.com.bh
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bi www.google.bi
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bj www.google.bj
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.bn www.google.com.bn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.bo www.google.com.bo
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.br www.google.com.br
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bs www.google.bs
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.bt www.google.bt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.bw www.google.co.bw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.by www.google.by
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.bz www.google.com.bz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ca www.google.ca
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cd www.google.cd
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cf www.google.cf
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cg www.google.cg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ch www.google.ch
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ci www.google.ci
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ck www.google.co.ck
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cl www.google.cl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cm www.google.cm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cn www.google.cn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.co www.google.com.co
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.cr www.google.co.cr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.cu www.google.com.cu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cv www.google.cv
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.cy www.google.com.cy
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cz www.google.cz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.de www.google.de
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.dj www.google.dj
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.dk www.google.dk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.dm www.google.dm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.do www.google.com.do
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.dz www.google.dz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ec www.google.com.ec
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ee www.google.ee
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.eg www.google.com.eg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.es www.google.es
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.et www.google.com.et
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.fi www.google.fi
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.fj www.google.com.fj
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.fm www.google.fm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.fr www.google.fr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ga www.google.ga
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ge www.google.ge
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gg www.google.gg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.gh www.google.com.gh
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.gi www.google.com.gi
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gl www.google.gl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gm www.google.gm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gp www.google.gp
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gr www.google.gr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.gt www.google.com.gt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.gy www.google.gy
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.hk www.google.com.hk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.hn www.google.hn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.hr www.google.hr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ht www.google.ht
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.hu www.google.hu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.id www.google.co.id
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ie www.google.ie
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.il www.google.co.il
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.im www.google.im
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.in www.google.co.in
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.iq www.google.iq
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.is www.google.is
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.it www.google.it
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.je www.google.je
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.jm www.google.com.jm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.jo www.google.jo
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.jp www.google.co.jp
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ke www.google.co.ke
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.kh www.google.com.kh
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ki www.google.ki
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.kg www.google.kg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.kr www.google.co.kr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.kw www.google.com.kw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.kz www.google.kz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.la www.google.la
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.lb www.google.com.lb
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.li www.google.li
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.lk www.google.lk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ls www.google.co.ls
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.lt www.google.lt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.lu www.google.lu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.lv www.google.lv
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ly www.google.com.ly
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ma www.google.co.ma
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.md www.google.md
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.me www.google.me
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mg www.google.mg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mk www.google.mk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ml www.google.ml
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.mm www.google.com.mm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mn www.google.mn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ms www.google.ms
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.mt www.google.com.mt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mu www.google.mu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mv www.google.mv
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.mw www.google.mw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.mx www.google.com.mx
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.my www.google.com.my
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.mz www.google.co.mz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.na www.google.com.na
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.nf www.google.com.nf
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ng www.google.com.ng
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ni www.google.com.ni
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ne www.google.ne
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.nl www.google.nl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.no www.google.no
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.np www.google.com.np
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.nr www.google.nr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.nu www.google.nu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.nz www.google.co.nz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.om www.google.com.om
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.pa www.google.com.pa
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.pe www.google.com.pe
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.pg www.google.com.pg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ph www.google.com.ph
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.pk www.google.com.pk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.pl www.google.pl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.pn www.google.pn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.pr www.google.com.pr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ps www.google.ps
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.pt www.google.pt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.py www.google.com.py
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.qa www.google.com.qa
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ro www.google.ro
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ru www.google.ru
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.rw www.google.rw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.sa www.google.com.sa
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.sb www.google.com.sb
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sc www.google.sc
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.se www.google.se
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.sg www.google.com.sg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sh www.google.sh
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.si www.google.si
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sk www.google.sk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.sl www.google.com.sl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sn www.google.sn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.so www.google.so
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sm www.google.sm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.sr www.google.sr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.st www.google.st
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.sv www.google.com.sv
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.td www.google.td
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tg www.google.tg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.th www.google.co.th
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.tj www.google.com.tj
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tk www.google.tk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tl www.google.tl
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tm www.google.tm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tn www.google.tn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.to www.google.to
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.tr www.google.com.tr
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.tt www.google.tt
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.tw www.google.com.tw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.tz www.google.co.tz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.ua www.google.com.ua
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ug www.google.co.ug
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.uk www.google.co.uk
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.uy www.google.com.uy
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.uz www.google.co.uz
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.vc www.google.com.vc
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.ve www.google.co.ve
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.vg www.google.vg
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.vi www.google.co.vi
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.com.vn www.google.com.vn
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.vu www.google.vu
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.ws www.google.ws
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.rs www.google.rs
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.za www.google.co.za
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.zm www.google.co.zm
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.co.zw www.google.co.zw
" + SafeSearch.Instance.GoogleSafeSearch + @"  google.cat www.google.cat
" + SafeSearch.Instance.GoogleSafeSearch + @"  youtube.com www.youtube.com m.youtube.com youtubei.googleapis.com youtube.googleapis.com youtube-nocookie.com www.youtube-nocookie.com
" + SafeSearch.Instance.BingSafeSearch + @" bing.com www.bing.com
" + SafeSearch.Instance.DuckDuckGoSafeSearch + " duckduckgo.com www.duckduckgo.com"
                ).Split(new char[] {'\r', '\n'}, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
