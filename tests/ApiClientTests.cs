using System;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Threading.Tasks;
using RemoteServer.Algorithms;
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
            // The exchange's modulus is the 2048-bit group prime.
            Assert.True(BigInteger.Parse(DiffieHellman.GetConfigRequest("device").device_public) > BigInteger.Pow(2, 2047));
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

            // A refresh the server refuses leaves the call's own answer.
            _server.ExpireTokens();
            lock (_server.State)
                _server.State.refresh_tokens.Clear();
            Assert.Equal(HttpStatusCode.Unauthorized, (await ApiClient.Instance.GetChildren()).StatusCode);
        }
    }
}
