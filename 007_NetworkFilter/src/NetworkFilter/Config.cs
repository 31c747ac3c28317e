using System.Threading;
using System.Threading.Tasks;
using RemoteServer.Core;

namespace NetworkFilter
{
    /// <summary>
    /// Settings to getting data from remote server
    /// </summary>
    public class Config
    {
        private static int _threadSafeBoolBackValueEnabledConfig = 0;
        public static bool EnabledConfig
        {
            get => Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledConfig, 1, 1) == 1;
            set
            {
                if (value) Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledConfig, 1, 0);
                else Interlocked.CompareExchange(ref _threadSafeBoolBackValueEnabledConfig, 0, 1);
            }
        }

        /// <summary>
        /// Get configs for remote server
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SetConfigKeys()
        {

            var data = await ApiClient.Instance.GetConfig();
            if (data == null)
                return false;
            EndPointsConfig.WsKey = data.api_key;
            EndPointsConfig.WsSecret = data.api_secret;
            EndPointsConfig.AesKeyString = data.encrypt_key;
            EndPointsConfig.AesIvString = data.encrypt_iv;
            EnabledConfig = true;
            return EnabledConfig;
        }
    }
}
