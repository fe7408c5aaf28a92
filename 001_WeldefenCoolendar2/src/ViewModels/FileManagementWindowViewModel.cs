/*
 * Holds the search inputs in its own fields and turns them into a single FileListViewModel query.
 * Search and CanSearch pass the same filter arguments; Search also adds a sort built from the
 * list's current one with the chosen direction, and a range for the first page. Refresh calls the
 * list's LoadAsync(true) rather than reading the inputs. Persist and Recover go through the list,
 * and Recover copies the recovered query back into the input fields without running their setters.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The file management window: the search inputs (words, by name or owner, uploaded files
    /// only, newest or oldest first) over the existing FileListViewModel, which lists, pages,
    /// saves, attaches and deletes the files.
    /// </summary>
    public class FileManagementWindowViewModel : RefreshableWindowViewModel, IPersistableViewModel, ILoadInitializableViewModel
    {
        private FileListViewModel fileListViewModel;
        private string searchWords;
        private FileInfoSearchTarget searchTarget;
        private bool isUploadedFileOnly;
        private bool isAscending;
        private DelegateCommand searchCommand;
        private DelegateCommand cancelSearchCommand;
        private DelegateCommand toggleSortDirectionCommand;

        public FileManagementWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.WindowTitle = Properties.Resources.FileManagementWindow_Title;
        }

        public FileListViewModel FileListViewModel
        {
            get { return this.fileListViewModel ?? (this.fileListViewModel = new FileListViewModel(this.Dispatcher)); }
        }

        public string SearchWords
        {
            get { return this.searchWords; }
            set { this.SetProperty(ref this.searchWords, value, "SearchWords"); }
        }

        public bool IsNameSearchTarget
        {
            get { return this.searchTarget == FileInfoSearchTarget.Name; }
            // Only a true value is acted on; setting it to false changes nothing, so the target
            // moves only when the other option is chosen.
            set { if (value) this.SetSearchTarget(FileInfoSearchTarget.Name); }
        }

        public bool IsOwnerSearchTarget
        {
            get { return this.searchTarget == FileInfoSearchTarget.Owner; }
            set { if (value) this.SetSearchTarget(FileInfoSearchTarget.Owner); }
        }

        private void SetSearchTarget(FileInfoSearchTarget value)
        {
            // Both names are raised because a single stored value decides both properties.
            this.SetProperty(ref this.searchTarget, value, "IsNameSearchTarget", "IsOwnerSearchTarget");
        }

        /// <summary>
        /// Changing it searches again at once.
        /// </summary>
        public bool IsUploadedFileOnly
        {
            get { return this.isUploadedFileOnly; }
            set
            {
                // SetProperty returns true only on a change, so setting the same value does not
                // search again.
                if (this.SetProperty(ref this.isUploadedFileOnly, value, "IsUploadedFileOnly"))
                    this.Search();
            }
        }

        public bool IsAscending
        {
            get { return this.isAscending; }
            // The value changes here only through the toggle command, and through the field in
            // Recover. It also raises SortDirectionToolTip, which reads the same field.
            private set { this.SetProperty(ref this.isAscending, value, "IsAscending", "SortDirectionToolTip"); }
        }

        public string SortDirectionToolTip
        {
            get { return this.isAscending ? Properties.Resources.FileManagementWindow_Button_ToolTip_OrderByCreateDateAsc : Properties.Resources.FileManagementWindow_Button_ToolTip_OrderByCreateDateDesc; }
        }

        public ICommand SearchCommand
        {
            get { return this.searchCommand ?? (this.searchCommand = new DelegateCommand(this.Search, this.CanSearch)); }
        }

        public ICommand CancelSearchCommand
        {
            get
            {
                return this.cancelSearchCommand ?? (this.cancelSearchCommand = new DelegateCommand(() =>
                {
                    // Clearing the words first makes the search that follows run on the other
                    // inputs alone.
                    this.SearchWords = null;
                    this.Search();
                }, this.CanSearch));
            }
        }

        public ICommand ToggleSortDirectionCommand
        {
            get
            {
                return this.toggleSortDirectionCommand ?? (this.toggleSortDirectionCommand = new DelegateCommand(() =>
                {
                    this.IsAscending = !this.IsAscending;
                    this.Search();
                }, this.CanSearch));
            }
        }

        public bool CanSearch()
        {
            // An unchecked box is passed as null, not false. Search uses the same mapping, and
            // Recover maps back with == true, so a recovered false or null both leave the box
            // unchecked. No range is passed here.
            return this.FileListViewModel.CanLoadAsync(this.isUploadedFileOnly ? true : (bool?)null, this.searchTarget, this.searchWords, null, this.FileListViewModel.Sort);
        }

        /// <summary>
        /// Loads the first page for the inputs as they are.
        /// </summary>
        public void Search()
        {
            if (!this.CanSearch())
                return;

            // Built from the list's current Sort, with only Direction taken from isAscending.
            var sort = new Sort<FileInfoSortTarget>(this.FileListViewModel.Sort)
            {
                Direction = this.isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending
            };
            // The index is always 0: with a page size of 20, a search shows files 1 to 20 whatever
            // page was showing before.
            var range = new Range { Index = 0, Count = this.FileListViewModel.PageRunnerViewModel.PageSize };
            this.FileListViewModel.LoadAsync(this.isUploadedFileOnly ? true : (bool?)null, this.searchTarget, this.searchWords, range, sort);
        }

        public void InitializeLoadAsync()
        {
            // Searches on every call, unlike ConfigViewModel, which loads only when the page is
            // not yet loaded or its load failed.
            this.Search();
        }

        public override void Refresh()
        {
            if (!this.CanRefresh())
                return;

            // Calls the list's LoadAsync(true) instead of Search, so inputs edited since the last
            // search are not read.
            this.FileListViewModel.LoadAsync(true);
        }

        public string Persist()
        {
            // The persisted text is the list's own.
            return this.FileListViewModel.Persist();
        }

        /// <summary>
        /// The inputs take the recovered search so the first load repeats it.
        /// </summary>
        public void Recover(string persistedData)
        {
            this.FileListViewModel.Recover(persistedData);
            // The fields are set directly so that IsUploadedFileOnly's setter does not start a
            // search. The single notification below then updates every bound input.
            this.searchWords = this.FileListViewModel.SearchWords;
            this.searchTarget = this.FileListViewModel.SearchTarget;
            this.isUploadedFileOnly = this.FileListViewModel.IsUploaded == true;
            // A missing sort counts as descending.
            this.isAscending = this.FileListViewModel.Sort != null && this.FileListViewModel.Sort.Direction == ListSortDirection.Ascending;
            this.OnPropertyChanged("SearchWords", "IsNameSearchTarget", "IsOwnerSearchTarget", "IsUploadedFileOnly", "IsAscending", "SortDirectionToolTip");
        }
    }
}
