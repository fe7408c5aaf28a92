/*
 * Shares one command with an empty action that can never execute.
 */
using System.Windows.Input;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2
{
	public static class CommandHelper
	{
		public static readonly ICommand DoNothingCommand = new DelegateCommand(() => { }, () => false);
	}
}
