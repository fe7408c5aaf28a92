/*
 * Carries one string value, set only inside this assembly, to event handlers.
 */
using System;

namespace Weldefen.Coolendar2.ViewModels
{
	public class SignInCompletedEventArgs : EventArgs
	{
		internal SignInCompletedEventArgs(string ticket)
		{
			Ticket = ticket;
		}

		public string Ticket { get; private set; }
	}
}
