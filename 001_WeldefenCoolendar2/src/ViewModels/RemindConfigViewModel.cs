/*
 * Edits the reminder settings stored on this computer: whether reminders are used, the timings,
 * and the sound. Loading reads RemindConfig and inserts each timing so the list stays sorted by
 * minutes. Any change to the list, or to a timing's choice or time, marks the page dirty. Saving
 * first checks that reminders in use have a timing and that a custom sound file exists. It then
 * writes a RemindConfig built from the stored one with this page's values, and only after that
 * write succeeds hands the timings to the engine.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.Windows;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The remind page: whether reminders come and when (the engine's RemindTimings), and their
    /// sound; kept in this computer's RemindConfig.
    /// </summary>
    public class RemindConfigViewModel : ConfigViewModel
    {
        private readonly SoundManager soundManager = new SoundManager();
        private bool isRemindUsed;
        private bool isSoundUsed;
        private RemindSoundType soundType;
        private string customSoundPath;
        private DelegateCommand addRemindTimingCommand;
        private DelegateCommand deleteRemindTimingCommand;
        private DelegateCommand browseSoundFileCommand;
        private DelegateCommand listenCommand;

        public RemindConfigViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.RemindTimingViewModels = new ObservableCollection<RemindTimingViewModel>();
            // Every collection change marks the page dirty: adding, removing, clearing and
            // inserting alike.
            this.RemindTimingViewModels.CollectionChanged += (_, e) => this.MarkDirty();
        }

        public bool IsRemindUsed
        {
            get { return this.isRemindUsed; }
            set { this.SetEditedProperty(ref this.isRemindUsed, value, "IsRemindUsed"); }
        }

        /// <summary>
        /// In the order of their time before the item.
        /// </summary>
        public ObservableCollection<RemindTimingViewModel> RemindTimingViewModels { get; private set; }

        public bool IsSoundUsed
        {
            get { return this.isSoundUsed; }
            set { this.SetEditedProperty(ref this.isSoundUsed, value, "IsSoundUsed"); }
        }

        public RemindSoundType SoundType
        {
            get { return this.soundType; }
            // The two derived radio-button properties are raised with SoundType so both bound
            // buttons refresh together.
            set { this.SetEditedProperty(ref this.soundType, value, "SoundType", "IsDefaultSoundType", "IsCustomSoundType"); }
        }

        public bool IsDefaultSoundType
        {
            get { return this.SoundType == RemindSoundType.Default; }
            // Setting false assigns the current type back, so unchecking one radio button never
            // changes the type. Only checking the other button does.
            set { this.SoundType = value ? RemindSoundType.Default : this.SoundType; }
        }

        public bool IsCustomSoundType
        {
            get { return this.SoundType == RemindSoundType.Custom; }
            set { this.SoundType = value ? RemindSoundType.Custom : this.SoundType; }
        }

        public string CustomSoundPath
        {
            get { return this.customSoundPath; }
            set { this.SetEditedProperty(ref this.customSoundPath, value, "CustomSoundPath"); }
        }

        public ICommand AddRemindTimingCommand
        {
            get
            {
                if (this.addRemindTimingCommand == null)
                    this.addRemindTimingCommand = new DelegateCommand(this.AddRemindTiming, () => this.IsNormal);
                return this.addRemindTimingCommand;
            }
        }

        public ICommand DeleteRemindTimingCommand
        {
            get
            {
                if (this.deleteRemindTimingCommand == null)
                    this.deleteRemindTimingCommand = new DelegateCommand(this.DeleteRemindTiming, this.CanDeleteRemindTiming);
                return this.deleteRemindTimingCommand;
            }
        }

        public ICommand BrowseSoundFileCommand
        {
            get
            {
                if (this.browseSoundFileCommand == null)
                    this.browseSoundFileCommand = new DelegateCommand(this.BrowseSoundFile, () => this.IsNormal);
                return this.browseSoundFileCommand;
            }
        }

        public ICommand ListenCommand
        {
            get
            {
                if (this.listenCommand == null)
                    this.listenCommand = new DelegateCommand(this.Listen, this.CanListen);
                return this.listenCommand;
            }
        }

        protected override string FailedToSaveMessage
        {
            get { return Resources.S_FailedToSaveRemindConfig; }
        }

        #region Remind timings

        /// <summary>
        /// Keeps the list in the order of the timings' minutes.
        /// </summary>
        private void InsertRemindTiming(RemindTiming remindTiming)
        {
            var viewModel = new RemindTimingViewModel(remindTiming);
            viewModel.PropertyChanged += (_, e) =>
            {
                // Only these three properties mark the page dirty. Other changes, such as
                // IsSelected, do not.
                if (e.PropertyName == "IsInUse" || e.PropertyName == "Time" || e.PropertyName == "TimeType")
                    this.MarkDirty();
            };
            // The insert position is the number of leading items with minutes not greater than the
            // new one. Example: with 5, 10 and 60 in the list, a new 10 gives index 2 and goes
            // after the existing 10. This relies on the list already being sorted.
            var index = this.RemindTimingViewModels.TakeWhile(p => p.TimeInMinute <= viewModel.TimeInMinute).Count();
            this.RemindTimingViewModels.Insert(index, viewModel);
        }

        public void AddRemindTiming()
        {
            // The dialog receives every current timing. A null result means the user cancelled,
            // and nothing changes.
            var remindTiming = RemindTimingEditorDialog.ShowRemindTimingEditorDialog(this.RemindTimingViewModels.Select(p => p.ToRemindTiming()).ToList());
            if (remindTiming != null)
                this.InsertRemindTiming(remindTiming);
        }

        /// <summary>
        /// Opened by a double click on a timing of the list.
        /// </summary>
        public void EditRemindTiming(RemindTimingViewModel remindTimingViewModel)
        {
            if (remindTimingViewModel == null)
                throw new ArgumentNullException("remindTimingViewModel");

            // The edited timing is passed along with the whole list. It is replaced by removing it
            // and inserting the result, so the list stays sorted when its minutes change.
            var remindTiming = RemindTimingEditorDialog.ShowRemindTimingEditorDialog(
                this.RemindTimingViewModels.Select(p => p.ToRemindTiming()).ToList(), remindTimingViewModel.ToRemindTiming());
            if (remindTiming == null)
                return;
            this.RemindTimingViewModels.Remove(remindTimingViewModel);
            this.InsertRemindTiming(remindTiming);
        }

        public bool CanDeleteRemindTiming()
        {
            return this.IsNormal && this.RemindTimingViewModels.Any(p => p.IsSelected);
        }

        public void DeleteRemindTiming()
        {
            if (!this.CanDeleteRemindTiming())
                return;

            // The selected items are copied to a list before removal, so the collection is not
            // changed while it is being enumerated.
            var targets = this.RemindTimingViewModels.Where(p => p.IsSelected).ToList();
            // Any answer other than OK leaves the list untouched.
            if (UIHelper.AskDeleteRemindTimings(targets.Count) != MessageBoxResult.OK)
                return;
            foreach (var target in targets)
                this.RemindTimingViewModels.Remove(target);
        }

        #endregion

        #region Sound

        public void BrowseSoundFile()
        {
            var filePath = UIHelper.AskSoundFilePath(this.CustomSoundPath);
            if (filePath == null)
                return;
            // Picking a file also switches the type to Custom.
            this.CustomSoundPath = filePath;
            this.SoundType = RemindSoundType.Custom;
        }

        public bool CanListen()
        {
            // The default sound can always be played. A custom sound only needs a non-empty path
            // here; the file's existence is checked on save.
            return this.SoundType == RemindSoundType.Default || !string.IsNullOrEmpty(this.CustomSoundPath);
        }

        /// <summary>
        /// Plays the chosen sound; a custom file that can't be played shows why.
        /// </summary>
        public void Listen()
        {
            if (!this.CanListen())
                return;
            this.soundManager.PlaySoundAsync(this.SoundType, this.CustomSoundPath);
        }

        #endregion

        protected override void LoadCoreAsync(bool forceRefresh)
        {
            // The config is read synchronously, and the load ends with no error.
            var config = RemindConfig.Load();
            this.EndLoad(null, () =>
            {
                this.IsRemindUsed = config.IsRemindUsed;
                this.RemindTimingViewModels.Clear();
                // Timings are inserted one by one, so the list is sorted whatever order they were
                // stored in.
                foreach (var remindTiming in config.RemindTimings)
                    this.InsertRemindTiming(remindTiming);
                this.IsSoundUsed = config.IsSoundUsed;
                this.SoundType = config.SoundType;
                this.CustomSoundPath = config.CustomSoundPath;
            });
        }

        /// <summary>
        /// Reminders in use need a timing, a custom sound in use its file; the engine reminds by the
        /// new timings at once.
        /// </summary>
        protected override void SaveCoreAsync(Action<AsyncEndedEventArgs> done)
        {
            // With reminders off, an empty list is accepted.
            if (this.IsRemindUsed && this.RemindTimingViewModels.Count == 0)
            {
                done(new AsyncEndedEventArgs(new InvalidOperationException(Resources.S_OneOrMoreRemindTimingIsRequired)));
                return;
            }
            // The file is checked only when a sound is used and its type is Custom.
            if (this.IsSoundUsed && this.SoundType == RemindSoundType.Custom && !File.Exists(this.CustomSoundPath))
            {
                done(new AsyncEndedEventArgs(new FileNotFoundException(string.Format(Resources.S_TheFileNotExist, this.CustomSoundPath))));
                return;
            }

            // Starts from the stored config, with every value this page edits set over it.
            var config = new RemindConfig(RemindConfig.Load())
            {
                IsRemindUsed = this.IsRemindUsed,
                RemindTimings = this.RemindTimingViewModels.Select(p => p.ToRemindTiming()).ToList(),
                IsSoundUsed = this.IsSoundUsed,
                SoundType = this.SoundType,
                CustomSoundPath = this.CustomSoundPath,
            };
            // A failed write goes to done, and the engine's timings stay as they were.
            try
            {
                config.Save();
            }
            catch (Exception ex)
            {
                done(new AsyncEndedEventArgs(ex));
                return;
            }

            // The engine gets null when reminders are off.
            App.Engine.RemindTimings = config.IsRemindUsed ? config.RemindTimings : null;
            done(AsyncEndedEventArgs.Success);
        }
    }
}
