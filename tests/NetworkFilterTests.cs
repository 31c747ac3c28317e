using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApplicationWatcher;
using NetworkFilter;
using Newtonsoft.Json.Linq;
using RemoteServer.Core;
using RemoteServerStandIn;
using Repository.Model;
using Xunit;
using AppContext = Repository.AppContext;

namespace Tests
{
    [Collection("remote")]
    public class NetworkFilterTests : TempFolder
    {
        private const string Sid = "S-1-5-21-1000";
        private const string HostsFile = "system32/drivers/etc/hosts";
        private readonly StandInServer _server;

        public NetworkFilterTests(RemoteServerFixture fixture) => _server = fixture.Server;

        public override void Dispose()
        {
            ProgramManager.Instance.Stop();
            base.Dispose();
        }

        /// <summary>A signed-in parent, and a child profile on the current account, as the service reads them.</summary>
        private async Task<Profile> ChildProfileAsync(params JObject[] applications)
        {
            var login = Guid.NewGuid() + "@example.org";
            var profile = new Profile { name = "kid", applications = new List<JObject>(applications) };
            lock (_server.State)
            {
                _server.State.accounts.Add(new Account { login = login, password = "secret", pin = "1234" });
                _server.State.profiles.Add(profile);
            }
            await ApiClient.Instance.Authenticate(login, "secret");
            AppContext.Instance.Add(new CurrentUser(Sid), AppContext.CurrentSid);
            AppContext.Instance.Add(new LocalUser(Sid, profile.uuid), AppContext.LocalUsers);
            Directory.CreateDirectory(Path.GetDirectoryName(HostsFile));
            File.WriteAllText(HostsFile, "127.0.0.1 mine.example\n");
            return profile;
        }

        [Fact]
        public async Task TheProxyAnswersABlockedSiteWithTheLockPageAndPassesAllowedAndWhiteListedSites()
        {
            var profile = await ChildProfileAsync();
            lock (_server.State)
            {
                profile.categories_list.Add(new JObject { ["category_id"] = 7, ["name"] = "adult", ["is_blocked"] = true });
                _server.State.sites["blocked.example"] = new Site { category_group_id = 7, category_group_name = "adult" };
                _server.State.sites["localhost"] = new Site { category_group_id = 7, category_group_name = "adult" };
            }
            Directory.CreateDirectory("Assets/Block");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/Block/block.html"), "Assets/Block/block.html");
            var origin = new HttpListener { Prefixes = { "http://127.0.0.1:8091/", "http://localhost:8091/" } };
            origin.Start();
            Task.Run(() =>
            {
                for (var context = origin.GetContext(); ; context = origin.GetContext())
                    using (var output = context.Response.OutputStream)
                        output.Write(Encoding.UTF8.GetBytes("origin page"), 0, 11);
            });
            await CatClient.Instance.InitOrRefreshSettings();
            Proxy.Instance.StartProxy();
            try
            {
                string Get(string url) => new WebClient { Proxy = new WebProxy("http://127.0.0.1:8087"), Headers = { ["User-Agent"] = "Tests" } }.DownloadString(url);

                Assert.Equal(File.ReadAllText("Assets/Block/block.html"), Get("http://blocked.example/page"));
                Assert.Equal("origin page", Get("http://127.0.0.1:8091/"));
                Assert.Equal("origin page", Get("http://localhost:8091/"));
            }
            finally
            {
                Proxy.Instance.Stop();
                origin.Close();
                // The proxy's timer sets the working folder to the service's own every 5 s: stop it for the other tests.
                ((Timer)typeof(Proxy).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Proxy.Instance)).Dispose();
            }
        }

        [Fact]
        public async Task SafeSearchLinesGoIntoTheHostsFileWithAChildProfileAndAreCleanedWithoutOne()
        {
            await ChildProfileAsync();

            await CatClient.Instance.InitOrRefreshSettings();
            Assert.Contains(NetworkFilter.SafeSearch.Instance.BingSafeSearch + " bing.com www.bing.com", File.ReadAllLines(HostsFile));

            AppContext.Instance.DeleteAll<LocalUser>(AppContext.LocalUsers);
            await CatClient.Instance.InitOrRefreshSettings();
            Assert.Equal(new[] { "127.0.0.1 mine.example" }, File.ReadAllLines(HostsFile));
        }

        [Fact]
        public async Task ProgramManagerEndsTheProfilesDisabledApplicationsAndLeavesAllowedOnes()
        {
            JObject App(string name, bool disabled) => new JObject { ["disabled"] = disabled, ["shop_id"] = name, ["app_name"] = name, ["platform"] = "windows", ["time_limit"] = false };
            var profile = await ChildProfileAsync(App("blockedapp", true), App("allowedapp", false));
            File.Copy("/bin/sleep", "blockedapp");
            File.Copy("/bin/sleep", "allowedapp");
            var blocked = Process.Start(Path.GetFullPath("blockedapp"), "60");
            var allowed = Process.Start(Path.GetFullPath("allowedapp"), "60");
            try
            {
                ProgramManager.Instance.Start(profile.uuid);

                Assert.True(blocked.WaitForExit(5000));
                Assert.False(allowed.HasExited);
            }
            finally
            {
                allowed.Kill();
                if (!blocked.HasExited) blocked.Kill();
            }
        }
    }
}
