using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weldefen.Coolendar2Controller.WcfProxies.Coolendar2Controller;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Proxy of Coolendar2.exe process
    /// </summary>
    internal class Coolendar2Process : IDisposable
    {
        private const string ProcessName = "Coolendar2";

        private Process process;
        private ControllerClient controllerClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="Coolendar2Process"/> class.
        /// </summary>
        /// <param name="process">Raw process associated with current instance</param>
        private Coolendar2Process(Process process)
        {
            this.process = process;
        }

        /// <summary>
        /// Get controller service address by raw process's id
        /// </summary>
        /// <param name="processId">Raw process's id</param>
        /// <returns>controller service address</returns>
        public static Uri GetControllerServiceAddress(int processId)
        {
            return new Uri("net.pipe://localhost/Coolendar2Client/Controller" + processId);
        }

        /// <summary>
        /// Get controller service address
        /// </summary>
        /// <returns>controller service address</returns>
        public Uri GetControllerServiceAddress()
        {
            return GetControllerServiceAddress(process.Id);
        }

        /// <summary>
        /// Creates controller client.
        /// Beware that this method intentionally does not set receiving timeout to infinite.
        /// </summary>
        /// <returns></returns>
        private ControllerClient CreateControllerClient()
        {
            // Only the receive timeout changes here; every other binding setting keeps its
            // default.
            var binding = new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.FromMinutes(5),
            };
            var endpointAddress = new EndpointAddress(GetControllerServiceAddress(process.Id));
            return new ControllerClient(binding, endpointAddress);
        }

        /// <summary>
        /// Gets or sets client which connect raw process
        /// </summary>
        /// <value>
        /// Client which connect raw process
        /// </value>
        private ControllerClient ControllerClient
        {
            get
            {
                // The client is created and opened on first use, so construction never touches the
                // pipe. Every operation below goes through this property.
                if (this.controllerClient == null)
                {
                    this.controllerClient = this.CreateControllerClient();
                    this.controllerClient.Open();
                }
                return this.controllerClient;
            }
        }

        /// <summary>
        /// Get raw processes.
        /// When the processes are opened in different session, or it is current process, dispose it and exclude it from the results.
        /// </summary>
        /// <returns>raw processes</returns>
        private static IList<Process> GetRawProcesses()
        {
            using (var currentProcess = Process.GetCurrentProcess())
            {
                IList<Process> processes = Process.GetProcessesByName(ProcessName);
                // When every found process qualifies, the original array is returned as it is.
                // Processes in another session are dropped, since their pipes belong to another
                // user's client. This process is dropped as well.
                if (processes.Any(p => p.SessionId != currentProcess.SessionId || p.Id == currentProcess.Id))
                {
                    // This collects the processes that are kept: same session and not this
                    // process.
                    var sameSessionProcesses = new List<Process>();
                    foreach (var item in processes)
                    {
                        if (item.SessionId != currentProcess.SessionId || item.Id == currentProcess.Id)
                        {
                            // The excluded handles are released here, because the caller never
                            // sees them.
                            item.Dispose();
                        }
                        else
                        {
                            sameSessionProcesses.Add(item);
                        }
                    }
                    processes = sameSessionProcesses;
                }
                // The caller owns the returned Process objects and must dispose them, directly or
                // through Coolendar2Process.Dispose.
                return processes;
            }
        }

        /// <summary>
        /// Get collection of <see cref="Coolendar2Process"/> associated with all Coolendar2 process
        /// </summary>
        /// <returns>Collection of <see cref="Coolendar2Process"/></returns>
        public static IList<Coolendar2Process> GetProcesses()
        {
            // When no process qualifies, the result is an empty array rather than null.
            var rawProcesses = GetRawProcesses();
            var processes = new Coolendar2Process[rawProcesses.Count];
            for (int index = 0; index < rawProcesses.Count; index++)
            {
                processes[index] = new Coolendar2Process(rawProcesses[index]);
            }
            return processes;
        }

        /// <summary>
        /// Get <see cref="Coolendar2Process"/> associated with first Coolendar2 process
        /// </summary>
        /// <returns><see cref="Coolendar2Process"/></returns>
        public static Coolendar2Process GetFirstProcess()
        {
            var rawProcesses = GetRawProcesses();
            // Returns null when no client runs in this session.
            return rawProcesses.Any() ? new Coolendar2Process(rawProcesses[0]) : null;
        }

        /// <summary>
        /// Get process associated with raw process id
        /// </summary>
        /// <returns><see cref="Coolendar2Process"/></returns>
        public static Coolendar2Process GetProcessById(int processId)
        {
            // Unlike the lookups above, this one applies no session filter. Process.GetProcessById
            // throws ArgumentException when no process has that id.
            return new Coolendar2Process(Process.GetProcessById(processId));
        }

        /// <summary>
        /// Gets controller metadata.
        /// </summary>
        /// <returns>controller metadata</returns>
        public ControllerMetadata GetMetadata()
        {
            return this.ControllerClient.GetMetadata();
        }

        /// <summary>
        /// SingIn asynchronously
        /// </summary>
        /// <param name="address">coolendar2 address</param>
        /// <param name="userId">user id</param>
        /// <param name="password">password</param>
        /// <param name="isSecure">secured or not</param>
        /// <param name="noSessionStartingWindow">no session starting window if true</param>
        public void SignInAsync(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow)
        {
            // Async and sync calls share one lazily opened client, so the first of them opens the
            // pipe.
            this.ControllerClient.SignInAsync(address, userId, password, isSecure, noSessionStartingWindow);
        }

        /// <summary>
        /// SingIn synchronously
        /// </summary>
        /// <param name="address">coolendar2 address</param>
        /// <param name="userId">user id</param>
        /// <param name="password">password</param>
        /// <param name="isSecure">secured or not</param>
        /// <param name="noSessionStartingWindow">no session starting window if true</param>
        /// <returns>signed in or not</returns>
        public bool SignIn(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow)
        {
            return this.ControllerClient.SignIn(address, userId, password, isSecure, noSessionStartingWindow);
        }

        /// <summary>
        /// Signs out asynchronously
        /// </summary>
        /// <param name="noSignInWindow">no opening sign-window after signed out if true</param>
        public void SignOutAsync(bool noSignInWindow)
        {
            this.ControllerClient.SignOutAsync(noSignInWindow);
        }

        /// <summary>
        /// Signs out synchronously
        /// </summary>
        /// <param name="noSignInWindow">no opening sign-window after signed out if true</param>
        /// <returns>signed out or not</returns>
        public bool SignOut(bool noSignInWindow)
        {
            return this.ControllerClient.SignOut(noSignInWindow);
        }

        /// <summary>
        /// Excute action asynchronously about main window
        /// </summary>
        /// <param name="target"><see cref="ActivationTarget"/></param>
        public void ActivateAsync(ActivationTarget target)
        {
            this.ControllerClient.ActivateAsync(target);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Coolendar2Process"/> class.
        /// </summary>
        ~Coolendar2Process()
        {
            // False releases nothing, so the process handle and the channel are freed only by an
            // explicit Dispose.
            this.Dispose(false);
        }

        /// <summary>
        /// Finalize
        /// </summary>
        /// <remarks>dispose current and raw processes</remarks>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalize
        /// </summary>
        /// <param name="disposing">GC invoke or not</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each field is nulled after release, so a second Dispose does nothing.
                if (this.process != null)
                {
                    this.process.Dispose();
                    this.process = null;
                }
                if (this.controllerClient != null)
                {
                    // Close can throw on a faulted or timed-out channel. Abort then tears it down
                    // without a graceful close.
                    try
                    {
                        this.controllerClient.Close();
                    }
                    catch
                    {
                        this.controllerClient.Abort();
                    }
                    this.controllerClient = null;
                }
            }
        }
    }
}
