/*
 * Caches the server's ServerInfo, fetching it on first read, and answers feature questions by
 * comparing its version.
 */
using CalviNor.ManageAPI;
using System;

namespace ElviNex.Services
{
    public class ServerInfoService
    {
        private TransferClientFactory transferClientFactory;

        private ServerInfo serverInfo;

        public ServerInfoService(TransferClientFactory transferClientFactory)
        {
            this.transferClientFactory = transferClientFactory;
        }
        public ServerInfo ServerInfo
        {
            get
            {
                if (serverInfo == null)
                {
                    var res = transferClientFactory.Get().ServerInfoAsync();
                    // Blocks the caller until the request finishes. A failure surfaces as an
                    // AggregateException and leaves the cache empty for the next read.
                    res.Wait();
                    serverInfo = res.Result.Result;
                }
                return serverInfo;
            }
        }
        public bool TransferEmailSupported
        {
            get => IsVersionHigherThan(2,5,1);
        }

        public bool DeviceHealthSupported
        {
            get => IsVersionHigherThan(2, 5, 1);
        }
        /// <summary>
        /// Inclusive despite the name: a server at exactly 2.5.1 makes both feature flags true.
        /// </summary>
        public bool IsVersionHigherThan(int major, int minor, int build)
        {
            return ServerInfo.Version >= new Version(major, minor, build);
        }
        /// <summary>
        /// Clears the cache so the next ServerInfo read fetches again.
        /// </summary>
        public void Refresh() {
            serverInfo = null;
        }
    }
}
