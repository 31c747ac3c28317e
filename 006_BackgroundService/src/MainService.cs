/*
 * Starts the signal receiver, initialises the proxy, and then refreshes CatClient settings.
 * StartProxy runs on a thread-pool task, so Start returns without waiting for it.
 */
using System;
using System.Threading.Tasks;
using Logger;
using NetworkFilter;

namespace BackgroundService
{
    internal class MainService
    {
        private SignalReceiver _signal;

        public void Start()
        {
            try
            {
                _signal = SignalReceiver.Instance;
                _signal.Start();
                Proxy.Instance.Init();
                Task.Run(() => { Proxy.Instance.StartProxy(); });

                CatClient.Instance.InitOrRefreshSettings();
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.Message);
                // Rethrowing after the log lets the host see that the start failed.
                throw;
            }
        }

        public void Stop()
        {
            _signal.Stop();
            Proxy.Instance.RestoreSettingsAndStop();
        }
    }
}
