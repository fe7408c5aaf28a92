using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The about window: the program's version, copyright and homepage, and a check for updates
    /// (App.CheckForUpdatesAsync; a newer version opens NewVersionWindow).
    /// </summary>
    public class AboutWindowViewModel : WindowViewModel
    {
        private bool isCheckingForUpdates;
        private ICommand checkForUpdatesCommand;
        private ICommand openHomepageCommand;
        private ICommand closeCommand;

        public AboutWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public string FileVersion
        {
            get
            {
                // GetEntryAssembly can return null, for example when the process was not started
                // by a managed executable, so the App assembly is the fallback.
                var assembly = Assembly.GetEntryAssembly() ?? typeof(App).Assembly;
                // Reads the file version resource from the assembly's file on disk, not the
                // assembly version.
                return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            }
        }

        public string Copyright
        {
            get
            {
                var attribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(typeof(App).Assembly, typeof(AssemblyCopyrightAttribute));
                return attribute != null ? attribute.Copyright : "";
            }
        }

        public string HomepageUrl
        {
            get { return Properties.Resources.AboutWindow_Link_HomepageUrl; }
        }

        public bool IsCheckingForUpdates
        {
            get { return this.isCheckingForUpdates; }
            private set { this.SetProperty(ref this.isCheckingForUpdates, value, "IsCheckingForUpdates"); }
        }

        public ICommand CheckForUpdatesCommand
        {
            get
            {
                // Created on first access and kept, so bindings always get the same command
                // instance.
                if (this.checkForUpdatesCommand == null)
                    this.checkForUpdatesCommand = new DelegateCommand(this.CheckForUpdates, this.CanCheckForUpdates);
                return this.checkForUpdatesCommand;
            }
        }

        public ICommand OpenHomepageCommand
        {
            get
            {
                if (this.openHomepageCommand == null)
                    this.openHomepageCommand = new DelegateCommand(this.OpenHomepage);
                return this.openHomepageCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                    this.closeCommand = new DelegateCommand(this.OnCloseRequested);
                return this.closeCommand;
            }
        }

        public bool CanCheckForUpdates()
        {
            return !this.IsCheckingForUpdates;
        }

        /// <summary>
        /// Says so when no newer version exists; a newer one opens NewVersionWindow instead.
        /// </summary>
        public void CheckForUpdates()
        {
            // Checked again here because the method is public and can be called without going
            // through the command.
            if (!this.CanCheckForUpdates())
                return;

            // Set before the request so the command is disabled for the whole time the check runs.
            this.IsCheckingForUpdates = true;
            App.CheckForUpdatesAsync(exists =>
            {
                // Clearing the flag and showing the message are queued with BeginInvoke rather
                // than done in the callback itself.
                this.BeginInvoke(() =>
                {
                    this.IsCheckingForUpdates = false;
                    // Asks commands to re-evaluate whether they can run now that the flag is
                    // false; otherwise the button could stay disabled until the next requery.
                    App.InvalidateRequerySuggestedAsync();
                    // Only the case with no newer version is reported here; when one exists,
                    // nothing is shown from this method.
                    if (!exists)
                        UIHelper.ShowInfo(Properties.Resources.S_NoUpdatesFound);
                });
            });
        }

        public void OpenHomepage()
        {
            try
            {
                // UseShellExecute is needed for a URL to open in the default browser. Any failure
                // shows an error box instead of throwing.
                Process.Start(new ProcessStartInfo(this.HomepageUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(ex.Message);
            }
        }
    }
}
