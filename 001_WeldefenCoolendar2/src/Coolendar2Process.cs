/*
 * Wraps a running Coolendar2 process on this machine and talks to a controller service that the
 * process hosts on a named pipe whose address ends in its process id. The static finders return
 * wrappers only for processes in the caller's session, excluding the caller itself. Instance
 * methods forward sign-in, sign-out, metadata and activation calls through a WCF client that is
 * opened lazily. Dispose releases the process handle and closes the client, aborting it if closing
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using Weldefen.Coolendar2.WcfProxies.Coolendar2Controller;

namespace Weldefen.Coolendar2 {

	internal class Coolendar2Process : IDisposable {

		private const string ProcessName = "Coolendar2";

		private Process process;
		private ControllerClient controllerClient;

		private Coolendar2Process(Process process) {
			this.process = process;
		}

		public static Uri GetControllerServiceAddress(int processId) {
			return new Uri("net.pipe://localhost/Coolendar2Client/Controller" + processId);
		}
		public Uri GetControllerServiceAddress() {
			return GetControllerServiceAddress(process.Id);
		}

		private ControllerClient CreateControllerClient() {
			return new ControllerClient(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.FromMinutes(5) }, new EndpointAddress(GetControllerServiceAddress(process.Id)));
		}
		/// <summary>
		/// The client is created and opened on first use, so the first forwarded call pays the
		/// connection cost and later calls reuse the same channel.
		/// </summary>
		private ControllerClient ControllerClient {
			get {
				if (controllerClient == null) {
					controllerClient = CreateControllerClient();
					controllerClient.Open();
				}
				return controllerClient;
			}
		}

		private static IList<Process> GetRawProcesses() {
			IList<Process> processes;

			using (var currentProcess = Process.GetCurrentProcess()) {
				processes = Process.GetProcessesByName(ProcessName);
				// Fast path: if every match is in the caller's session and none is the caller
				// itself, the array is returned unchanged.
				if (!processes.Any(p => p.SessionId != currentProcess.SessionId || p.Id == currentProcess.Id))
					return processes;

				var sessionProcesses = new List<Process>();
				foreach (var process in processes) {
					// Excluded processes are disposed here because no wrapper will own them; the
					// kept ones are disposed later through their wrappers.
					if (process.SessionId != currentProcess.SessionId || process.Id == currentProcess.Id)
						process.Dispose();
					else
						sessionProcesses.Add(process);
				}
				processes = sessionProcesses;
			}

			return processes;
		}
		public static IList<Coolendar2Process> GetProcesses() {
			IList<Process> rawProcessses = GetRawProcesses();

			var processes = new Coolendar2Process[rawProcessses.Count];
			for (int i = 0; i < rawProcessses.Count; i++) {
				processes[i] = new Coolendar2Process(rawProcessses[i]);
			}

			return processes;
		}
		public static Coolendar2Process GetFirstProcess() {
			IList<Process> rawProcessses = GetRawProcesses();

			if (rawProcessses.Any()) {
				return new Coolendar2Process(rawProcessses[0]);
			} else {
				// Returns null when no other Coolendar2 process runs in this session.
				return null;
			}
		}
		public static Coolendar2Process GetProcessById(int processId) {
			// Process.GetProcessById throws ArgumentException when no process has that id.
			return new Coolendar2Process(Process.GetProcessById(processId));
		}

		public ControllerMetadata GetMetadata() {
			return ControllerClient.GetMetadata();
		}

		public void SignInAsync(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow) {
			ControllerClient.SignInAsync(address, userId, password, isSecure, noSessionStartingWindow);
		}
		public bool SignIn(string address, string userId, string password, bool? isSecure, bool noSessionStartingWindow) {
			return ControllerClient.SignIn(address, userId, password, isSecure, noSessionStartingWindow);
		}
		public void SignOutAsync(bool noSignInWindow) {
			ControllerClient.SignOutAsync(noSignInWindow);
		}
		public bool SignOut(bool noSignInWindow) {
			return ControllerClient.SignOut(noSignInWindow);
		}

		public void ActivateAsync(ActivationTarget target) {
			ControllerClient.ActivateAsync(target);
		}

		#region Dispose
		~Coolendar2Process() {
		   Dispose(false);
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only managed objects are released, so the finalizer's call with disposing false does
		/// nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (process != null) {
					process.Dispose();
					process = null;
				}
				if (controllerClient != null) {
					try {
						// Close can throw on a faulted channel; Abort then tears the channel down
						// without the graceful shutdown.
						controllerClient.Close();
					} catch {
						controllerClient.Abort();
					}
					controllerClient = null;
				}
			}
		}
		#endregion
	}

}
