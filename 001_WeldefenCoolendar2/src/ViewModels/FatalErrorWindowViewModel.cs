/*
 * Backs the fatal error window: it holds the error text and a report flag for binding, and exposes
 * restart and close commands that both end by asking the window to close through the base class.
 * Restart first starts the entry assembly's executable again, passing /ForceMultiInstance, and
 * only then requests the close. The commands are built lazily and cached, so every binding gets
 * the same instance.
 */
#region USING DIRECTIVES

using System.Windows.Input;
using System.Windows.Threading;

using Weldefen.Coolendar2.SourceLibrary;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
	public class FatalErrorWindowViewModel : VersatileWindowViewModel
	{
		#region CONSTRUCTOR

		/// <summary>
		/// Constructor.
		/// </summary>
        public FatalErrorWindowViewModel (Dispatcher dispatcher)
            : base (dispatcher)
		{
        }

        #endregion

		#region PROPERTIES

        private string error;
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public string Error
		{
            get { return error; }
            set { SetProperty (ref error, value, "Error"); }
		}

        private bool reportError;
        /// <summary>
        /// Gets or sets whether a report is needed.
        /// </summary>
        public bool ReportError
		{
            get { return reportError; }
            set { SetProperty (ref reportError, value, "ReportError"); }
		}

        private DelegateCommand restartCommand;
        /// <summary>
        /// Gets the restart command.
        /// </summary>
        public ICommand RestartCommand
		{
			get
			{
                if (restartCommand == null)
				{
                    // The command is created on first read and reused afterward, and since
                    // CanRestart always returns true it is always enabled.
                    restartCommand = new DelegateCommand (Restart, CanRestart);
				}
                return restartCommand;
			}
		}

        private DelegateCommand closeCommand;
        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseCommand
		{
			get
			{
                if (closeCommand == null)
				{
					closeCommand = new DelegateCommand (Close, CanClose);
				}
				return closeCommand;
			}
		}
		
		#endregion

		#region METHODS

        public bool CanRestart ()
		{
            return true;
		}

        public void Restart ()
		{
            if (!CanRestart())
			{
				return;
			}

            // The new process starts before the close request, so if Process.Start throws,
            // OnCloseRequested is not reached and the window stays open.
            System.Diagnostics.Process.Start (System.Reflection.Assembly.GetEntryAssembly().Location, "/ForceMultiInstance");
            
            OnCloseRequested();
		}

		public bool CanClose ()
		{
            return true;
		}

        public void Close ()
		{
			// CanClose always returns true, so this guard never stops the close request.
			if (!CanClose())
			{
				return;
			}

			OnCloseRequested();
		}

		#endregion
	}
}
