using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RemoteServer.Core;
using RemoteServerStandIn;
using Xunit;
using AppContext = Repository.AppContext;

namespace Tests
{
    [Collection("remote")]
    public class ApiClientTests : TempFolder
    {
        private readonly StandInServer _server;

        public ApiClientTests(RemoteServerFixture fixture) => _server = fixture.Server;

        [Fact]
        public async Task GetConfigRecoversTheServersKeysThroughDiffieHellman()
        {
            var keys = await ApiClient.Instance.GetConfig();

            Assert.Equal(_server.State.api_key, keys.api_key);
            Assert.Equal(_server.State.api_secret, keys.api_secret);
            Assert.Equal(_server.State.encrypt_key, keys.encrypt_key);
            Assert.Equal(_server.State.encrypt_iv, keys.encrypt_iv);
        }

        [Fact]
        public async Task AnExpiredTokenIsRefreshedTheCallRetriedAndTheNewTokenStored()
        {
            lock (_server.State)
                _server.State.accounts.Add(new Account { login = "refresh@example.org", password = "secret", pin = "1234" });
            var signIn = await ApiClient.Instance.Authenticate("refresh@example.org", "secret");
            _server.ExpireTokens();

            var children = await ApiClient.Instance.GetChildren();

            Assert.Equal(HttpStatusCode.OK, children.StatusCode);
            var stored = AppContext.Instance.FindAll<Repository.Model.User>(AppContext.Users).Single().Token;
            Assert.NotEqual(signIn.Data.token, stored);
            Assert.True(_server.State.tokens[stored].expires > DateTime.UtcNow);
            Assert.True(ApiClient.Instance.NeedRefreshToken);
        }
    }
}
