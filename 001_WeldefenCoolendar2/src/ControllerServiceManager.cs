/*
 * Runs a WCF controller service host on a background thread for the life of the manager: the
 * constructor starts the thread, which opens the host and blocks until shutdown is requested.
 * ShutdownAsync signals that request and waits at most 100 ms for the host to close.
 */
using System;
using System.Threading;

using WcfService = Weldefen.Coolendar2.WcfServices;

namespace Weldefen.Coolendar2
{
	public class ControllerServiceManager
	{
		private ManualResetEvent endRequestedEvent = new ManualResetEvent(false);
		private ManualResetEvent endedEvent = new ManualResetEvent(false);
		
		public ControllerServiceManager()
		{
			Thread controllerServiceThread = new Thread(this.ThreadProc);
			controllerServiceThread.IsBackground = true;
			controllerServiceThread.Start();
		}
		
		private void ThreadProc()
		{
			using (WcfService.ControllerServiceHost controllerServiceHost = new WcfService.ControllerServiceHost())
			{
				controllerServiceHost.Open();
				
				this.endRequestedEvent.WaitOne();
				
				try
				{
					controllerServiceHost.Close();
				}
				catch (Exception)
				{
				}
				
				this.endedEvent.Set();
			}
		}
		
		public void ShutdownAsync()
		{
			this.endRequestedEvent.Set();
			this.endedEvent.WaitOne(100);
		}
	}
}
