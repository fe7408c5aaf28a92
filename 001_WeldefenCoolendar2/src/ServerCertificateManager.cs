/*
 * Installs a process-wide TLS certificate validation callback that accepts only certificates with
 * no policy errors and records the host of each accepted connection, so IsCertificatedHost can
 * later tell whether a host has passed validation. The host list is replaced copy-on-write under a
 * lock, so readers see a complete list without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Weldefen.Coolendar2
{
	class ServerCertificateManager
	{
		private static object CertificatedHostsLock = new object();
		private static IList<string> CertificatedHosts = CoolendarCommonApi.Collections.EmptyArray<string>.Value;

		public static void RegisterServerCertificateValidationCallback()
		{
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
		}

		private static bool ValidateServerCertificate
		(
			object sender,
			X509Certificate cert,
			X509Chain chain,
			SslPolicyErrors error
		)
		{
			if (error == SslPolicyErrors.None)
			{
				// When the sender is a WebRequest, its request URI host replaces this lowercased
				// sender text.
				string host = sender.ToString().ToLower();

				if (sender is WebRequest)
				{
					host = ((WebRequest)sender).RequestUri.Host;
				}

				if (!CertificatedHosts.Contains(host))
				{
					lock (CertificatedHostsLock)
					{
						// Checked again inside the lock so two threads validating the same host
						// add it only once.
						if (!CertificatedHosts.Contains(host))
						{
							List<string> extNewCertHosts = CertificatedHosts.ToList();
							extNewCertHosts.Add(host);
							CertificatedHosts = extNewCertHosts;
						}
					}
				}
			}

			return error == SslPolicyErrors.None;
		}

		public static bool IsCertificatedHost(string host)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}

			// Matches exactly and case-sensitively against the stored host strings.
			return CertificatedHosts.Contains(host);
		}
	}
}
