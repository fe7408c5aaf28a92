/*
 * Runs update checks on a background worker thread: it queries a remote service, opens the
 * new-version window when a newer version is reported, then hands the result to each queued
 * callback. CheckForUpdatesAsync queues a callback, sets isActive and wakes the worker early;
 * otherwise the worker repeats every twelve hours. Callbacks run on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Weldefen.Coolendar2
{
    class UpdateManager
    {
        /// <summary>
        /// Sent to the service as its third argument; cleared only after a call succeeds, so after
        /// a failed call it stays set for the next attempt.
        /// </summary>
        bool isActive;

        ManualResetEvent updatesCheckRequestedEvent = new ManualResetEvent(false);

        List<Action<bool>> callbacks = new List<Action<bool>>();

        public UpdateManager()
        {
            Thread thread = new Thread(this.ThreadProc);
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        public void CheckForUpdatesAsync(Action<bool> callback = null)
        {
            if (callback != null)
            {
                lock (this.callbacks)
                    this.callbacks.Add(callback);
            }

            this.isActive = true;
            this.updatesCheckRequestedEvent.Set();
        }

        void ThreadProc()
        {
            Thread.Sleep(5 * 1000); // Wait for a while to make sure local caches are loaded(or updated).

            while (true)
            {
                // Stays false when anything in the try block throws, so callbacks then receive
                // false.
                bool exist = false;

                try
                {
                    var address = Environment.GetEnvironmentVariable("COOLENDAR2_UPDATE_ADDRESS") ?? "https://update-service.example/coolendar2/core.svc";
                    var binding = new System.ServiceModel.BasicHttpBinding() { MaxReceivedMessageSize = 1024 * 1024 };
                    // Transport security is used only when the address starts with https.
                    if (address.StartsWith(Uri.UriSchemeHttps + ":", StringComparison.OrdinalIgnoreCase))
                        binding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                    WcfProxies.Coolendar2Update.CoreClient client = new WcfProxies.Coolendar2Update.CoreClient(binding, new System.ServiceModel.EndpointAddress(address));
                    var data = client.GetWinClientInfo2(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), Environment.Is64BitOperatingSystem ? WcfProxies.Coolendar2Update.Platform.Win64 : WcfProxies.Coolendar2Update.Platform.Win32, this.isActive);
                    client.Close();

                    this.isActive = false;

                    exist = App.CurrentVersion < Version.Parse(data.LatestVersion);
                    if (exist == true)
                        App.OpenNewVersionWindowAsync(data.LatestVersion, data.Description, data.DownloadUrl);
                }
                catch
                {
                }

                Action<bool>[] array;
                // Copying and clearing under the lock lets callbacks run outside it, and each runs
                // once.
                lock (this.callbacks)
                {
                    array = this.callbacks.ToArray();
                    this.callbacks.Clear();
                }

                foreach (var dele in array)
                {
                    try
                    {
                        dele.Invoke(exist);
                    }
                    catch
                    { }
                }

                // Waits for a request or 43,200,000 ms (12 hours), whichever comes first.
                this.updatesCheckRequestedEvent.WaitOne(12 * 60 * 60 * 1000);
                this.updatesCheckRequestedEvent.Reset();
            }
        }
    }
}
