/*
 * Hosts MainService as a Windows service through Topshelf. Its Start and Stop are tied to the
 * service lifecycle, and the host's result becomes the process exit code.
 */
using System;
using Topshelf;

namespace BackgroundService
{
    public class Program
    {
        // see this: https://github.com/topshelf/Topshelf/wiki/Platform-Support
        private static void Main(string[] args)
        {
            // A Windows service otherwise starts in the system directory, so relative paths would
            // resolve there.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var rc = HostFactory.Run(x =>
            {
                x.Service<MainService>(s =>
                {
                    s.ConstructUsing(settings => new MainService());
                    s.WhenStarted(mainService => { mainService.Start(); });
                    s.WhenStopped(mainService => { mainService.Stop(); });
                });
                // Restarts the service with no delay, and only after a crash, not after a normal
                // stop.
                x.EnableServiceRecovery(src => { src.OnCrashOnly(); src.RestartService(0); });

                x.SetServiceName("fenvaZaService");
                x.SetDisplayName("fenvaZaService");
                x.SetDescription("fenvaZa");
                x.StartAutomatically();
                x.RunAsLocalSystem();
            });

            var exitCode = (int) Convert.ChangeType(rc, rc.GetTypeCode());
            Environment.ExitCode = exitCode;
        }
    }
}
