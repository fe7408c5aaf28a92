/*
 * Edits settings of this computer only: keeping windows on top, multi-instance mode, the default
 * download folder, the completed-download notice, and whether the program runs at user logon.
 * LoadCoreAsync reads three config objects and the Run registry value, then assigns them through
 * the setters inside EndLoad's callback. SaveCoreAsync builds each config from the loaded one with
 * only this page's fields set, saves it, and then writes or removes the registry value. Any
 * failure goes to the done callback before Topmost is applied to windows. On success, Topmost is
 * applied and Success is reported.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The basic page: settings of this computer only (WindowConfig, RuntimeConfig, DownloadConfig
    /// and the run-at-startup entry of the user's registry, the one the installer writes).
    /// </summary>
    public class BasicConfigViewModel : ConfigViewModel
    {
        /// <summary>
        /// The per-user Run key under HKEY_CURRENT_USER; Windows runs the command in each of its
        /// values at user logon.
        /// </summary>
        private const string RunRegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunRegistryValueName = "Coolendar2";

        private bool topmost;
        private bool isMultiInstanceMode;
        private bool runAtStartup;
        private string defaultFolderPath;
        private bool isCompletedDownloadNotified;
        private DelegateCommand browseDefaultFolderCommand;

        public BasicConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public bool Topmost
        {
            get { return this.topmost; }
            set { this.SetEditedProperty(ref this.topmost, value, "Topmost"); }
        }

        public bool IsMultiInstanceMode
        {
            get { return this.isMultiInstanceMode; }
            set { this.SetEditedProperty(ref this.isMultiInstanceMode, value, "IsMultiInstanceMode"); }
        }

        public bool RunAtStartup
        {
            get { return this.runAtStartup; }
            set { this.SetEditedProperty(ref this.runAtStartup, value, "RunAtStartup"); }
        }

        public string DefaultFolderPath
        {
            get { return this.defaultFolderPath; }
            set { this.SetEditedProperty(ref this.defaultFolderPath, value, "DefaultFolderPath"); }
        }

        public bool IsCompletedDownloadNotified
        {
            get { return this.isCompletedDownloadNotified; }
            set { this.SetEditedProperty(ref this.isCompletedDownloadNotified, value, "IsCompletedDownloadNotified"); }
        }

        public ICommand BrowseDefaultFolderCommand
        {
            get
            {
                if (this.browseDefaultFolderCommand == null)
                    this.browseDefaultFolderCommand = new DelegateCommand(this.BrowseDefaultFolder, () => this.IsNormal);
                return this.browseDefaultFolderCommand;
            }
        }

        protected override string FailedToSaveMessage
        {
            get { return Resources.S_FailedToSaveBasicConfig; }
        }

        public void BrowseDefaultFolder()
        {
            var folderPath = UIHelper.AskFolderPath(this.DefaultFolderPath);
            if (folderPath != null)
                this.DefaultFolderPath = folderPath;
        }

        protected override void LoadCoreAsync(bool forceRefresh)
        {
            var windowConfig = WindowConfig.Load();
            var runtimeConfig = RuntimeConfig.Load();
            var downloadConfig = DownloadConfig.Load();
            bool runAtStartup;
            // OpenSubKey returns null when the key is absent, which counts as not running at
            // startup. Only the value's presence is checked, not its content.
            using (var key = Registry.CurrentUser.OpenSubKey(RunRegistryKeyPath))
            {
                runAtStartup = key != null && key.GetValue(RunRegistryValueName) != null;
            }

            // Values are read first and assigned to the properties only inside the action given to
            // EndLoad.
            this.EndLoad(null, () =>
            {
                this.Topmost = windowConfig.Topmost;
                this.IsMultiInstanceMode = runtimeConfig.IsMultiInstanceMode;
                this.RunAtStartup = runAtStartup;
                this.DefaultFolderPath = downloadConfig.DefaultFolderPath;
                this.IsCompletedDownloadNotified = downloadConfig.IsCompletedDownloadNotified;
            });
        }

        /// <summary>
        /// Writes the three configs and the registry entry; open windows take the new Topmost at
        /// once, the multi-instance mode applies from the next start.
        /// </summary>
        protected override void SaveCoreAsync(Action<AsyncEndedEventArgs> done)
        {
            try
            {
                // Each config starts from the loaded one with only this page's fields set, then is
                // saved; the three saves run one after another.
                new WindowConfig(WindowConfig.Load()) { Topmost = this.Topmost }.Save();
                new RuntimeConfig(RuntimeConfig.Load()) { IsMultiInstanceMode = this.IsMultiInstanceMode }.Save();
                new DownloadConfig(DownloadConfig.Load())
                {
                    // A blank or whitespace-only path is stored as null instead of as typed; for
                    // example, "   " becomes null.
                    DefaultFolderPath = string.IsNullOrWhiteSpace(this.DefaultFolderPath) ? null : this.DefaultFolderPath,
                    IsCompletedDownloadNotified = this.IsCompletedDownloadNotified,
                }.Save();

                // CreateSubKey opens the key for writing and creates it if it does not exist.
                using (var key = Registry.CurrentUser.CreateSubKey(RunRegistryKeyPath))
                {
                    // The path is wrapped in quotes so that a path containing spaces stays one
                    // command. Passing false to DeleteValue makes it do nothing when the value is
                    // already absent.
                    if (this.RunAtStartup)
                        key.SetValue(RunRegistryValueName, "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"");
                    else
                        key.DeleteValue(RunRegistryValueName, false);
                }
            }
            catch (Exception ex)
            {
                // Configs saved before the failing step stay saved. The exception goes to done,
                // and Topmost is not applied to windows.
                done(new AsyncEndedEventArgs(ex));
                return;
            }

            // Reached only after every config and the registry entry were written, so open windows
            // change only on a full save.
            App.SetWindowTopmostAsync(null, null, this.Topmost);
            done(AsyncEndedEventArgs.Success);
        }
    }
}
