using System.Linq;
using Repository.Model;
using Xunit;
using AppContext = Repository.AppContext;

namespace Tests
{
    public class RepositoryTests : TempFolder
    {
        [Fact]
        public void AppContextStoresFindsUpdatesAndDeletesARecord()
        {
            var db = AppContext.Instance;
            db.Add(new User("parent@example.org", "token", "refresh", false, "owner"), AppContext.Users);

            var stored = db.FirstOrDefault<User>(AppContext.Users);
            Assert.Equal("parent@example.org", stored.Username);

            stored.Token = "new-token";
            db.Update(stored, AppContext.Users);
            Assert.Equal("new-token", db.FindAll<User>(AppContext.Users).Single().Token);

            db.Delete<User>(stored.Id, AppContext.Users);
            Assert.Empty(db.FindAll<User>(AppContext.Users));
        }
    }
}
