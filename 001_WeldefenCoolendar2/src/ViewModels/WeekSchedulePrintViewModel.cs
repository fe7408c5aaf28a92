/*
 * Holds the printable content of a week schedule. This content is a flat collection of schedulable
 * items, sorted and grouped through a ListCollectionView, plus per-day view models that carry
 * their own anniversary items. A filter change re-applies the filter to every item in place
 * through a lazily created DelayedAction, instead of rebuilding the page.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekSchedulePrintViewModel : PrintViewModel
    {
        #region Properties

        private DelayedAction applyingFilterDelayedAction;

        private SchedulableItemFilterViewModel schedulableItemFilterViewModel;

        /// <summary>
        /// Created once on first use and bound to this view model's Dispatcher at Loaded priority;
        /// both the filter setter and the filter handler call OverrideNRun on it.
        /// </summary>
        private DelayedAction ApplyingFilterDelayedAction
        {
            get
            {
                return applyingFilterDelayedAction ??
                       (applyingFilterDelayedAction = new DelayedAction(ApplySchedulableItemFilter,
                                                                        DispatcherPriority.
                                                                            Loaded, Dispatcher, 500));
            }
        }

        /// <summary>
        /// Walks both the flat items and each day's anniversary items, so every item is filtered.
        /// Items added later are not filtered until the next trigger.
        /// </summary>
        private void ApplySchedulableItemFilter()
        {
            foreach (var viewModel in AllSchedulableViewModels)
                viewModel.ApplyFilter(SchedulableItemFilterViewModel);
        }

        public SchedulableItemFilterViewModel SchedulableItemFilterViewModel
        {
            get { return schedulableItemFilterViewModel; }
            // Detaches from the old filter before attaching to the new one, so only the current
            // filter triggers re-filtering. Assigning the same instance returns early, and
            // assigning null only detaches without re-filtering.
            set
            {
                if (schedulableItemFilterViewModel == value) return;

                if (schedulableItemFilterViewModel != null)
                    schedulableItemFilterViewModel.FilterChanged -=
                        SchedulableItemFilterViewModel_FilterChanged;

                schedulableItemFilterViewModel = value;
                if (schedulableItemFilterViewModel != null)
                {
                    schedulableItemFilterViewModel.FilterChanged += SchedulableItemFilterViewModel_FilterChanged;
                    ApplyingFilterDelayedAction.OverrideNRun();
                }
            }
        }

        private void SchedulableItemFilterViewModel_FilterChanged(object sender, System.EventArgs e)
        {
            ApplyingFilterDelayedAction.OverrideNRun();
        }

        private ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels;

        public ObservableCollection<WeekScheduleDayViewModel> WeekScheduleDayViewModels
        {
            get
            {
                if (weekScheduleDayViewModels == null)
                    weekScheduleDayViewModels = new ObservableCollection<WeekScheduleDayViewModel>();

                return weekScheduleDayViewModels;
            }
        }

        private ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels;

        public ObservableCollection<SchedulableItemViewModel> SchedulableItemViewModels
        {
            get
            {
                if (schedulableItemViewModels == null)
                    schedulableItemViewModels = new ObservableCollection<SchedulableItemViewModel>();

                return schedulableItemViewModels;
            }
        }

        private ListCollectionView schedulableItemCollectionView;

        /// <summary>
        /// Built on first access over SchedulableItemViewModels, with
        /// SchedulableItemCollectionViewSorter as its sort and a single
        /// WeekScheduleGroupDescription as its grouping. Items added to the source collection show
        /// up through this view.
        /// </summary>
        public ListCollectionView SchedulableItemCollectionView
        {
            get
            {
                if (schedulableItemCollectionView == null)
                {
                    schedulableItemCollectionView = new ListCollectionView(SchedulableItemViewModels);
                    schedulableItemCollectionView.CustomSort = new SchedulableItemCollectionViewSorter();
                    schedulableItemCollectionView.GroupDescriptions.Add(new WeekScheduleGroupDescription());
                }

                return schedulableItemCollectionView;
            }
        }

        /// <summary>
        /// A lazy iterator: it enumerates the flat items first, then each day's anniversary items
        /// in day order. Each enumeration reads the collections as they are at that moment.
        /// </summary>
        public IEnumerable<SchedulableItemViewModel> AllSchedulableViewModels
        {
            get
            {
                foreach (var viewModel in SchedulableItemViewModels)
                    yield return viewModel;

                foreach (var dayViewModel in WeekScheduleDayViewModels)
                    foreach (var viewModel in dayViewModel.AnniversaryItemViewModels)
                        yield return viewModel;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Anniversary items belong to the day view models, so clearing the days also removes them
        /// from AllSchedulableViewModels.
        /// </summary>
        public void ClearAllSchedulableViewModels()
        {
            SchedulableItemViewModels.Clear();
            WeekScheduleDayViewModels.Clear();
        }

        #endregion

        #region Constructor/Destructor

        public WeekSchedulePrintViewModel(Dispatcher dispatcher, PrintPreviewViewModel printPreviewViewModel)
            : base(dispatcher, printPreviewViewModel)
        {
        }

        #endregion
    }
}
