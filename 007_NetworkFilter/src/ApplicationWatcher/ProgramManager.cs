using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RemoteServer.Core;
using AppContext = Repository.AppContext;

namespace ApplicationWatcher
{
    /// <summary>
    /// Blocks the child profile's disabled applications: keeps the profile's applications from the remote server
    /// in AppContext.Programs and ends every running process named after the shop id of a disabled one, again on
    /// every tick of the timer while started.
    /// </summary>
    public class ProgramManager
    {
        public static ProgramManager Instance { get; } = new ProgramManager();

        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);
        private readonly Timer _timer;

        private ProgramManager()
        {
            _timer = new Timer(e => EndDisabled(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start(string childUuid)
        {
            AllowAll();
            BlockNotAllowed(childUuid);
            _timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            AllowAll();
        }

        /// <summary>Lifts every block: forgets the stored applications.</summary>
        public void AllowAll()
        {
            AppContext.Instance.DeleteAll<Repository.Model.Program>(AppContext.Programs);
        }

        /// <summary>Stores the profile's applications (none without a profile) and ends the disabled ones now.</summary>
        public void BlockNotAllowed(string childUuid)
        {
            if (childUuid == null)
                return;
            var applications = ApiClient.Instance.GetApplications(childUuid).Result.Data?.applications;
            foreach (var application in applications ?? Enumerable.Empty<RemoteServer.Core.Model.Application>())
            {
                AppContext.Instance.Add(new Repository.Model.Program(application.shop_id, application.disabled, childUuid), AppContext.Programs);
            }
            EndDisabled();
        }

        private static void EndDisabled()
        {
            try
            {
                foreach (var program in AppContext.Instance.FindAll<Repository.Model.Program>(AppContext.Programs).Where(p => p.Disabled))
                {
                    foreach (var process in Process.GetProcessesByName(program.ShopId))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Instance.Fatal(e.Message);
            }
        }
    }
}
