using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Weldefen.Coolendar2.WcfProxies.CoolendarNotice;
using Weldefen.CoolendarNoticeApi.DataContracts;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Asks the notice service for the notices in effect for this client (its target, version
    /// and culture) when started and then every hour. An urgent notice is shown at once; the others
    /// wait, counted by NoticeCount (the tray shows the "with notice" icon), until ShowNoticesAsync.
    /// A notice is shown once per run. Failures are ignored: notices never disturb the client.
    /// </summary>
    public class NoticeManager
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

        private readonly object syncRoot = new object();
        private readonly HashSet<int> knownNoticeKeys = new HashSet<int>();
        private readonly List<Notice> pendingNotices = new List<Notice>();

        public NoticeManager()
        {
            Thread thread = new Thread(this.ThreadProc);
            thread.IsBackground = true;
            thread.Start();
        }

        public event EventHandler NoticeCountChanged;

        /// <summary>
        /// The notices received and not shown yet.
        /// </summary>
        public int NoticeCount
        {
            get
            {
                lock (this.syncRoot)
                    return this.pendingNotices.Count;
            }
        }

        /// <summary>
        /// Opens a window for each waiting notice, cascaded from the default place.
        /// </summary>
        public void ShowNoticesAsync()
        {
            Notice[] notices;
            lock (this.syncRoot)
            {
                notices = this.pendingNotices.ToArray();
                this.pendingNotices.Clear();
            }
            if (notices.Length == 0)
                return;

            ShowNotices(notices);
            this.OnNoticeCountChanged();
        }

        private static void ShowNotices(IList<Notice> notices)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < notices.Count; i++)
                {
                    var offset = 24 * i;
                    App.CreateNoticeWindowAsync(notices[i],
                        SystemParameters.WorkArea.Left + 40 + offset, SystemParameters.WorkArea.Top + 40 + offset);
                }
            }), DispatcherPriority.Loaded);
        }

        private void OnNoticeCountChanged()
        {
            var handler = this.NoticeCountChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private static CoreClient CreateCoreClient()
        {
            var address = Environment.GetEnvironmentVariable("COOLENDAR2_NOTICE_ADDRESS") ?? "https://notice-service.example/coolendar/Core.svc";
            var binding = new BasicHttpBinding() { MaxReceivedMessageSize = 1024 * 1024 };
            if (address.StartsWith(Uri.UriSchemeHttps + ":", StringComparison.OrdinalIgnoreCase))
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
            return new CoreClient(binding, new EndpointAddress(address));
        }

        private void ThreadProc()
        {
            // Gives the start-up its resources first.
            Thread.Sleep(5 * 1000);

            while (true)
            {
                try
                {
                    this.CheckForNotices();
                }
                catch
                {
                }
                Thread.Sleep(CheckInterval);
            }
        }

        private void CheckForNotices()
        {
            var cultureCode = CultureInfo.CurrentUICulture.Name;
            var filter = new ThenNoticeFilter(true)
            {
                CultureCode = cultureCode == "" ? null : cultureCode,
                Target = NoticeTarget.WindowClient,
                TargetVersion = App.CurrentVersion,
            };

            var client = CreateCoreClient();
            IList<Notice> notices;
            try
            {
                var keys = client.GetThenNoticeKey(filter);
                int[] newKeys;
                lock (this.syncRoot)
                    newKeys = keys.Select(p => p.Key).Where(p => !this.knownNoticeKeys.Contains(p)).Distinct().ToArray();
                if (newKeys.Length == 0)
                {
                    client.Close();
                    return;
                }
                notices = client.GetNoticeByKey(newKeys);
                client.Close();
            }
            catch
            {
                client.Abort();
                throw;
            }

            var urgentNotices = new List<Notice>();
            bool isCountChanged = false;
            lock (this.syncRoot)
            {
                foreach (var notice in notices)
                {
                    if (notice == null || !this.knownNoticeKeys.Add(notice.Key))
                        continue;
                    if (notice.IsUrgent)
                        urgentNotices.Add(notice);
                    else
                    {
                        this.pendingNotices.Add(notice);
                        isCountChanged = true;
                    }
                }
            }

            if (urgentNotices.Count > 0)
                ShowNotices(urgentNotices);
            if (isCountChanged)
                this.OnNoticeCountChanged();
        }
    }
}
