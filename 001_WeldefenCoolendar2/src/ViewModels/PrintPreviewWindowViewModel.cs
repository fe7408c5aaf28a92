/*
 * Drives the print preview window for week, month and list prints of schedulable items. LoadAsync
 * first reads the local printers, then loads the shared filter, and then copies the print settings
 * into the preview for the current print mode and loads it. The week and list previews are created
 * lazily. Both receive the filter button's filter instance and the selected printer's page
 * settings, so changing either one affects both previews. PrintPreviewViewModel picks which
 * preview the view shows. Print checks the printer, the copy count, the page orientation and the
 * page range in turn, then sends the pages to the chosen printer through an XPS document writer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The print preview window: shows the week, month or list preview for the settings the
    /// schedule window passed, lets the user pick a printer and the pages, and prints them.
    /// </summary>
    public class PrintPreviewWindowViewModel : WindowViewModel, ISupportInitialize
    {
        /// <summary>
        /// Counts nested BeginInit calls. Each BeginInit must be paired with an EndInit so that
        /// IsInInitialization returns to false.
        /// </summary>
        private int initializationCount;

        private PrintPreviewWindowPrintMode printMode = PrintPreviewWindowPrintMode.Week;
        private DateTime baseDate = DateTime.Now.Date;
        private int weekCount = 1;
        private int ratioBeforeBase = 1;
        private int ratioAfterBase = 1;
        private int dayCountBeforeBaseDate;
        private int dayCountAfterBaseDate;

        private SchedulableItemFilterButtonViewModel schedulableItemFilterButtonViewModel;
        private WeekSchedulePrintPreviewViewModel weekSchedulePrintPreviewViewModel;
        private ListScheduleListPrintPreviewViewModel listScheduleListPrintPreviewViewModel;

        private ObservableCollection<PrintQueueViewModel> printQueueViewModels;
        private PrintQueueViewModel selectedPrintQueueViewModel;

        private string copyCountText = "1";
        private bool isCollated = true;
        private bool isAllPages = true;
        private string pageRangeText;

        public PrintPreviewWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        #region ISupportInitialize
        public void BeginInit()
        {
            initializationCount++;
        }

        public void EndInit()
        {
            initializationCount--;
        }

        public bool IsInInitialization { get { return initializationCount > 0; } }
        #endregion

        #region Print settings
        public PrintPreviewWindowPrintMode PrintMode
        {
            get { return printMode; }
            // Also raises change notices for the three properties that derive from the mode.
            // Without them, the mode flags and the shown preview would not update in bindings.
            set { SetProperty(ref printMode, value, "PrintMode", "IsWeekOrMonthPrintMode", "IsListPrintMode", "PrintPreviewViewModel"); }
        }

        public bool IsWeekOrMonthPrintMode
        {
            get { return printMode == PrintPreviewWindowPrintMode.Week || printMode == PrintPreviewWindowPrintMode.Month; }
        }

        public bool IsListPrintMode
        {
            get { return printMode == PrintPreviewWindowPrintMode.List; }
        }

        public DateTime BaseDate
        {
            get { return baseDate; }
            set { SetProperty(ref baseDate, value, "BaseDate"); }
        }

        public int WeekCount
        {
            get { return weekCount; }
            set { SetProperty(ref weekCount, value, "WeekCount"); }
        }

        public int RatioBeforeBase
        {
            get { return ratioBeforeBase; }
            set { SetProperty(ref ratioBeforeBase, value, "RatioBeforeBase"); }
        }

        public int RatioAfterBase
        {
            get { return ratioAfterBase; }
            set { SetProperty(ref ratioAfterBase, value, "RatioAfterBase"); }
        }

        public int DayCountBeforeBaseDate
        {
            get { return dayCountBeforeBaseDate; }
            set { SetProperty(ref dayCountBeforeBaseDate, value, "DayCountBeforeBaseDate"); }
        }

        public int DayCountAfterBaseDate
        {
            get { return dayCountAfterBaseDate; }
            set { SetProperty(ref dayCountAfterBaseDate, value, "DayCountAfterBaseDate"); }
        }
        #endregion

        #region Child view models
        public SchedulableItemFilterButtonViewModel SchedulableItemFilterButtonViewModel
        {
            get
            {
                if (schedulableItemFilterButtonViewModel == null)
                    schedulableItemFilterButtonViewModel = new SchedulableItemFilterButtonViewModel(Dispatcher);

                return schedulableItemFilterButtonViewModel;
            }
        }

        /// <summary>
        /// Serves both the week and the month print; its filter is the window's filter.
        /// </summary>
        public WeekSchedulePrintPreviewViewModel WeekSchedulePrintPreviewViewModel
        {
            get
            {
                if (weekSchedulePrintPreviewViewModel == null)
                {
                    weekSchedulePrintPreviewViewModel = new WeekSchedulePrintPreviewViewModel(Dispatcher);
                    // The week preview uses the filter button's filter instance itself, so a
                    // filter change made through the button reaches this preview without any copy
                    // step.
                    weekSchedulePrintPreviewViewModel.WeekSchedulePrintViewModel.SchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel;
                }

                return weekSchedulePrintPreviewViewModel;
            }
        }

        public ListScheduleListPrintPreviewViewModel ListScheduleListPrintPreviewViewModel
        {
            get
            {
                if (listScheduleListPrintPreviewViewModel == null)
                {
                    listScheduleListPrintPreviewViewModel = new ListScheduleListPrintPreviewViewModel(Dispatcher);
                    // Gets the same filter instance as the week preview, so both previews always
                    // filter alike.
                    listScheduleListPrintPreviewViewModel.SchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel;
                }

                return listScheduleListPrintPreviewViewModel;
            }
        }

        /// <summary>
        /// The preview of the current print mode.
        /// </summary>
        public PrintPreviewViewModel PrintPreviewViewModel
        {
            get
            {
                // Week and month both fall through to the week preview. Only list mode uses the
                // list preview.
                if (IsListPrintMode)
                    return ListScheduleListPrintPreviewViewModel;

                return WeekSchedulePrintPreviewViewModel;
            }
        }
        #endregion

        #region Printer and pages
        public ObservableCollection<PrintQueueViewModel> PrintQueueViewModels
        {
            get
            {
                if (printQueueViewModels == null)
                    printQueueViewModels = new ObservableCollection<PrintQueueViewModel>();

                return printQueueViewModels;
            }
        }

        /// <summary>
        /// The chosen printer; its page size and printable area are applied to both previews.
        /// </summary>
        public PrintQueueViewModel SelectedPrintQueueViewModel
        {
            get { return selectedPrintQueueViewModel; }
            set
            {
                // The printer settings are applied only when the selection really changes.
                // Choosing no printer applies null to both previews.
                if (SetProperty(ref selectedPrintQueueViewModel, value, "SelectedPrintQueueViewModel"))
                {
                    var printQueue = value == null ? null : value.PrintQueue;
                    // Both previews are updated, not just the shown one, so switching the print
                    // mode later still shows the chosen printer's page size.
                    WeekSchedulePrintPreviewViewModel.Apply(printQueue);
                    ListScheduleListPrintPreviewViewModel.Apply(printQueue);
                }
            }
        }

        /// <summary>
        /// The number of copies as typed; Print checks it.
        /// </summary>
        public string CopyCountText
        {
            get { return copyCountText; }
            set { SetProperty(ref copyCountText, value, "CopyCountText"); }
        }

        public bool IsCollated
        {
            get { return isCollated; }
            set { SetProperty(ref isCollated, value, "IsCollated"); }
        }

        public bool IsAllPages
        {
            get { return isAllPages; }
            set { SetProperty(ref isAllPages, value, "IsAllPages", "IsPageRange"); }
        }

        public bool IsPageRange
        {
            // The inverse of IsAllPages. Setting it goes through IsAllPages, which raises the
            // change notices for both properties.
            get { return !isAllPages; }
            set { IsAllPages = !value; }
        }

        /// <summary>
        /// Pages to print when IsPageRange, e.g. "1-3, 5".
        /// </summary>
        public string PageRangeText
        {
            get { return pageRangeText; }
            set { SetProperty(ref pageRangeText, value, "PageRangeText"); }
        }

        /// <summary>
        /// Read from the preview's pages, so it follows the preview when it paginates again.
        /// </summary>
        public int PageCount
        {
            // Week and month prints always count as one page. In list mode each print view model
            // is one page, so a list with no pages gives zero.
            get { return IsListPrintMode ? ListScheduleListPrintPreviewViewModel.ListScheduleListPrintViewModels.Count : 1; }
        }

        /// <summary>
        /// Reads the printers of this machine, keeping the current choice by name, or else the
        /// default printer. Without a print spooler the list stays empty.
        /// </summary>
        private void LoadPrintQueues()
        {
            // The current choice is remembered by name, because Clear drops the old view model
            // objects and new ones are created for the same printers.
            var selectedName = SelectedPrintQueueViewModel == null ? null : SelectedPrintQueueViewModel.Name;
            PrintQueueViewModels.Clear();
            try
            {
                using (var printServer = new LocalPrintServer())
                {
                    // Both printers attached to this machine and printer connections are listed.
                    foreach (var printQueue in printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
                        PrintQueueViewModels.Add(new PrintQueueViewModel(printQueue));

                    // The default printer is looked up only on the first load. Later reloads keep
                    // the user's choice.
                    if (selectedName == null)
                    {
                        var defaultPrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                        selectedName = defaultPrintQueue == null ? null : defaultPrintQueue.Name;
                    }
                }
            }
            catch (PrintSystemException)
            {
            }

            // Falls back to the first printer when the remembered name is gone. It becomes null
            // when the list is empty, and the setter then applies null to both previews.
            SelectedPrintQueueViewModel = PrintQueueViewModels.FirstOrDefault(p => p.Name == selectedName) ?? PrintQueueViewModels.FirstOrDefault();
        }

        /// <summary>
        /// Turns a page range such as "1-3, 5" into page numbers, in order and without repeats.
        /// Each part that is not a page, or a range, within 1..pageCount is left out and its cause
        /// added to errors.
        /// </summary>
        public static IList<int> ParsePageRange(string pageRangeText, int pageCount, IList<string> errors)
        {
            var pages = new List<int>();
            // Blank parts are dropped, so "1,,3" reads as "1,3". Null or whitespace-only text
            // gives no parts and so the please-enter error.
            var parts = (pageRangeText ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0)
            {
                errors.Add(Properties.Resources.PrintPreviewWindowViewModel_S_PleaseEnterPageRange);
                return pages;
            }

            foreach (var part in parts)
            {
                // "2-4" splits into two bounds, "2" into one bound, and "1-2-3" into three bounds,
                // which the check below rejects.
                var bounds = part.Split('-').Select(p => p.Trim()).ToArray();
                int first, last;
                if (bounds.Length == 2 && bounds[0].Length == 0 && int.TryParse(bounds[1], out first))
                {
                    // "-3" reads as a minus number rather than as an open range.
                    errors.Add(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_TheMinusNumberCanNotBeUsed, part));
                    continue;
                }
                // Rejects parts with more than one dash and parts whose first bound is not a
                // number, such as "a" or "x-3".
                if (bounds.Length > 2 || !int.TryParse(bounds[0], out first))
                {
                    errors.Add(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_InvalidDashedRange, part));
                    continue;
                }
                if (bounds.Length == 1)
                    last = first;
                else if (!int.TryParse(bounds[1], out last))
                {
                    errors.Add(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_InvalidDashedRange, part));
                    continue;
                }

                // Worked through with pageCount 5 and the text "3-1, 2, 2-4, 9": "3-1" is reported
                // as reversed, "2" adds page 2, "2-4" adds pages 2, 3 and 4, and "9" is reported
                // as exceeding 5.
                if (first > last)
                    errors.Add(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_ReverseOrderedDashedRange, part));
                else if (first < 1 || last > pageCount)
                    errors.Add(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_PageRangeExceedsThePageCount, pageCount, part));
                else
                    pages.AddRange(Enumerable.Range(first, last - first + 1));
            }

            // Removes the pages that overlapping parts added twice and sorts the rest. In the
            // example above the result is 2, 3, 4.
            return pages.Distinct().OrderBy(p => p).ToList();
        }
        #endregion

        #region Load
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            // Loading needs the filter to be loadable and no load of this window already in
            // progress.
            return SchedulableItemFilterButtonViewModel.CanLoadAsync(forceRefresh) && !IsInProgress;
        }

        /// <summary>
        /// Reads the printers, loads the filter, then the preview of the print mode. With
        /// autoCloseIfNoItem the window asks to be closed when no item passes the filter.
        /// </summary>
        public void LoadAsync(bool autoCloseIfNoItem = false, bool forceRefresh = false)
        {
            if (!CanLoadAsync(forceRefresh))
                return;

            ContentViewState = ContentViewState.Progress;

            // The printers are read before anything else, so both previews already have the chosen
            // printer's page settings when they load.
            LoadPrintQueues();

            SchedulableItemFilterButtonViewModel.LoadAsync(e =>
            {
                if (!e.IsSuccess)
                {
                    // A failed filter load stops the chain here, and no preview is loaded.
                    ContentViewState = ContentViewState.Error;
                    ErrorMessage = e.Error.Message;
                    return;
                }

                Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = e2 =>
                {
                    if (!e2.IsSuccess)
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = e2.Error.Message;
                        return;
                    }

                    ContentViewState = ContentViewState.Normal;

                    // Checked only after a successful preview load, so an error state never closes
                    // the window.
                    if (autoCloseIfNoItem && !HasFilterSatisfiedItem())
                        OnCloseRequested();
                };

                switch (PrintMode)
                {
                    case PrintPreviewWindowPrintMode.Week:
                    case PrintPreviewWindowPrintMode.Month:
                        var weekPreview = WeekSchedulePrintPreviewViewModel;
                        // The settings are copied into the preview just before it loads. Changing
                        // them later has no effect on the preview until the next load.
                        weekPreview.IsMonthlyMode = PrintMode == PrintPreviewWindowPrintMode.Month;
                        weekPreview.BaseDate = BaseDate;
                        weekPreview.WeekCount = WeekCount;
                        weekPreview.RatioBeforeBase = RatioBeforeBase;
                        weekPreview.RatioAfterBase = RatioAfterBase;
                        weekPreview.LoadAsync(callback, forceRefresh);
                        break;

                    case PrintPreviewWindowPrintMode.List:
                        var listPreview = ListScheduleListPrintPreviewViewModel;
                        listPreview.BaseDate = BaseDate;
                        listPreview.DayCountBeforeBaseDate = DayCountBeforeBaseDate;
                        listPreview.DayCountAfterBaseDate = DayCountAfterBaseDate;
                        listPreview.LoadAsync(callback, forceRefresh);
                        break;

                    default:
                        // Reached only for a mode value outside the three known ones. It is thrown
                        // inside the filter load's callback.
                        throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "PrintMode", PrintMode));
                }
            }, forceRefresh);
        }

        private bool HasFilterSatisfiedItem()
        {
            // In list mode, only pages that hold a schedulable item count; other kinds of item
            // view models are ignored.
            if (IsListPrintMode)
                return ListScheduleListPrintPreviewViewModel.ListScheduleListPrintViewModels
                    .Any(p => p.ItemViewModels.OfType<SchedulableItemViewModel>().Any());

            // In week and month mode, an item counts only when it passes the filter.
            return WeekSchedulePrintPreviewViewModel.WeekSchedulePrintViewModel.AllSchedulableViewModels.Any(p => p.IsFilterSatisfied);
        }
        #endregion

        #region Commands
        private DelegateCommand printCommand;
        public ICommand PrintCommand
        {
            get
            {
                if (printCommand == null)
                    printCommand = new DelegateCommand(Print, CanPrint);

                return printCommand;
            }
        }

        private DelegateCommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                    closeCommand = new DelegateCommand(OnCloseRequested);

                return closeCommand;
            }
        }

        public bool CanPrint()
        {
            // Only a complete preview: it paginates again by itself after a printer or filter change.
            return IsNormal && PrintPreviewViewModel.IsNormal && PageCount > 0;
        }

        /// <summary>
        /// Prints the chosen pages and copies on the chosen printer. A missing printer, a copy
        /// count the printer cannot make or an orientation it does not support stop the print;
        /// invalid parts of the page range are reported and the user may print the valid rest.
        /// </summary>
        public void Print()
        {
            // Checked again because Print can be called directly, without going through the
            // command.
            if (!CanPrint())
                return;

            if (SelectedPrintQueueViewModel == null)
            {
                UIHelper.ShowError(Properties.Resources.PrintPreviewWinodwViewModel_S_PleaseSelectPrinter);
                return;
            }

            // Read only after the null check above, because a missing printer has no capabilities
            // to read.
            var printCapabilities = SelectedPrintQueueViewModel.PrintCapabilities;
            int copyCount;
            if (!int.TryParse(CopyCountText, out copyCount))
            {
                UIHelper.ShowError(Properties.Resources.PrintPreviewWinodwViewModel_S_CopyCountIsNotValid);
                return;
            }
            if (copyCount <= 0)
            {
                UIHelper.ShowError(Properties.Resources.PrintPreviewWinodwViewModel_S_CopyCountMustBeGreaterThanZero);
                return;
            }
            // A null MaxCopyCount is treated as no limit. For example, with a limit of 99, a
            // request for 100 copies is refused.
            if (printCapabilities.MaxCopyCount != null && copyCount > printCapabilities.MaxCopyCount.Value)
            {
                UIHelper.ShowError(String.Format(Properties.Resources.PrintPreviewWinodwViewModel_S_CopyCountCanNotBeGreaterThanTheValue, printCapabilities.MaxCopyCount.Value));
                return;
            }

            var pageOrientation = PrintPreviewViewModel.PrintOrientation.ToPageOrientation();
            // An empty orientation list is treated as unknown support, so the check is skipped and
            // the print goes ahead.
            if (printCapabilities.PageOrientationCapability.Count > 0 && !printCapabilities.PageOrientationCapability.Contains(pageOrientation))
            {
                UIHelper.ShowError(Properties.Resources.PrintPreviewWinodwViewModel_S_PrinterDoesNotSupportThePageOrientation);
                return;
            }

            IList<int> pages;
            if (IsAllPages)
            {
                // Every page is printed. In week and month mode this is always the single page 1.
                pages = Enumerable.Range(1, PageCount).ToList();
            }
            else
            {
                var errors = new List<string>();
                pages = ParsePageRange(PageRangeText, PageCount, errors);
                // When no part of the range was valid, all the errors are shown together and
                // nothing is printed.
                if (pages.Count == 0)
                {
                    UIHelper.ShowError(String.Join(Environment.NewLine, errors));
                    return;
                }
                // When some parts were invalid, the user is asked whether to print the valid
                // pages. The dialog defaults to Cancel, so anything but OK stops the print.
                if (errors.Count > 0 &&
                    UIHelper.AskOkCancel(String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_TheInvalidPrintIsExcludedWithTheCause, String.Join(Environment.NewLine, errors)), MessageBoxResult.Cancel) != MessageBoxResult.OK)
                    return;
            }

            var preview = PrintPreviewViewModel;
            DocumentPaginator paginator;
            if (IsListPrintMode)
            {
                // The chosen pages select list pages by their page number, so "1-3, 5" prints only
                // those four pages.
                var printViewModels = ListScheduleListPrintPreviewViewModel.ListScheduleListPrintViewModels.Where(p => pages.Contains(p.PageNo)).ToList();
                paginator = new ListScheduleListPrintDocumentPaginator(Dispatcher, printViewModels, preview.OrientedPageMediaSize, preview.OrientedPageMediaPadding);
            }
            else
            {
                // The week paginator gets the whole week view model, so the page list only narrows
                // what is printed in list mode.
                paginator = new WeekSchedulePrintDocumentPaginator(Dispatcher, WeekSchedulePrintPreviewViewModel.WeekSchedulePrintViewModel, preview.OrientedPageMediaSize, preview.OrientedPageMediaPadding);
            }

            try
            {
                var printQueue = SelectedPrintQueueViewModel.PrintQueue;
                var printTicket = printQueue.DefaultPrintTicket;
                // The printer's default ticket is changed with the checked orientation, copy count
                // and collation, and then passed to Write with the document.
                printTicket.PageOrientation = pageOrientation;
                printTicket.CopyCount = copyCount;
                printTicket.Collation = IsCollated ? Collation.Collated : Collation.Uncollated;
                // The job is described by the shown preview's period text, which helps tell it
                // apart in the printer queue.
                printQueue.CurrentJobSettings.Description = String.Format(Properties.Resources.PrintPreviewWindowViewModel_S_PrintJobDescription,
                    IsListPrintMode ? ListScheduleListPrintPreviewViewModel.PeriodText : WeekSchedulePrintPreviewViewModel.PeriodText);

                PrintQueue.CreateXpsDocumentWriter(printQueue).Write(paginator, printTicket);
            }
            catch (PrintSystemException ex)
            {
                // Only print system errors are caught and shown, together with a hint to check the
                // printer. Any other exception goes to the caller.
                UIHelper.ShowError(Properties.Resources.PrintPreviewWindowViewModel_S_CheckPrint + Environment.NewLine + ex.Message);
            }
        }
        #endregion
    }
}
