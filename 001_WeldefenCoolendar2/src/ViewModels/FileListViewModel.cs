/*
 * Shows a list of uploaded or pending files together with the file links that tie them to
 * calendars, schedules, tasks and folders, and lets the user download them, attach them to new
 * items or delete their links. LoadAsync checks that loading is allowed, clears the list and calls
 * the static LoadDataAsync. That method chains engine calls (an optional user lookup, then file
 * infos, their file links, and the link targets) and hands back a LoadDataResult. LoadAsync then
 * rebuilds the item view models, stores the criteria it used and updates paging. Afterwards,
 * Update applies engine change tags to the loaded items. Persist and Recover keep the criteria
 * between sessions through the nested PersistedData contract.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Forms = System.Windows.Forms;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// ファイル情報の一覧表示 UI を
    /// 提供する <c>ViewModel</c> です。
    /// </summary>
    public class FileListViewModel
        : UpdatableViewModel, IPersistableViewModel, IContentCompletableViewModel
    {
        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="dispatcher">
        /// UI スレッドの <see cref="System.Windows.Threading.Dispatcher"/>。
        /// </param>
        public FileListViewModel(Dispatcher dispatcher)
            : base(dispatcher) { }

        #region -IsCalendarAttachedFileSupported・IsScheduleAttachedFileSupported・IsTaskAttachedFileSupported
        /// <summary>
        /// 現サーバがカレンダ添付ファイル機能に対応しているかを取得します。
        /// </summary>
        /// <value>
        /// 現サーバがカレンダ添付ファイル機能に対応していれば <c>true</c>、
        /// 非対応であれば <c>false</c> が格納されています。
        /// </value>
        public bool IsCalendarAttachedFileSupported
        {
            // Each support flag reads the engine's cached metadata on every access. When no
            // metadata has been cached yet, the flag is false instead of failing on a null
            // reference.
            get { var meta = App.Engine.GetCachedMetadata(); return meta != null && meta.IsCalendarAttachedFileSupported; }
        }

        /// <summary>
        /// 現サーバがスケジュール添付ファイル機能に対応しているかを取得します。
        /// </summary>
        /// <value>
        /// 現サーバがスケジュール添付ファイル機能に対応していれば <c>true</c>、
        /// 非対応であれば <c>false</c> が格納されています。
        /// </value>
        public bool IsScheduleAttachedFileSupported
        {
            get { var meta = App.Engine.GetCachedMetadata(); return meta != null && meta.IsScheduleAttachedFileSupported; }
        }

        /// <summary>
        /// 現サーバがタスク添付ファイル機能に対応しているかを取得します。
        /// </summary>
        /// <value>
        /// 現サーバがタスク添付ファイル機能に対応していれば <c>true</c>、
        /// 非対応であれば <c>false</c> が格納されています。
        /// </value>
        public bool IsTaskAttachedFileSupported
        {
            get { var meta = App.Engine.GetCachedMetadata(); return meta != null && meta.IsTaskAttachedFileSupported; }
        }
        #endregion

        #region -IsAttachToNewItemSupported
        /// <summary>
        /// 現サーバが新規対象項目への添付機能に対応しているかを取得します。
        /// </summary>
        /// <value>
        /// 現サーバが新規対象項目への添付機能に対応していれば <c>true</c>、
        /// 非対応であれば <c>false</c> が格納されています。
        /// </value>
        public bool IsAttachToNewItemSupported
        {
            get
            {
                // True as soon as any one of the three attachment kinds is supported. For example,
                // a server that supports only task attachments still enables the shared new-item
                // attach UI.
                return this.IsCalendarAttachedFileSupported ||
                    this.IsScheduleAttachedFileSupported || this.IsTaskAttachedFileSupported;
            }
        }
        #endregion

        #region -IsUploaded
        /// <summary>
        /// PersistedData.DefaultIsUploaded is a static readonly bool? that its static constructor
        /// never assigns, so it is null. A fresh view model therefore asks for uploaded and
        /// non-uploaded files alike until Recover or LoadAsync sets a value.
        /// </summary>
        private bool? isUploaded = PersistedData.DefaultIsUploaded;
        /// <summary>
        /// 要求されたアップロード済みファイルを取得します。
        /// </summary>
        /// <value>
        /// 要求されたアップロード済みファイルを表す値に
        /// <c>true</c> が指定されている場合は、
        /// アップロード済みのみが取得されている状態を、
        /// <c>false</c> が指定されている場合は、
        /// 未アップロードのみが取得されている状態を、
        /// <c>null</c> が指定されている場合は、
        /// アップロード済みと未アップロードの双方が取得されている状態を意味します。
        /// </value>
        public bool? IsUploaded
        {
            get { return this.isUploaded; }
            private set { this.SetProperty(ref this.isUploaded, value, "IsUploaded"); }
        }
        #endregion

        #region -SearchTarget
        /// <summary>
        /// Holds the search target from the last successful load or from Recover. Until either
        /// runs, it keeps the enum's default value. LoadAsync(bool) and the page runner reuse it as
        /// it stands.
        /// </summary>
        private FileInfoSearchTarget searchTarget;
        /// <summary>
        /// 検索対象が格納されたプロパティを取得します。
        /// </summary>
        /// <value>
        /// 検索対象が格納されています。
        /// </value>
        public FileInfoSearchTarget SearchTarget
        {
            get { return this.searchTarget; }
            private set { this.SetProperty(ref this.searchTarget, value, "SearchTarget"); }
        }
        #endregion

        #region -SearchWords
        private string searchWords;
        /// <summary>
        /// 検索語句が格納されたプロパティを取得します。
        /// </summary>
        /// <value>
        /// 検索語句を表す <see cref="System.String"/> 型の値、
        /// または検索語句の指定がなければ <c>null</c> が格納されています。
        /// </value>
        public string SearchWords
        {
            get { return this.searchWords; }
            private set { this.SetProperty(ref this.searchWords, value, "SearchWords"); }
        }
        #endregion

        #region -Sort
        /// <summary>
        /// Starts as the shared frozen PersistedData.DefaultSort, which is newest LastWriteDateTime
        /// first. The same instance is handed to every new view model, so it is only replaced here,
        /// never edited.
        /// </summary>
        private Sort<FileInfoSortTarget> sort = PersistedData.DefaultSort;
        /// <summary>
        /// <see cref="FileListViewModel"/> のソートが格納されたプロパティを取得します。
        /// </summary>
        /// <value>
        /// ソートを表す <see cref="Weldefen.CoolendarCommonApi.DataContracts.Sort{TSortTarget}"/> 型の値、
        /// またはソートの指定がなければ <c>null</c> が格納されています。
        /// </value>
        public Sort<FileInfoSortTarget> Sort
        {
            get { return this.sort; }
            private set { this.SetProperty(ref this.sort, value, "Sort"); }
        }
        #endregion

        #region -Range
        /// <summary>
        /// Null means the list is loaded without paging. A non-null value is the caller's range as
        /// passed to LoadAsync, not the copy that LoadDataAsync enlarges by one. Persist does not
        /// save it, so Recover leaves it unchanged.
        /// </summary>
        private Range range;
        /// <summary>
        /// <see cref="FileListViewModel"/> の取得範囲が格納されたプロパティを取得します。
        /// </summary>
        /// <value>
        /// <see cref="FileListViewModel"/> の取得範囲を表す
        /// <see cref="Weldefen.CoolendarCommonApi.DataContracts.Range"/> 型の値、
        /// または取得範囲の指定がなければ <c>null</c> が格納されています。
        /// </value>
        public Range Range
        {
            get { return this.range; }
            private set { this.SetProperty(ref this.range, value, "Range"); }
        }
        #endregion

        #region -IsPageAvailable
        /// <summary>
        /// Set only at the end of a successful LoadAsync. It is true when a range is in use and
        /// there is either an earlier page (Index not 0) or more rows than fit on the current page.
        /// </summary>
        private bool isPageAvailable;
        /// <summary>
        /// <see cref="FileListViewModel"/> のページ遷移が可能かどうかを取得
        /// します。
        /// </summary>
        /// <value>
        /// <see cref="FileListViewModel"/> のページ遷移が可能ならば
        /// <c>true</c>、不可能ならば <c>false</c> が格納されます。
        /// </value>
        public bool IsPageAvailable
        {
            get { return this.isPageAvailable; }
            private set { this.SetProperty(ref this.isPageAvailable, value, "IsPageAvailable"); }
        }
        #endregion

        #region -IsLargeEnough
        /// <summary>
        /// 表示ファイル数が十分か否かを取得します。
        /// </summary>
        /// <value>
        /// 十分であれば <c>true</c>、すこし少なければ <c>false</c> が
        /// 格納されています。
        /// </value>
        public bool IsLargeEnough { get { return LargeEnoughBaseCount <= this.FileInfoViewModels.Count; } }
        #endregion

        #region -FileInfoViewModels
        private ObservableCollection<FileListItemViewModel> fileInfoViewModels;
        private ObservableCollection<FileListItemViewModel> FileInfoViewModels
        {
            get
            {
                // Created lazily, and this one instance backs FileInfoCollectionView and
                // SelectableViewModelHelper alike. Replacing the field later would disconnect
                // those wrappers, so callers use Clear and Add instead.
                if (this.fileInfoViewModels == null)
                {
                    this.fileInfoViewModels = new ObservableCollection<FileListItemViewModel>();
                    // Only Add, Remove and Reset change the item count, so only they re-raise
                    // IsLargeEnough. Clear in LoadAsync arrives as Reset, and each Add during a
                    // reload raises it once per item. Replace and Move leave the count alone and
                    // are ignored.
                    this.fileInfoViewModels.CollectionChanged += (_, e) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                            case NotifyCollectionChangedAction.Remove:
                            case NotifyCollectionChangedAction.Reset:
                                this.OnPropertyChanged("IsLargeEnough");
                                break;
                        }
                    };
                }
                return this.fileInfoViewModels;
            }
        }
        #endregion

        #region -FileInfoCollectionView
        private ListCollectionView fileInfoCollectionView;
        /// <summary>
        /// <see cref="FileInfoViewModels"/> にアクセスするのに使用する
        /// <see cref="System.Windows.Data.ListCollectionView"/> を取得します。
        /// </summary>
        /// <value>
        /// <see cref="FileInfoViewModels"/> にアクセスするのに使用する
        /// <see cref="System.Windows.Data.ListCollectionView"/> が格納
        /// されています。
        /// </value>
        public ListCollectionView FileInfoCollectionView
        {
            get
            {
                if (this.fileInfoCollectionView == null)
                {
                    // Wraps the same collection the view model fills, so additions made through
                    // BeginInvoke in LoadAsync show up in this view. It is built on first access
                    // and reused after that.
                    this.fileInfoCollectionView = new ListCollectionView(this.FileInfoViewModels);
                }
                return this.fileInfoCollectionView;
            }
        }
        #endregion

        #region -PageRunnerViewModel
        private PageRunnerViewModel pageRunnerViewModel;
        /// <summary>
        /// ページ送りに関する UI を提供する <c>ViewModel</c> を取得します。
        /// </summary>
        /// <value>
        /// ページ送りに関する UI を提供する <c>ViewModel</c> が格納されて
        /// います。
        /// </value>
        public PageRunnerViewModel PageRunnerViewModel
        {
            get
            {
                if (this.pageRunnerViewModel == null)
                {
                    // The page runner is created on first access with the constructor argument
                    // shown. LoadAsync later feeds it the current index, the fetched row count and
                    // the page size through SetPageInfo.
                    this.pageRunnerViewModel = new PageRunnerViewModel(10);
                    this.pageRunnerViewModel.MoveRequested += (_, e) =>
                    {
                        // Turns the page runner's move request into a Range of e.Count rows
                        // starting at e.FirstItemIndex. For example, FirstItemIndex 20 with Count
                        // 10 asks for rows 20 to 29.
                        var range = new Range
                        {
                            Index = e.FirstItemIndex,
                            Count = e.Count
                        };
                        // Reloads with the stored criteria and only the range swapped. If
                        // CanLoadAsync refuses, for example while a load is in progress or when
                        // disconnected, the move request is dropped silently.
                        this.LoadAsync(
                            this.IsUploaded, this.SearchTarget, this.SearchWords, range, this.Sort);
                    };
                }
                return this.pageRunnerViewModel;
            }
        }
        #endregion

        #region -SelectableViewModelHelper
        private SelectableViewModelHelper<FileListItemViewModel> selectableViewModelHelper;
        private SelectableViewModelHelper<FileListItemViewModel> SelectableViewModelHelper
        {
            get
            {
                if (this.selectableViewModelHelper == null)
                {
                    // Selection commands operate on the same FileInfoViewModels instance. Items
                    // added by a reload are therefore visible to SelectAll and to GetSelectedItems
                    // without any re-registration.
                    this.selectableViewModelHelper =
                        new SelectableViewModelHelper<FileListItemViewModel>(this.FileInfoViewModels);
                }
                return this.selectableViewModelHelper;
            }
        }
        #endregion

        #region -SelectAllCommand
        /// <summary>
        /// 登録されているすべての <see cref="FileListItemViewModel"/> を選択する
        /// ためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// 登録されているすべての <see cref="FileListItemViewModel"/> を選択する
        /// ためのコマンドが格納されています。
        /// </value>
        public ICommand SelectAllCommand { get { return this.SelectableViewModelHelper.SelectAllCommand; } }
        #endregion

        #region -SelectCommand
        /// <summary>
        /// 可変引数に指定されたすべての <see cref="FileListItemViewModel"/> を選択する
        /// ためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// 可変引数に指定されたすべての <see cref="FileListItemViewModel"/> を選択する
        /// ためのコマンドが格納されています。
        /// </value>
        public ICommand SelectCommand { get { return this.SelectableViewModelHelper.SelectCommand; } }
        #endregion

        #region -DeselectCommand
        /// <summary>
        /// 可変引数に指定されたすべての <see cref="FileListItemViewModel"/> の選択を
        /// 解除するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// 可変引数に指定されたすべての <see cref="FileListItemViewModel"/> の選択を
        /// 解除するためのコマンドが格納されています。
        /// </value>
        public ICommand DeselectCommand { get { return this.SelectableViewModelHelper.DeselectCommand; } }
        #endregion

        #region -SaveFileInfoForRelatedCommand
        private DelegateCommand<FileListItemViewModel> saveFileInfoForRelatedCommand;
        /// <summary>
        /// <see cref="SaveFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="SaveFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドが格納されています。
        /// </value>
        public ICommand SaveFileInfoForRelatedCommand
        {
            get
            {
                if (this.saveFileInfoForRelatedCommand == null)
                {
                    // Both delegates take GetRelatedItems for the command parameter and snapshot
                    // it with ToArray, so the save works on a fixed array even if the list changes
                    // meanwhile. isAutoRun is false because the command is always user-initiated.
                    this.saveFileInfoForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.SaveFileInfo(
                        FileInfoViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanSaveFileInfo(
                            FileInfoViewModels.GetRelatedItems(p).ToArray(), false));
                }
                return this.saveFileInfoForRelatedCommand;
            }
        }
        #endregion

        #region -SaveFileInfoAtForRelatedCommand
        private DelegateCommand<FileListItemViewModel> saveFileInfoAtForRelatedCommand;
        /// <summary>
        /// <see cref="SaveFileInfoAt(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="SaveFileInfoAt(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドが格納されています。
        /// </value>
        public ICommand SaveFileInfoAtForRelatedCommand
        {
            get
            {
                if (this.saveFileInfoAtForRelatedCommand == null)
                {
                    // Same snapshot pattern as the default-folder save, but SaveFileInfoAt shows a
                    // folder picker before queuing any download.
                    this.saveFileInfoAtForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.SaveFileInfoAt(FileInfoViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanSaveFileInfoAt(FileInfoViewModels.GetRelatedItems(p).ToArray(), false));
                }
                return this.saveFileInfoAtForRelatedCommand;
            }
        }
        #endregion

        #region -SaveFileInfoAsCommand
        private DelegateCommand<FileListItemViewModel> saveFileInfoAsCommand;
        /// <summary>
        /// <see cref="SaveFileInfoAs(FileListItemViewModel)"/> を実行するための
        /// コマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="SaveFileInfoAs(FileListItemViewModel)"/> を実行するための
        /// コマンドが格納されています。
        /// </value>
        public ICommand SaveFileInfoAsCommand
        {
            get
            {
                if (this.saveFileInfoAsCommand == null)
                {
                    // Acts on the single parameter item only, not on its related items, because
                    // the user picks one target file path for one file.
                    this.saveFileInfoAsCommand = new DelegateCommand<FileListItemViewModel>
                        (new Action<FileListItemViewModel>
                        (this.SaveFileInfoAs), this.CanSaveFileInfoAs);
                }
                return this.saveFileInfoAsCommand;
            }
        }
        #endregion

        #region -AttachFileInfoToNewCalendarForRelatedCommand
        private DelegateCommand<FileListItemViewModel> attachFileInfoToNewCalendarForRelatedCommand;
        /// <summary>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Calendar"/> 版を実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Calendar"/> 版を実行するためのコマンドが格納されています。
        /// </value>
        public ICommand AttachFileInfoToNewCalendarForRelatedCommand
        {
            get
            {
                if (this.attachFileInfoToNewCalendarForRelatedCommand == null)
                {
                    // The three attach commands differ only in the FileLinkTargetType they pass.
                    // Each snapshots the related items, and CanAttachFileInfoToNewItem decides
                    // whether the command is enabled.
                    this.attachFileInfoToNewCalendarForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.AttachFileInfoToNewItem(
                        FileLinkTargetType.Calendar, FileInfoViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileInfoToNewItem(
                            FileLinkTargetType.Calendar, FileInfoViewModels.GetRelatedItems(p).ToArray()));
                }
                return this.attachFileInfoToNewCalendarForRelatedCommand;
            }
        }
        #endregion

        #region -AttachFileInfoToNewScheduleForRelatedCommand
        private DelegateCommand<FileListItemViewModel> attachFileInfoToNewScheduleForRelatedCommand;
        /// <summary>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Schedule"/> 版を実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Schedule"/> 版を実行するためのコマンドが格納されています。
        /// </value>
        public ICommand AttachFileInfoToNewScheduleForRelatedCommand
        {
            get
            {
                if (this.attachFileInfoToNewScheduleForRelatedCommand == null)
                {
                    this.attachFileInfoToNewScheduleForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.AttachFileInfoToNewItem(
                        FileLinkTargetType.Schedule, FileInfoViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileInfoToNewItem(
                            FileLinkTargetType.Schedule, FileInfoViewModels.GetRelatedItems(p).ToArray()));
                }
                return this.attachFileInfoToNewScheduleForRelatedCommand;
            }
        }
        #endregion

        #region -AttachFileInfoToNewTaskForRelatedCommand
        private DelegateCommand<FileListItemViewModel> attachFileInfoToNewTaskForRelatedCommand;
        /// <summary>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Task"/> 版を実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// <see cref="FileLinkTargetType.Task"/> 版を実行するためのコマンドが格納されています。
        /// </value>
        public ICommand AttachFileInfoToNewTaskForRelatedCommand
        {
            get
            {
                if (this.attachFileInfoToNewTaskForRelatedCommand == null)
                {
                    this.attachFileInfoToNewTaskForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.AttachFileInfoToNewItem(
                        FileLinkTargetType.Task, FileInfoViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileInfoToNewItem(
                            FileLinkTargetType.Task, FileInfoViewModels.GetRelatedItems(p).ToArray()));
                }
                return this.attachFileInfoToNewTaskForRelatedCommand;
            }
        }
        #endregion

        #region -DeleteFileInfoForRelatedCommand
        private DelegateCommand<FileListItemViewModel> deleteFileInfoForRelatedCommand;
        /// <summary>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドが格納されています。
        /// </value>
        public ICommand DeleteFileInfoForRelatedCommand
        {
            get
            {
                if (this.deleteFileInfoForRelatedCommand == null)
                {
                    // Deletes the file links of the parameter's related items. The default
                    // askDelete of true means the user is always asked to confirm first.
                    this.deleteFileInfoForRelatedCommand = new DelegateCommand<FileListItemViewModel>
                        (p => this.DeleteFileInfo(FileInfoViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanDeleteFileInfo(FileInfoViewModels.GetRelatedItems(p).ToArray()));
                }
                return this.deleteFileInfoForRelatedCommand;
            }
        }
        #endregion

        #region -DeleteFileInfoForSelectedCommand
        private DelegateCommand deleteFileInfoForSelectedCommand;
        /// <summary>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> を
        /// 実行するためのコマンドが格納されています。
        /// </value>
        public ICommand DeleteFileInfoForSelectedCommand
        {
            get
            {
                if (this.deleteFileInfoForSelectedCommand == null)
                {
                    // Unlike the related variant, this command takes no parameter and acts on
                    // whatever GetSelectedItems yields at the moment of execution or of the
                    // CanExecute query.
                    this.deleteFileInfoForSelectedCommand = new DelegateCommand(
                        () => this.DeleteFileInfo(FileInfoViewModels.GetSelectedItems().ToArray()),
                        () => this.CanDeleteFileInfo(FileInfoViewModels.GetSelectedItems().ToArray()));
                }
                return this.deleteFileInfoForSelectedCommand;
            }
        }
        #endregion

        #region -OpenDownloadCommand
        private DelegateCommand openDownloadFolderCommand;
        /// <summary>
        /// <see cref="UIHelper.OpenDefaultDownloadFolder()"/> を実行する
        /// ためのコマンドを取得します。
        /// </summary>
        /// <value>
        /// <see cref="UIHelper.OpenDefaultDownloadFolder()"/> を実行する
        /// ためのコマンドが格納されています。
        /// </value>
        public ICommand OpenDownloadFolderCommand
        {
            get
            {
                if (this.openDownloadFolderCommand == null)
                {
                    // Has no can-execute delegate, so it stays enabled whatever the connection or
                    // list state is.
                    this.openDownloadFolderCommand =
                        new DelegateCommand(UIHelper.OpenDefaultDownloadFolder);
                }
                return this.openDownloadFolderCommand;
            }
        }
        #endregion

        private static FileListItemViewModel CreateFileInfoViewModel(
            Dispatcher dispatcher, IList<FileLink> fileLinks, FileInfo fileInfo)
        {
            // Runs on the thread of the load callback, not on the dispatcher. The dispatcher is
            // passed in so the item can reach its UI thread later on.
            var fileInfoViewModel = new FileListItemViewModel(dispatcher, fileInfo);
            // Scans every fetched link once per file, so building n items over m links costs n
            // times m comparisons. A link is attached when its key's FileInfoKey equals the file's
            // Key. A file with no matching link gets an empty RelatedFileLinks.
            var relatedFileLinks = fileLinks.Where(fileLink => fileLink.Key.FileInfoKey == fileInfo.Key);
            foreach (var relatedFileLink in relatedFileLinks)
            {
                fileInfoViewModel.RelatedFileLinks.Add(relatedFileLink);
            }
            return fileInfoViewModel;
        }

        /// <summary>
        /// <see cref="SaveFileInfo(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であるかどうかを取得します。
        /// </summary>
        /// <param name="targets">
        /// 保存対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <param name="isAutoRun">
        /// 処理が自動実行の場合は <c>true</c>、
        /// ユーザの明示的操作に伴って実行された処理の場合は <c>false</c>。
        /// </param>
        /// <returns>
        /// <see cref="SaveFileInfo(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であれば <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        /// <seealso cref="Weldefen.Coolendar2.ViewModels.FileListViewModel.SaveFileInfo"/>
        public bool CanSaveFileInfo(IList<FileListItemViewModel> targets, bool isAutoRun = false)
        {
            // A null or empty selection can never be saved. This check also guards the Count and
            // Where calls in the private SaveFileInfo, which runs only after this method returns
            // true.
            if (targets == null || !targets.Any()) return false;
            // Requires a logged-in identity, a live connection, and a list that is either showing
            // items or showing the empty state. During Progress or Error, saving is disabled.
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected ||
                (!this.IsNormal && !this.IsEmpty)) return false;
            // One uploaded target is enough to enable saving. Targets that are not uploaded are
            // filtered out later, after the user confirms.
            if (!targets.Any(p => p.IsUploaded)) return false;
            return true;
        }

        private void SaveFileInfo(IList<FileListItemViewModel> targets, string folderPath,
            bool isAutoRun = false)
        {
            // The public overload passes DownloadConfig's default folder straight through, so a
            // missing default folder surfaces here as an ArgumentNullException, before any dialog
            // is shown.
            if (folderPath == null) throw new ArgumentNullException("folderPath");
            if (!this.CanSaveFileInfo(targets, isAutoRun)) return;
            var notUploadedCount = targets.Count(p => !p.IsUploaded);
            // For example, 5 targets of which 2 are not uploaded ask the user whether to continue
            // with the count 2. Any answer other than OK cancels the whole save.
            if (0 < notUploadedCount &&
                UIHelper.AskOkCancel(string.Format(Resources.S_TheNItemCanNotBeSavedBecauseNotUploaded_ContinueQ, notUploadedCount)) !=
                MessageBoxResult.OK) return;
            // From here on, only uploaded targets are used. The list is pre-sized to their count
            // because at most one request is built per target.
            var targets_ = targets.Where(p => p.IsUploaded).ToArray();
            var requests = new List<UploadDownloadRequest>(targets_.Length);
            for (var i = 0; i < targets_.Length; i++)
            {
                var fileName = GetLocalFileName(targets_[i].FileInfo.Name);
                // A server name that reduces to no usable file name (see GetLocalFileName) skips
                // only that file instead of aborting the batch.
                if (fileName == null) continue;
                requests.Add(new UploadDownloadRequest(false,
                    targets_[i].FileInfo.Key, targets_[i].FileInfo.Size,
                    System.IO.Path.Combine(folderPath, fileName), isAutoRun));
            }
            // Every candidate may have been skipped for a bad name. In that case nothing is queued
            // and no message is shown.
            if (requests.Count == 0) return;
            App.EnqueueUploadDownloadAsync(requests.ToArray());
        }

        private static string GetLocalFileName(string name)
        {
            // Null or empty names are rejected up front, so Path.GetFileName is never called with
            // them.
            if (string.IsNullOrEmpty(name)) return null;
            // Keeps only the last path segment, so a name such as "a\b\c.txt" becomes "c.txt". The
            // downloaded file is then always placed directly inside the chosen folder.
            var fileName = System.IO.Path.GetFileName(name);
            // A name ending in a separator gives an empty segment. Blank, "." and ".." segments
            // would not name a file inside the target folder. All of these return null, and the
            // caller skips that file.
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..") return null;
            return fileName;
        }

        /// <summary>
        /// 指定した <see cref="FileListItemViewModel"/> のファイルを既定の保存先へダウンロード
        /// します。
        /// </summary>
        /// <param name="targets">
        /// 保存対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <param name="isAutoRun">
        /// 処理が自動実行の場合は <c>true</c>、
        /// ユーザの明示的操作に伴って実行された処理の場合は <c>false</c>。
        /// </param>
        public void SaveFileInfo(IList<FileListItemViewModel> targets, bool isAutoRun = false)
        {
            // Reads the download configuration on each call, so a changed default folder applies
            // to the next save without reloading the view model.
            this.SaveFileInfo(targets, DownloadConfig.Load().DefaultFolderPath, isAutoRun);
        }

        /// <summary>
        /// <see cref="SaveFileInfoAt(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であるかどうかを取得します。
        /// </summary>
        /// <param name="targets">
        /// 保存対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <param name="isAutoRun">
        /// 処理が自動実行の場合は <c>true</c>、
        /// ユーザの明示的操作に伴って実行された処理の場合は <c>false</c>。
        /// </param>
        /// <returns>
        /// <see cref="SaveFileInfoAt(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であれば <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        /// <seealso cref="Weldefen.Coolendar2.ViewModels.FileListViewModel.SaveFileInfoAt"/>
        public bool CanSaveFileInfoAt(IList<FileListItemViewModel> targets, bool isAutoRun = false)
        {
            // Same rules as the default-folder save. In particular, at least one uploaded target
            // is needed before the folder dialog can open.
            return this.CanSaveFileInfo(targets, isAutoRun);
        }

        /// <summary>
        /// 保存先フォルダを確認してから指定した <see cref="FileListItemViewModel"/> の
        /// ファイルをダウンロードします。
        /// </summary>
        /// <param name="targets">
        /// 保存対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <param name="isAutoRun">
        /// 処理が自動実行の場合は <c>true</c>、
        /// ユーザの明示的操作に伴って実行された処理の場合は <c>false</c>。
        /// </param>
        public void SaveFileInfoAt(IList<FileListItemViewModel> targets, bool isAutoRun = false)
        {
            if (!this.CanSaveFileInfoAt(targets, isAutoRun)) return;
            string folderPath = null;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Any result other than OK leaves folderPath null, and the method returns without
            // queuing anything.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                folderPath = dialog.SelectedPath;
            }
            if (folderPath == null) return;
            this.SaveFileInfo(targets, folderPath, isAutoRun);
        }

        /// <summary>
        /// <see cref="SaveFileInfoAs"/> の呼び出しが有効であるかどうかを取得
        /// します。
        /// </summary>
        /// <param name="target">
        /// 保存対象の <see cref="FileListItemViewModel"/>。
        /// </param>
        /// <returns>
        /// <see cref="SaveFileInfoAs"/> の呼び出しが有効であれば
        /// <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        /// <seealso cref="Weldefen.Coolendar2.ViewModels.FileListViewModel.SaveFileInfoAs"/>
        public bool CanSaveFileInfoAs(FileListItemViewModel target)
        {
            if (target == null) return false;
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected ||
                (!this.IsNormal && !this.IsEmpty)) return false;
            // A single download needs that very file to be uploaded. Unlike the multi-target save,
            // there is no partial-save confirmation here.
            if (!target.IsUploaded) return false;
            return true;
        }

        /// <summary>
        /// 保存先ファイルパスを確認してから指定した <see cref="FileListItemViewModel"/> の
        /// ファイルをダウンロードします。
        /// </summary>
        /// <param name="target">
        /// 保存対象の <see cref="FileListItemViewModel"/>。
        /// </param>
        public void SaveFileInfoAs(FileListItemViewModel target)
        {
            if (!this.CanSaveFileInfoAs(target)) return;
            // The server-side name is offered as the suggested file name. A null result is treated
            // as the user cancelling.
            var filePath = UIHelper.AskFilePathToSave(target.Name);
            if (filePath == null) return;
            // Passes the same false first argument as the folder saves and marks the request as
            // user-initiated, because it comes from an explicit save-as.
            App.EnqueueUploadDownloadAsync(new[] { new UploadDownloadRequest(false,
                target.FileInfo.Key, target.FileInfo.Size, filePath,
                isAutoRun: false) });
        }

        /// <summary>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の呼び出しが有効であるかどうかを取得します。
        /// </summary>
        /// <param name="fileLinkTargetType">
        /// 添付先の種類を表す <see cref="FileLinkTargetType"/> 値。
        /// </param>
        /// <param name="targets">
        /// 添付対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <returns>
        /// <see cref="AttachFileInfoToNewItem(FileLinkTargetType,IList{FileListItemViewModel})"/> の
        /// 呼び出しが有効であれば <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        /// <seealso cref="Weldefen.Coolendar2.ViewModels.FileListViewModel.AttachFileInfoToNewItem"/>
        public bool CanAttachFileInfoToNewItem(FileLinkTargetType fileLinkTargetType, IList<FileListItemViewModel> targets)
        {
            if (targets == null || !targets.Any()) return false;
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected ||
                (!this.IsNormal && !this.IsEmpty)) return false;
            // Only Calendar, Schedule and Task are accepted as new-item targets. Any other value,
            // including Folder, disables the command even when the targets and the connection are
            // fine.
            switch (fileLinkTargetType)
            {
                case FileLinkTargetType.Calendar:
                case FileLinkTargetType.Schedule:
                case FileLinkTargetType.Task:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 指定した <see cref="FileListItemViewModel"/> を指定した種類の新規対象項目に
        /// 添付します。
        /// </summary>
        /// <param name="fileLinkTargetType">
        /// 添付先の種類を表す <see cref="FileLinkTargetType"/> 値。
        /// </param>
        /// <param name="targets">
        /// 添付対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        public void AttachFileInfoToNewItem(FileLinkTargetType fileLinkTargetType, IList<FileListItemViewModel> targets)
        {
            if (!this.CanAttachFileInfoToNewItem(fileLinkTargetType, targets)) return;
            // Only the file keys are passed on. The editor window receives the keys of every
            // target, whatever its upload state.
            UIHelper.OpenFileAttachableEditorWindow(fileLinkTargetType, targets.Select(target => target.Key));
        }

        /// <summary>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であるかどうかを取得します。
        /// </summary>
        /// <param name="targets">
        /// 削除対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <returns>
        /// <see cref="DeleteFileInfo(IList{FileListItemViewModel},bool)"/> の
        /// 呼び出しが有効であれば <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        /// <seealso cref="Weldefen.Coolendar2.ViewModels.FileListViewModel.DeleteFileInfo"/>
        public bool CanDeleteFileInfo(IList<FileListItemViewModel> targets)
        {
            if (targets == null || !targets.Any()) return false;
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected ||
                (!this.IsNormal && !this.IsEmpty)) return false;
            // Deletion is offered only when at least one target carries a file link. Items with no
            // links contribute nothing to the batch.
            return targets.Any(p => p.RelatedFileLinks.Any());
        }

        /// <summary>
        /// 指定した <see cref="FileListItemViewModel"/> のファイルリンクを削除します。
        /// </summary>
        /// <param name="targets">
        /// 削除対象の <see cref="FileListItemViewModel"/> を格納した <see cref="System.Collections.Generic.IList{FileListItemViewModel}"/>。
        /// </param>
        /// <param name="askDelete">
        /// 削除前に確認をするならば <c>true</c>。
        /// </param>
        public void DeleteFileInfo(IList<FileListItemViewModel> targets, bool askDelete = true)
        {
            if (!this.CanDeleteFileInfo(targets)) return;
            // The confirmation shows the number of selected items, not the number of links that
            // will be removed.
            if (askDelete && UIHelper.AskDeleteFileInfos(targets.Count) != MessageBoxResult.OK) return;
            var identity = App.Engine.GetIdentity();
            // If the identity may not delete any link on any target, the user sees a no-authority
            // error and nothing is sent to the engine.
            if (targets.Any(p => p.RelatedFileLinks.Any(
                    p2 => Authorizer.CanDeleteFileLink(identity, null, p2))) == false)
            {
                UIHelper.ShowError(Resources.S_NoAuthority);
                return;
            }
            // Shown when at least one target has a link the identity may not delete. The dialog
            // defaults to Cancel, and only an explicit OK continues with the deletable links.
            if (targets.Any(p => !Authorizer.CanDeleteFileLink(identity, null, p.RelatedFileLinks)) &&
                UIHelper.AskOkCancel(
                    Resources.FileListViewModel_S_SomeUndeletableFileLinksExist_ContinueQ,
                    MessageBoxResult.Cancel) != MessageBoxResult.OK) return;
            IList<FileLinkKey> keys = new List<FileLinkKey>();
            foreach (var target in targets)
            {
                foreach (var relatedFileLink in target.RelatedFileLinks)
                {
                    // Each link is checked on its own, so in a mixed batch only the links the
                    // identity may delete are sent. For example, 3 links of which 1 is not
                    // deletable send 2 keys.
                    if (Authorizer.CanDeleteFileLink(identity, null, relatedFileLink))
                    {
                        keys.Add(relatedFileLink.Key);
                    }
                }
            }
            // The list is not changed here. The callback only reports a failure, and the error
            // message is shown through BeginInvoke.
            App.Engine.DeleteFileLinkAsync(keys, e =>
            {
                this.BeginInvoke(() =>
                {
                    if (!e.IsSuccess) UIHelper.ShowError(e.Error.Message);
                });
            });
        }

        #region -Load
        /// <summary>
        /// Centralises the failure path of every stage in LoadDataAsync. On error, the caller's
        /// callback receives the error as a LoadDataResult failure, and false tells the stage to
        /// stop the chain. A null callback simply drops the error.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(
            AsyncEndedEventArgs e,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess) return true;
            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }
            return false;
        }

        /// <summary>
        /// <see cref="FileListViewModel"/> の取得に必要なデータを取得します。
        /// </summary>
        /// <param name="isUploaded">
        /// 要求する <see cref="FileInfo.IsUploaded"/> の値。
        /// </param>
        /// <param name="searchTarget">
        /// 検索対象を表す <see cref="FileInfoSearchTarget"/>。
        /// </param>
        /// <param name="searchWords">
        /// 検索語句。
        /// </param>
        /// <param name="range">
        /// 取得範囲。
        /// </param>
        /// <param name="sort">
        /// ソート条件。
        /// </param>
        /// <param name="callback">
        /// 非同期処理が終了した際に呼び出されるコールバック。
        /// </param>
        /// <param name="forceRefresh">
        /// リモートから強制的に最新の状態を取得するならば <c>true</c>、
        /// ローカルキャッシュの利用を許可するならば <c>false</c>。
        /// </param>
        public static void LoadDataAsync(
            bool? isUploaded, FileInfoSearchTarget searchTarget, string searchWords,
            Range range = null, Sort<FileInfoSortTarget> sort = null,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback = null,
            bool forceRefresh = false)
        {
            // Normalised once here, so the user search and the file filter both use the same
            // words. LoadAsync stores the caller's original words, not this normalised form.
            searchWords = Filter.NormalizeSearchWords(searchWords);
            if (range != null)
            {
                // Asks the server for one extra row so that LoadAsync can tell whether a next page
                // exists. For example, Index 20 with Count 10 requests 11 rows from index 20. The
                // caller's Range object is not modified, because a new one is built.
                range = new Range(range) { Count = range.Count + 1 };
            }

            // Second stage of the chain. It runs after the file infos arrive and fetches their
            // links, then the link targets. forceRefresh is passed on at every stage so the cache
            // rule stays the same throughout.
            Action<AsyncEndedEventArgs<IList<FileInfo>>> asyncEndedCallback = e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback))
                {
                    return;
                }

                var fileInfos = e.Result;
                // The keys of all fetched files, including the extra look-ahead row, are sent in
                // one call. The links of that extra file are therefore fetched as well.
                App.Engine.GetFileLinkByFileInfoKeyAsync(
                    fileInfos.Select(p => p.Key).ToArray(), e2 =>
                    {
                        if (!CheckAsyncEndedEventArgs(e2, callback))
                        {
                            return;
                        }

                        var fileLinks = e2.Result;
                        // Loads the calendars, schedules, tasks and folders the links point at.
                        // Its error is forwarded by hand because its event-args type is not the
                        // one CheckAsyncEndedEventArgs takes.
                        FileLinkHelper.LoadTargetAsync(fileLinks, e3 =>
                        {
                            if (!e3.IsSuccess)
                            {
                                if (callback != null)
                                {
                                    callback(new AsyncEndedEventArgs<LoadDataResult>(e3.Error));
                                }
                                return;
                            }

                            #region ThreadPool.QueueUserWorkItem(…)
                            // ThreadPool.QueueUserWorkItem(…) で各自を非同期処理化、
                            // しないと、呼び出し元のスレッドが動的リンクライブラリの
                            // コード上から処理を戻さないため、ユーザーインターフェースが
                            // フリーズしてしまいます。
                            if (callback != null)
                            {
                                // Only a successful result is moved onto the thread pool. Errors
                                // from any stage reach the callback on whatever thread the engine
                                // used, so consumers must marshal both cases themselves.
                                ThreadPool.QueueUserWorkItem(state =>
                                {
                                    callback(new AsyncEndedEventArgs<LoadDataResult>(null,
                                        new LoadDataResult(fileInfos, fileLinks,
                                            e3.Result.Calendars, e3.Result.Schedules,
                                            e3.Result.Tasks, e3.Result.Folders)));
                                });
                            }
                            #endregion
                        }, forceRefresh);
                    }, forceRefresh);
            };

            // Every load asks only for files that have links, and the caller's isUploaded choice,
            // where null means both states, is applied to the filter.
            var filter = new FileInfoFilter(true)
            {
                IsUploaded = isUploaded,
                IsLinked = true
            };

            // Deferred so the file query runs only after the filter is complete. That matters in
            // the owner-search path, where OwnerKeys arrive asynchronously.
            Action actionAfterFilterCreation = () =>
            {
                App.Engine.GetFileInfoAsync(
                    filter, range, sort,
                    asyncEndedCallback,
                    forceRefresh);
            };

            // Owner searches resolve the words to users first. Blank words fall to the else branch
            // even when the target is Owner, so no user lookup is made for them.
            if (!string.IsNullOrWhiteSpace(searchWords) &&
                searchTarget == FileInfoSearchTarget.Owner)
            {
                var userFilter = new UserFilter(true)
                {
                    SearchTargets =
                        UserSearchTargets.LoginName |
                        UserSearchTargets.Name,
                    SearchWords = searchWords
                };

                // The words are matched against login names and display names. No range or sort is
                // passed, so the user search is not paged here.
                App.Engine.GetUserAsync(userFilter, null, null, e =>
                {
                    if (!CheckAsyncEndedEventArgs(e, callback))
                    {
                        return;
                    }
                    // The file search is narrowed by owner keys instead of words. If no user
                    // matches, OwnerKeys is set to an empty array.
                    filter.OwnerKeys = e.Result.Select(p => p.Key).ToArray();
                    actionAfterFilterCreation();
                }, forceRefresh);
            }
            else
            {
                // For non-owner targets, the normalised words go directly onto the file filter.
                filter.SearchWords = searchWords;
                actionAfterFilterCreation();
            }
        }

        /// <summary>
        /// <see cref="FileListViewModel"/> を取得する <c>LoadAsync(…)</c> の
        /// 呼び出しが有効であるかどうかを取得します。
        /// </summary>
        /// <param name="isUploaded">
        /// 要求する <see cref="FileInfo.IsUploaded"/> の値。
        /// </param>
        /// <param name="searchTarget">
        /// 検索対象を表す <see cref="FileInfoSearchTarget"/>。
        /// </param>
        /// <param name="searchWords">
        /// 検索語句。
        /// </param>
        /// <param name="range">
        /// 取得範囲。
        /// </param>
        /// <param name="sort">
        /// ソート条件。
        /// </param>
        /// <param name="forceRefresh">
        /// リモートから強制的に最新の状態を取得するならば <c>true</c>、
        /// ローカルキャッシュの利用を許可するならば <c>false</c>。
        /// </param>
        /// <returns>
        /// 呼び出しが有効であれば <c>true</c>、無効であれば <c>false</c>。
        /// </returns>
        public bool CanLoadAsync(
            bool? isUploaded, FileInfoSearchTarget searchTarget, string searchWords,
            Range range, Sort<FileInfoSortTarget> sort, bool forceRefresh = false)
        {
            // Loading needs a logged-in identity and a live connection, and is refused while a
            // load is still in progress. The other parameters do not affect the result.
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected ||
                this.IsInProgress) return false;
            return true;
        }

        /// <summary>
        /// 指定した条件を使ってフィルタを生成し、それを使い一覧に表示する値を
        /// 取得します。
        /// </summary>
        /// <param name="isUploaded">
        /// 要求する <see cref="FileInfo.IsUploaded"/> の値。
        /// </param>
        /// <param name="searchTarget">
        /// 検索対象を表す <see cref="FileInfoSearchTarget"/>。
        /// </param>
        /// <param name="searchWords">
        /// 検索語句。
        /// </param>
        /// <param name="range">
        /// 取得範囲。
        /// </param>
        /// <param name="sort">
        /// ソート条件。
        /// </param>
        /// <param name="forceRefresh">
        /// リモートから強制的に最新の状態を取得するならば <c>true</c>、
        /// ローカルキャッシュの利用を許可するならば <c>false</c>。
        /// </param>
        public void LoadAsync(
            bool? isUploaded, FileInfoSearchTarget searchTarget, string searchWords,
            Range range, Sort<FileInfoSortTarget> sort, bool forceRefresh = false)
        {
            if (!this.CanLoadAsync(isUploaded, searchTarget, searchWords, range, sort, forceRefresh)) return;
            // Switching to Progress first also disables the save, attach and delete checks, which
            // accept only Normal or Empty, until the load finishes.
            this.ContentViewState = ContentViewState.Progress;
            // The clear is queued through BeginInvoke before the data request starts, so it is
            // placed ahead of the additions queued when the result arrives.
            this.BeginInvoke(() =>
            {
                FileInfoViewModels.Clear();
            });
            // The criteria properties are not updated until success. After a failure, the previous
            // criteria remain, and LoadAsync(bool) retries with them, not with the failed ones.
            LoadDataAsync(
                isUploaded, searchTarget, searchWords, range, sort, e =>
            {
                // On failure the list stays cleared, and the Error state with its message replaces
                // it. ContentCompleted is not raised.
                if (!e.IsSuccess)
                {
                    this.BeginInvoke(() =>
                    {
                        this.ContentViewState = ContentViewState.Error;
                        this.ErrorMessage = e.Error.Message;
                    });
                    return;
                }

                var fileInfos = e.Result.FileInfos;
                var fileLinks = e.Result.FileLinks;
                var itemViewModels = new List<FileListItemViewModel>();
                if (range != null)
                {
                    // range here is the caller's original range, while LoadDataAsync fetched one
                    // more row. For example, Count 10 with 11 rows returned builds Math.Min(11,
                    // 10) = 10 items, and the extra row is only used to detect paging.
                    for (var i = 0; i < Math.Min(fileInfos.Count, range.Count); i++)
                    {
                        itemViewModels.Add(
                            CreateFileInfoViewModel(this.Dispatcher, fileLinks, fileInfos[i]));
                    }
                }
                else
                {
                    foreach (var fileInfo in fileInfos)
                    {
                        itemViewModels.Add(
                            CreateFileInfoViewModel(this.Dispatcher, fileLinks, fileInfo));
                    }
                }

                // Item view models are built off the dispatcher, and only adding them to the bound
                // collection and updating the state is queued back through BeginInvoke.
                this.BeginInvoke(() =>
                {
                    foreach (var itemViewModel in itemViewModels)
                    {
                        FileInfoViewModels.Add(itemViewModel);
                    }
                    if (range != null)
                    {
                        // Receives the full fetched count, so the page runner sees the look-ahead
                        // row too. For example, Index 20, 11 rows returned and page size 10.
                        this.PageRunnerViewModel.SetPageInfo(
                           range.Index, fileInfos.Count, range.Count);
                        // Index 0 with 7 rows for Count 10 gives false, because there is one page
                        // only. Index 0 with 11 rows gives true. Index 20 with 3 rows gives true,
                        // because earlier pages exist.
                        this.IsPageAvailable = range.Index != 0 || fileInfos.Count > range.Count;
                    }
                    else
                    {
                        this.IsPageAvailable = false;
                    }
                    // The criteria are stored only after the items are in place, so Persist and
                    // later reloads reflect what is actually on screen.
                    this.IsUploaded = isUploaded;
                    this.SearchTarget = searchTarget;
                    this.SearchWords = searchWords;
                    this.Range = range;
                    this.Sort = sort;
                    // An empty result is a normal outcome and gives Empty, not Error. Both states
                    // keep the action commands available.
                    this.ContentViewState =
                        FileInfoViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;

                    // Raised on the dispatcher and only on the success path, after the items and
                    // the state are final.
                    this.OnContentCompleted();
                });
            }, forceRefresh);
        }
        #endregion

        /// <summary>
        /// 現在表示されている条件をもとに <see cref="FileListViewModel"/> 
        /// 一覧の<see cref="FileInfoViewModels"/> を再取得して更新します。
        /// </summary>
        /// <param name="forceRefresh">
        /// リモートから強制的に最新の状態を取得するならば <c>true</c>、
        /// ローカルキャッシュの利用を許可するならば <c>false</c>。
        /// </param>
        public void LoadAsync(bool forceRefresh = false)
        {
            // Repeats the last successful criteria, or those restored by Recover, including the
            // current range. For example, after the page runner moved to page 3, this reloads page
            // 3.
            this.LoadAsync(
                this.IsUploaded, this.SearchTarget, this.SearchWords,
                this.Range, this.Sort, forceRefresh);
        }

        #region -Update-
        /// <summary>
        /// Marks a listed file as uploaded when the engine reports an upload. Files not in the
        /// current page, and files already marked, are left alone.
        /// </summary>
        private void ApplyUploadedFile(int fileInfoKey)
        {
            var fileInfoViewModel =
                this.FileInfoViewModels.FirstOrDefault(p => p.Key == fileInfoKey);
            if (fileInfoViewModel == null) return;
            if (fileInfoViewModel.IsUploaded) return;
            // A new FileInfo is built from the current one with IsUploaded set to true and frozen
            // before Apply, so the item's existing FileInfo object is not edited in place.
            var fileInfo = new FileInfo(fileInfoViewModel.FileInfo) { IsUploaded = true };
            fileInfo.Freeze();
            fileInfoViewModel.Apply(fileInfo);
        }

        private void ApplyAddedOrChangedFileLink(FileLink fileLink, bool isCausedBySync)
        {
            // Link changes raised by synchronisation are ignored here. Only changes flagged as
            // non-sync reach the matching item.
            if (isCausedBySync) return;
            // Finds the item by the link key's FileInfoKey and goes through the IFileLinkContainer
            // interface. Links for files that are not on the current page are dropped.
            IFileLinkContainer fileLinkContainer = this.FileInfoViewModels.FirstOrDefault(
                p => p.Key == fileLink.Key.FileInfoKey);
            if (fileLinkContainer == null) return;
            fileLinkContainer.ApplyAddedOrChangedFileLink(fileLink);
        }

        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            if (isCausedBySync) return;
            IFileLinkContainer fileLinkContainer = this.FileInfoViewModels.FirstOrDefault(
                p => p.Key == fileLinkKey.FileInfoKey);
            if (fileLinkContainer == null) return;
            fileLinkContainer.ApplyDeletedFileLink(fileLinkKey);
        }

        /// <summary>
        /// Has no sync flag, so it always applies. It empties the item's FileLinks, and the item
        /// itself stays in the list.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            IFileLinkContainer fileLinkContainer = this.FileInfoViewModels.FirstOrDefault(
                p => p.Key == fileInfoKey);
            if (fileLinkContainer == null) return;
            fileLinkContainer.FileLinks.Clear();
        }

        /// <summary>
        /// A deleted target can be linked from any file, so every loaded item is asked to drop its
        /// links to it.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            foreach (var fileInfoViewModel in this.FileInfoViewModels)
            {
                fileInfoViewModel.ApplyDeletedFileLinkByTarget(fileLinkTarget);
            }
        }

        private void ApplyChangedFileLinkTarget(
            FileLinkTargetType targetType, int targetKey, bool isCausedBySync)
        {
            if (isCausedBySync) return;
            foreach (var fileInfoViewModel in this.FileInfoViewModels)
            {
                // Only items whose links point at the changed target, with the same type and key,
                // are asked to refresh their relation description. The others are left untouched.
                if (fileInfoViewModel.RelatedFileLinks.Any(p =>
                   p.Key.Target.Type == targetType &&
                   p.Key.Target.Key == targetKey))
                {
                    fileInfoViewModel.RequestRelationDescriptionUpdate();
                }
            }
        }

        private void ApplyDeletedFileLinkTarget(
            FileLinkTargetType targetType, int targetKey, bool isCausedBySync)
        {
            if (isCausedBySync) return;
            // Converts a deleted calendar, schedule, task or folder into a FileLinkTarget and
            // removes the links to it from every loaded item.
            this.ApplyDeletedFileLinkByTarget(
                new FileLinkTarget(true) { Type = targetType, Key = targetKey });
        }

        private void ApplyChangedCalendar(Calendar calendar, bool isCausedBySync)
        {
            this.ApplyChangedFileLinkTarget(
                FileLinkTargetType.Calendar, calendar.Key, isCausedBySync);
        }

        private void ApplyDeletedCalendar(int calendarKey, bool isCausedBySync)
        {
            this.ApplyDeletedFileLinkTarget(
                FileLinkTargetType.Calendar, calendarKey, isCausedBySync);
        }

        private void ApplyChangedSchedule(Schedule schedule, bool isCausedBySync)
        {
            this.ApplyChangedFileLinkTarget(
                FileLinkTargetType.Schedule, schedule.Key, isCausedBySync);
        }

        private void ApplyDeletedSchedule(int scheduleKey, bool isCausedBySync)
        {
            this.ApplyDeletedFileLinkTarget(
                FileLinkTargetType.Schedule, scheduleKey, isCausedBySync);
        }

        private void ApplyChangedTask(Task task, bool isCausedBySync)
        {
            this.ApplyChangedFileLinkTarget(
                FileLinkTargetType.Task, task.Key, isCausedBySync);
        }

        private void ApplyDeletedTask(int taskKey, bool isCausedBySync)
        {
            this.ApplyDeletedFileLinkTarget(
                FileLinkTargetType.Task, taskKey, isCausedBySync);
        }

        /// <summary>
        /// Folder tags carry no sync flag, so both folder handlers pass false, and folder changes
        /// are always applied.
        /// </summary>
        private void ApplyChangedFolder(Folder folder)
        {
            this.ApplyChangedFileLinkTarget(
                FileLinkTargetType.Folder, folder.Key, false);
        }

        private void ApplyDeletedFolder(int folderKey)
        {
            this.ApplyDeletedFileLinkTarget(
                FileLinkTargetType.Folder, folderKey, false);
        }
        #endregion

        /// <summary>
        /// <see cref="ClientEngine"/> の状態が変更された際に呼び出されます。
        /// </summary>
        /// <param name="stateType">
        /// <see cref="Weldefen.Coolendar2Api.Client.ClientEngine"/> の
        /// <see cref="Weldefen.Coolendar2Api.Client.StateType"/>。
        /// </param>
        /// <param name="tagType">
        /// <see cref="Weldefen.Coolendar2Api.Client.ClientEngine"/> の
        /// <see cref="Weldefen.Coolendar2Api.Client.TagType"/>。
        /// </param>
        /// <param name="tag">
        /// タグデータ。
        /// </param>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            // The base update runs first for every tag. This override then reacts only to the
            // upload, file-link and link-target tags listed below.
            base.Update(stateType, tagType, tag);
            if (tagType != TagType.Uploaded &&
                tagType != TagType.FileLinkAdded &&
                tagType != TagType.FileLinkChanged &&
                tagType != TagType.FileLinkDeleted &&
                tagType != TagType.FileLinkDeletedByFileInfoKey &&
                tagType != TagType.FileLinkDeletedByTarget &&
                tagType != TagType.CalendarChanged &&
                tagType != TagType.CalendarDeleted &&
                tagType != TagType.ScheduleChanged &&
                tagType != TagType.ScheduleDeleted &&
                tagType != TagType.TaskChanged &&
                tagType != TagType.TaskDeleted &&
                tagType != TagType.FolderChanged &&
                tagType != TagType.FolderDeleted) return;

            // The tag is handled later through BeginInvoke. The state check below therefore uses
            // the state at that time, not the state when the tag was raised.
            this.BeginInvoke(() =>
            {
                // Tags that arrive while loading or while an error is shown are dropped. This
                // return sits outside the try, so the state is not recomputed in that case.
                if (!this.IsNormal && !this.IsEmpty) return;
                // Each branch casts the tag to the type matching its TagType and returns. The
                // finally block still runs after every return and also after a failed cast.
                try
                {
                    if (tagType == TagType.Uploaded)
                    {
                        var t = (UploadedTag)tag;
                        this.ApplyUploadedFile(t.FileInfoKey);
                        return;
                    }
                    if (tagType == TagType.FileLinkAdded)
                    {
                        var t = (FileLinkAddedTag)tag;
                        this.ApplyAddedOrChangedFileLink(t.Target, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.FileLinkChanged)
                    {
                        var t = (FileLinkChangedTag)tag;
                        this.ApplyAddedOrChangedFileLink(t.Target, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.FileLinkDeleted)
                    {
                        var t = (FileLinkDeletedTag)tag;
                        this.ApplyDeletedFileLink(t.Key, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.FileLinkDeletedByFileInfoKey)
                    {
                        var t = (FileLinkDeletedByFileInfoKeyTag)tag;
                        this.ApplyDeletedFileLinkByFileInfoKey(t.FileInfoKey);
                        return;
                    }
                    if (tagType == TagType.FileLinkDeletedByTarget)
                    {
                        var t = (FileLinkDeletedByTargetTag)tag;
                        this.ApplyDeletedFileLinkByTarget(t.Target);
                        return;
                    }
                    if (tagType == TagType.CalendarChanged)
                    {
                        var t = (CalendarChangedTag)tag;
                        this.ApplyChangedCalendar(t.Target, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.CalendarDeleted)
                    {
                        var t = (CalendarDeletedTag)tag;
                        this.ApplyDeletedCalendar(t.Key, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.ScheduleChanged)
                    {
                        var t = (ScheduleChangedTag)tag;
                        this.ApplyChangedSchedule(t.Target, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.ScheduleDeleted)
                    {
                        var t = (ScheduleDeletedTag)tag;
                        this.ApplyDeletedSchedule(t.Key, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.TaskChanged)
                    {
                        var t = (TaskChangedTag)tag;
                        this.ApplyChangedTask(t.Target, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.TaskDeleted)
                    {
                        var t = (TaskDeletedTag)tag;
                        this.ApplyDeletedTask(t.Key, t.IsSync);
                        return;
                    }
                    if (tagType == TagType.FolderChanged)
                    {
                        var t = (FolderChangedTag)tag;
                        this.ApplyChangedFolder(t.Target);
                        return;
                    }
                    if (tagType == TagType.FolderDeleted)
                    {
                        var t = (FolderDeletedTag)tag;
                        this.ApplyDeletedFolder(t.Key);
                        return;
                    }
                }
                finally
                {
                    // Recomputed after every handled tag so the view switches between Normal and
                    // Empty. Removing links does not remove items, so this follows the item count
                    // only.
                    this.ContentViewState =
                        FileInfoViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                }
            });
        }

        /// <summary>
        /// 現在の状態を復帰させるための拡張された永続化データを取得します。
        /// </summary>
        /// <returns>
        /// 現在の状態を復帰させるための拡張された永続化データ。
        /// </returns>
        /// <seealso cref="Recover"/>
        public string Persist()
        {
            // Only the four filter and sort values are saved. Range and the loaded items are not,
            // so a restored view starts from the stored criteria with whatever Range it already
            // has.
            return new PersistedData(createDefault: true)
            {
                IsUploaded = this.IsUploaded,
                SearchTarget = this.SearchTarget,
                SearchWords = this.SearchWords,
                Sort = this.Sort
            }.Serialize();
        }

        /// <summary>
        /// 拡張された永続化データをもとに現在の状態を復帰させます。
        /// </summary>
        /// <param name="persistedData">
        /// 現在の状態を復帰させるための拡張された永続化データ。
        /// </param>
        /// <seealso cref="Persist"/>
        public void Recover(string persistedData)
        {
            PersistedData settings;
            // Any parse failure, whatever the exception type, falls back to a default
            // PersistedData instead of propagating, so a corrupt saved string still restores a
            // usable state.
            try
            {
                settings = DataContractBase.Parse<PersistedData>(persistedData);
            }
            catch
            {
                settings = new PersistedData(createDefault: true);
            }
            // Recover only assigns the criteria and does not load anything. LoadAsync(bool) must
            // be called afterwards to fetch a list that matches them.
            this.IsUploaded = settings.IsUploaded;
            this.SearchTarget = settings.SearchTarget;
            this.SearchWords = settings.SearchWords;
            this.Sort = settings.Sort;
        }

        /// <summary>
        /// <see cref="FileListViewModel.LoadAsync()"/> の非同期処理が完了した際に
        /// 発生するイベントです。
        /// </summary>
        public event EventHandler ContentCompleted;

        /// <summary>
        /// <see cref="FileListViewModel.LoadAsync()"/> の非同期処理が完了した際に
        /// 呼び出されます。
        /// </summary>
        protected virtual void OnContentCompleted()
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call does not cause a null reference.
            var handler = this.ContentCompleted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// <c>ClientEngine.GetFileInfoAsync(…)</c>
        /// およびその他を連続で呼び出し結果を返す <c>LoadDataAsync(…)</c> の
        /// 実行結果を表します。
        /// </summary>
        public class LoadDataResult
        {
            /// <summary>
            /// 新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="fileInfos">
            /// 取得した <see cref="FileInfo"/> を格納した <see cref="System.Collections.Generic.IList{FileInfo}"/>。
            /// </param>
            /// <param name="fileLinks">
            /// 取得した <see cref="FileLink"/> を格納した <see cref="System.Collections.Generic.IList{FileLink}"/>。
            /// </param>
            /// <param name="calendars">
            /// 取得した <see cref="Calendar"/> を格納した <see cref="System.Collections.Generic.IList{Calendar}"/>。
            /// </param>
            /// <param name="schedules">
            /// 取得した <see cref="Schedule"/> を格納した <see cref="System.Collections.Generic.IList{Schedule}"/>。
            /// </param>
            /// <param name="tasks">
            /// 取得した <see cref="Task"/> を格納した <see cref="System.Collections.Generic.IList{Task}"/>。
            /// </param>
            /// <param name="folders">
            /// 取得した <see cref="Folder"/> を格納した <see cref="System.Collections.Generic.IList{Folder}"/>。
            /// </param>
            public LoadDataResult(IList<FileInfo> fileInfos, IList<FileLink> fileLinks,
                IList<Calendar> calendars, IList<Schedule> schedules, IList<Task> tasks,
                IList<Folder> folders)
            {
                // Holds the references the load chain produced. Only FileInfos and FileLinks are
                // read by LoadAsync. The setters are private, so the lists cannot be swapped after
                // construction.
                this.FileInfos = fileInfos;
                this.FileLinks = fileLinks;
                this.Calendars = calendars;
                this.Schedules = schedules;
                this.Tasks = tasks;
                this.Folders = folders;
            }

            /// <summary>
            /// 取得した <see cref="FileInfo"/> を格納したリストを取得します。
            /// </summary>
            public IList<FileInfo> FileInfos { get; private set; }

            /// <summary>
            /// 取得した <see cref="FileLink"/> を格納したリストを取得します。
            /// </summary>
            public IList<FileLink> FileLinks { get; private set; }

            /// <summary>
            /// 取得した <see cref="Calendar"/> を格納したリストを取得します。
            /// </summary>
            public IList<Calendar> Calendars { get; private set; }

            /// <summary>
            /// 取得した <see cref="Schedule"/> を格納したリストを取得します。
            /// </summary>
            public IList<Schedule> Schedules { get; private set; }

            /// <summary>
            /// 取得した <see cref="Task"/> を格納したリストを取得します。
            /// </summary>
            public IList<Task> Tasks { get; private set; }

            /// <summary>
            /// 取得した <see cref="Folder"/> を格納したリストを取得します。
            /// </summary>
            public IList<Folder> Folders { get; private set; }
        }

        /// <summary>
        /// <see cref="FileListViewModel"/> の永続化専用データ項目をラップした
        /// <c>DataContract</c> です。
        /// </summary>
        [DataContract]
        public class PersistedData : DataContractBase, IEquatable<PersistedData>
        {
            #region Default
            /// <summary>
            /// 既定の検索対象が格納されています。
            /// </summary>
            public const FileInfoSearchTarget DefaultSearchTarget =
                FileInfoSearchTarget.Name;

            /// <summary>
            /// 既定の検索語句が格納されています。
            /// </summary>
            public const string DefaultSearchWords = null;

            /// <summary>
            /// 既定の <see cref="PersistedData.IsUploaded"/> が格納されています。
            /// </summary>
            public static readonly bool? DefaultIsUploaded;

            /// <summary>
            /// 既定の <see cref="PersistedData.Sort"/> が格納されています。
            /// </summary>
            public static readonly Sort<FileInfoSortTarget> DefaultSort;

            static PersistedData()
            {
                // Built and frozen once, because this single instance is the initial sort of every
                // FileListViewModel and of every PersistedData created with defaults.
                DefaultSort = new Sort<FileInfoSortTarget>(true)
                {
                    Target = FileInfoSortTarget.LastWriteDateTime,
                    Direction = ListSortDirection.Descending
                };
                DefaultSort.Freeze();
            }
            #endregion

            /// <summary>
            /// 新しいインスタンスを初期化します。
            /// </summary>
            public PersistedData()
                : this(createDefault: false) { }

            /// <summary>
            /// 新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="createDefault">
            /// 既定値でインスタンスを初期化するならば <c>true</c>、
            /// 追加初期化処理を行わないならば <c>false</c>。
            /// </param>
            public PersistedData(bool createDefault) : base(createDefault)
            {
                // With createDefault false, as the parameterless constructor passes, the
                // properties keep their language defaults: null, the enum's default value, null,
                // and null for Sort.
                if (createDefault)
                {
                    this.IsUploaded = DefaultIsUploaded;
                    this.SearchTarget = DefaultSearchTarget;
                    this.SearchWords = DefaultSearchWords;
                    this.Sort = DefaultSort;
                }
            }

            /// <summary>
            /// 新しいインスタンスを初期化します。
            /// </summary>
            /// <param name="objectToImport">
            /// 設定内容を投入する <see cref="PersistedData"/> のインスタンス。
            /// </param>
            public PersistedData(PersistedData objectToImport)
            {
                // Calls the implicit base constructor and then copies every field through Import.
                // A null source throws ArgumentNullException from Import.
                this.Import(objectToImport);
            }

            #region -IsUploaded
            /// <summary>
            /// <see cref="PersistedData"/> の <see cref="FileInfo.IsUploaded"/>
            /// を取得または設定します。
            /// </summary>
            [DataMember]
            public bool? IsUploaded { get; set; }
            #endregion

            #region -SearchTarget
            /// <summary>
            /// <see cref="PersistedData"/> の <see cref="PersistedData.SearchTarget"/>
            /// を取得または設定します。
            /// </summary>
            [DataMember]
            public FileInfoSearchTarget SearchTarget { get; set; }
            #endregion

            #region -SearchWords
            /// <summary>
            /// <see cref="PersistedData"/> の <see cref="PersistedData.SearchWords"/>
            /// を取得または設定します。
            /// </summary>
            [DataMember]
            public string SearchWords { get; set; }
            #endregion

            #region -Sort
            /// <summary>
            /// <see cref="PersistedData"/> の <see cref="PersistedData.Sort"/>
            /// を取得または設定します。
            /// </summary>
            [DataMember]
            public Sort<FileInfoSortTarget> Sort { get; set; }
            #endregion

            /// <summary>
            /// 現在の <see cref="PersistedData"/> を正規化します。
            /// </summary>
            public override void Normalize()
            {
                base.Normalize();
                // Uses the same normalisation as LoadDataAsync, so saved and searched words agree.
                // The Sort is normalised in place when present.
                this.SearchWords = Filter.NormalizeSearchWords(this.SearchWords);
                if (this.Sort != null) this.Sort.Normalize();
            }

            /// <summary>
            /// 指定された <see cref="PersistedData"/> を
            /// 現在の <see cref="PersistedData"/>に投入します。
            /// </summary>
            /// <param name="objectToImport">
            /// 設定内容を投入する <see cref="PersistedData"/> のインスタンス。
            /// </param>
            public void Import(PersistedData objectToImport)
            {
                // Import requires a source object. The copy constructor relies on this check to
                // reject null.
                if (objectToImport == null)
                {
                    throw new ArgumentNullException("objectToImport");
                }

                base.Import(objectToImport);
                this.IsUploaded = objectToImport.IsUploaded;
                this.SearchTarget = objectToImport.SearchTarget;
                this.SearchWords = objectToImport.SearchWords;
                // A fresh frozen Sort is built from the source's sort, so this instance does not
                // hold the source's Sort object. A null source sort stays null.
                if (objectToImport.Sort != null)
                {
                    this.Sort = new Sort<FileInfoSortTarget>(objectToImport.Sort);
                    this.Sort.Freeze();
                }
                else
                {
                    this.Sort = null;
                }
            }

            /// <summary>
            /// ハッシュ値を計算します。
            /// </summary>
            /// <returns>
            /// ハッシュ値です。
            /// </returns>
            public override int GetHashCode()
            {
                // Each field maps to its own value: IsUploaded null gives -2, true gives 2 and
                // false gives 0, and a null string or sort gives -4 or -8. SearchTarget and the
                // base data are left out of the hash, which still agrees with Equals because equal
                // objects hash the same.
                return
                    (this.IsUploaded == null ? -2 : this.IsUploaded.Value ? 2 : 0) ^
                    (this.SearchWords == null ? -4 : this.SearchWords.GetHashCode()) ^
                    (this.Sort == null ? -8 : this.Sort.GetHashCode());
            }

            /// <summary>
            /// 現在の <see cref="PersistedData"/> が指定したオブジェクトかどうかを
            /// 取得します。
            /// </summary>
            /// <param name="obj">
            /// 現在の <see cref="PersistedData"/> と比較する
            /// <see cref="System.Object"/>。
            /// </param>
            /// <returns>
            /// 現在の <see cref="PersistedData"/> が指定したオブジェクトならば
            /// <c>true</c>、そうでなければ <c>false</c>。
            /// </returns>
            public override bool Equals(object obj)
            {
                return this.Equals(obj as PersistedData);
            }

            /// <summary>
            /// 現在の <see cref="PersistedData"/> が指定した
            /// <see cref="PersistedData"/> かどうかを取得します。
            /// </summary>
            /// <param name="other">
            /// 現在の <see cref="PersistedData"/> と比較する
            /// <see cref="PersistedData"/>。
            /// </param>
            /// <returns>
            /// 現在の <see cref="PersistedData"/> が指定した
            /// インスタンスならば <c>true</c>、そうでなければ <c>false</c>。
            /// </returns>
            public bool Equals(PersistedData other)
            {
                if (other == null) return false;
                // All four fields and the base data must match. object.Equals lets two null sorts
                // compare equal without a null check.
                return
                    base.Equals(other) &&
                    this.IsUploaded == other.IsUploaded &&
                    this.SearchTarget == other.SearchTarget &&
                    this.SearchWords == other.SearchWords &&
                    object.Equals(this.Sort, other.Sort);
            }

            /// <summary>
            /// <see cref="Sort"/> の整合性を確認します。
            /// </summary>
            /// <param name="sort">
            /// 整合性を確認する
            /// <see cref="Weldefen.CoolendarCommonApi.DataContracts.Sort{FileInfoSortTarget}"/>。
            /// </param>
            public static void ValidateSort(Sort<FileInfoSortTarget> sort)
            {
                // A null sort counts as valid. Only a present sort is checked.
                if (sort != null) sort.Validate();
            }

            /// <summary>
            /// <see cref="Sort"/> の整合性を確認します。
            /// </summary>
            public void ValidateSort()
            {
                ValidateSort(this.Sort);
            }

            /// <summary>
            /// <see cref="PersistedData"/> として許可されていない操作が
            /// 設定されていないかを確認します。
            /// </summary>
            public override void Validate()
            {
                // The base checks run first, then the sort check. This order lets base.Validate
                // reject the contract before the sort is examined.
                base.Validate();
                this.ValidateSort();
            }
        }
    }
}
