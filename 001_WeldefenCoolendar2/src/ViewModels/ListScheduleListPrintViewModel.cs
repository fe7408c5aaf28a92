/*
 * Models one printed page. PrintViewModel ties a page to its owning preview, and
 * ListScheduleListPrintViewModel adds the page number, the total page count and the entries laid
 * out on that page.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class PrintViewModel : DispatcherViewModel
    {
        public PrintViewModel(Dispatcher dispatcher, PrintPreviewViewModel printPreviewViewModel)
            : base(dispatcher)
        {
            // Every page needs a preview; a null preview is rejected with ArgumentNullException.
            if (printPreviewViewModel == null)
                throw new System.ArgumentNullException("printPreviewViewModel");

            PrintPreviewViewModel = printPreviewViewModel;
        }

        public PrintPreviewViewModel PrintPreviewViewModel { get; private set; }
    }

    public class ListScheduleListPrintViewModel : PrintViewModel
    {
        #region Properties

        private int pageNo;

        /// <summary>
        /// Fixed at construction and never changed afterwards.
        /// </summary>
        public int PageNo
        {
            get { return pageNo; }
            private set
            {
                SetProperty(ref pageNo, value, new[] {"PageNo"});
            }
        }

        private int pageCount;

        /// <summary>
        /// Publicly settable because the total is known only after pagination finishes, when the
        /// preview assigns it to every page.
        /// </summary>
        public int PageCount
        {
            get { return pageCount; }
            set
            {
                SetProperty(ref pageCount, value, new[] {"PageCount"});
            }
        }

        private ObservableCollection<ViewModel> itemViewModels;

        /// <summary>
        /// Created on first use; holds the page's headers, items, placeholders and separators in
        /// print order.
        /// </summary>
        public ObservableCollection<ViewModel> ItemViewModels
        {
            get
            {
                if (itemViewModels == null)
                {
                    itemViewModels = new ObservableCollection<ViewModel>();
                }

                return itemViewModels;
            }
        }

        #endregion

        #region Constructor/Destructor

        public ListScheduleListPrintViewModel(Dispatcher dispatcher, int pageNo, PrintPreviewViewModel printPreviewViewModel)
            : base(dispatcher, printPreviewViewModel)
        {
            PageNo = pageNo;
        }

        #endregion
    }
}
