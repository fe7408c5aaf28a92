// Stands in for the servers the client talks to: hosts Core.svc,
// FileStorage.svc and the log, update and notice services on loopback, over one data store
// seeded from the data file, and serves the update file at the update answer's download addresses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Weldefen.Coolendar2Api.ServiceContracts;

namespace Weldefen.Coolendar2.StandIn
{
    public sealed class StandInServer : IDisposable
    {
        public const int DefaultPort = 22900;
        public const string DefaultDataFileName = "StandInData.xml";
        public const string DefaultUpdateFileName = "Coolendar2Installer.exe";

        public const string CorePath = "coolendar2/Core.svc";
        public const string FileStoragePath = "coolendar2/FileStorage.svc";
        public const string LogPath = "log/Core.svc";
        public const string UpdatePath = "update/Core.svc";
        public const string NoticePath = "notice/Core.svc";

        readonly List<ServiceHost> hosts = new List<ServiceHost>();
        HttpListener downloadListener = new HttpListener();

        /// <param name="dataFilePath">The data file; null or empty takes StandInData.xml beside
        /// the program. A relative path starts at the program's folder.</param>
        /// <param name="updateFilePath">The file the update answer's download addresses give; null or
        /// empty takes Coolendar2Installer.exe beside the program. A relative path starts there too.</param>
        public StandInServer(string dataFilePath, int port, string updateFilePath = null)
        {
            string folder = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            this.DataFilePath = Path.GetFullPath(Path.Combine(folder, string.IsNullOrEmpty(dataFilePath) ? DefaultDataFileName : dataFilePath));
            this.UpdateFilePath = Path.GetFullPath(Path.Combine(folder, string.IsNullOrEmpty(updateFilePath) ? DefaultUpdateFileName : updateFilePath));
            this.Store = DataStore.Load(this.DataFilePath);
            this.BaseAddress = new Uri("http://localhost:" + port + "/");
        }

        public string DataFilePath { get; private set; }

        public string UpdateFilePath { get; private set; }

        /// <summary>
        /// http://localhost:{port}/; the services listen at the *Path constants below it.
        /// </summary>
        public Uri BaseAddress { get; private set; }

        public DataStore Store { get; private set; }

        public IEnumerable<Uri> Addresses
        {
            get { return this.hosts.SelectMany(h => h.Description.Endpoints).Select(e => e.Address.Uri).Concat(this.downloadListener.Prefixes.Select(p => new Uri(p.TrimEnd('/')))); }
        }

        public void Start()
        {
            var coreAddress = new Uri(this.BaseAddress, CorePath);
            var fileStorageAddress = new Uri(this.BaseAddress, FileStoragePath);

            this.Open(new CoreService(this.Store, coreAddress), typeof(ICore), coreAddress, ServiceBindings.Create(coreAddress));
            this.Open(new FileStorageService(this.Store, fileStorageAddress), typeof(IFileStorage), fileStorageAddress, ServiceBindings.Create(fileStorageAddress));
            this.Open(new LogService(this.Store), typeof(WcfProxies.Coolendar2Log.ICore), new Uri(this.BaseAddress, LogPath), new BasicHttpBinding());
            this.Open(new UpdateService(this.Store, this.BaseAddress), typeof(WcfProxies.Coolendar2Update.ICore), new Uri(this.BaseAddress, UpdatePath), new BasicHttpBinding());
            this.Open(new NoticeService(this.Store), typeof(WcfProxies.CoolendarNotice.ICore), new Uri(this.BaseAddress, NoticePath), new BasicHttpBinding() { MaxReceivedMessageSize = 1024 * 1024 });

            // The download addresses on this server, relative ones resolved as the update service answers them.
            foreach (var address in this.Store.DownloadUrls.Values.Select(p => new Uri(this.BaseAddress, p)).Where(p => this.BaseAddress.IsBaseOf(p)).Distinct())
                this.downloadListener.Prefixes.Add(address.AbsoluteUri + "/");
            if (this.downloadListener.Prefixes.Count == 0)
                return;
            this.downloadListener.Start();
            this.downloadListener.BeginGetContext(this.SendUpdateFile, this.downloadListener);
        }

        /// <summary>
        /// Answers a request at a download address with the bytes of the update file, read now.
        /// </summary>
        void SendUpdateFile(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(this.SendUpdateFile, listener);
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return; // stopped
            }

            using (var response = context.Response)
            {
                if (!File.Exists(this.UpdateFilePath))
                {
                    Console.WriteLine("update: {0} asked, but {1} is missing", context.Request.Url, this.UpdateFilePath);
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }
                using (var file = File.OpenRead(this.UpdateFilePath))
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
            }
        }

        void Open(object service, Type contract, Uri address, BasicHttpBinding binding)
        {
            // Only the host name given (localhost) is listened on, never every interface.
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;

            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, binding, address);
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultPassingErrorHandler());
            this.hosts.Add(host);
        }

        public void Dispose()
        {
            foreach (var host in this.hosts)
            {
                try
                {
                    host.Close();
                }
                catch (CommunicationException)
                {
                    host.Abort();
                }
                catch (TimeoutException)
                {
                    host.Abort();
                }
            }
            this.hosts.Clear();
            // A listener closed is done with; Start again takes a new one.
            this.downloadListener.Close();
            this.downloadListener = new HttpListener();
        }

        /// <summary>
        /// A loopback port that nothing listens on now, for tests hosting the server in-process.
        /// </summary>
        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
