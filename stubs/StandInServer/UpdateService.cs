// Stands in for the update service that 001's UpdateManager asks
// (001/src/WcfProxies/Coolendar2Update/ICore.cs): the latest client version, its description and
// download address, from the data file (a relative address starts at the server's).
using System;
using System.ServiceModel;
using Weldefen.Coolendar2.WcfProxies.Coolendar2Update;

namespace Weldefen.Coolendar2.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UpdateService : ICore
    {
        readonly DataStore store;
        readonly Uri baseAddress;

        public UpdateService(DataStore store, Uri baseAddress)
        {
            this.store = store;
            this.baseAddress = baseAddress;
        }

        public WinClientInfo GetWinClientInfo(string preferredCulture, Platform platform)
        {
            string downloadUrl;
            if (!this.store.DownloadUrls.TryGetValue(platform, out downloadUrl))
                throw Faults.NotFound("download for the platform", platform);

            return new WinClientInfo()
            {
                LatestVersion = this.store.LatestVersion,
                Description = this.store.UpdateDescription,
                DownloadUrl = new Uri(this.baseAddress, downloadUrl).AbsoluteUri,
            };
        }

        /// <summary>
        /// isActive: the user asked for the check (the periodic checks pass false).
        /// </summary>
        public WinClientInfo GetWinClientInfo2(string preferredCulture, Platform platform, bool isActive)
        {
            Console.WriteLine("update: {0} check from a {1} client ({2})", isActive ? "requested" : "periodic", platform, preferredCulture);
            return this.GetWinClientInfo(preferredCulture, platform);
        }
    }
}
