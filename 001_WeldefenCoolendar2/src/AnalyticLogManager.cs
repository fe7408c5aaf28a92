/*
 * Reports application start and end times to a remote logging service over a basic HTTP binding,
 * keyed by an identifier that is fetched once and then cached. The start report runs on the thread
 * pool without waiting, while the end report blocks its caller for up to five seconds so it can
 * finish before shutdown. Every failure is swallowed, and a null identifier skips sending.
 */
using System;
using System.Threading;
using System.ServiceModel;
using Weldefen.Coolendar2.WcfProxies.Coolendar2Log;

namespace Weldefen.Coolendar2
{
	class AnalyticLogManager
	{
		private string identifier = null;

		public AnalyticLogManager() { }

		/// <summary>
		/// Only a non-null result is cached, so a failing lookup is retried on each later access.
		/// </summary>
		private string Identifier
		{
			get
			{
				if (this.identifier != null)
				{
					return this.identifier;
				}

				try
				{
					this.identifier = CoolendarCommonApi.Environment.GetIdentifier();
				}
				catch (Exception)
				{
				}

				return this.identifier;
			}
		}

		private static CoreClient CreateCoreClient()
		{
			return new CoreClient(new BasicHttpBinding(), new EndpointAddress(Environment.GetEnvironmentVariable("COOLENDAR2_LOG_ADDRESS") ?? "http://log-service.example/app/Core.svc"));
		}

		public void SendStartDateTimeAsync()
		{
			try
			{
				ThreadPool.QueueUserWorkItem((s) =>
				{
					try
					{
						if (this.Identifier == null)
						{
							return;
						}

						CoreClient client = CreateCoreClient();
						client.AddStartDateTimeLog(this.Identifier);
						client.Close();
					}
					catch (Exception)
					{
					}
				});
			}
			catch (Exception)
			{
			}
		}
		
		public void SendEndDateTime()
		{
			try
			{
				if (this.Identifier == null)
				{
					return;
				}

				using (ManualResetEventSlim waitEvent = new ManualResetEventSlim())
				{
					ThreadPool.QueueUserWorkItem((s) =>
					{
						try
						{
							CoreClient client = CreateCoreClient();
							client.AddEndDateTimeLog(this.Identifier);
							client.Close();

							waitEvent.Set();
						}
						catch (Exception)
						{
						}
					});

					// Returns after at most five seconds even when the call fails, because the
					// worker sets the event only on success.
					waitEvent.Wait(TimeSpan.FromSeconds(5));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
