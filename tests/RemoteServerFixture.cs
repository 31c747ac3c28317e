using System;
using RemoteServerStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the remote-server stand-in once on http://127.0.0.1:8090/ (where tests/App.config points the
    /// program). Tests join with [Collection("remote")], take RemoteServerFixture in their constructor, seed
    /// fixture.Server.State (profiles, applications, categories...; lock it while changing it) and read what
    /// was posted from it; fixture.Server.ExpireTokens() makes the issued tokens expire.
    /// </summary>
    public class RemoteServerFixture : IDisposable
    {
        public StandInServer Server { get; } = new StandInServer("http://127.0.0.1:8090/", null);

        public RemoteServerFixture() => Server.Start();

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("remote")]
    public class RemoteCollection : ICollectionFixture<RemoteServerFixture> { }
}
