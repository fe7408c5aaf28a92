/*
 * Presents a week schedule print view model as a one-page printable document. The constructor
 * prepares the single page visual at once. It creates the view with the shared root style, binds
 * it to the view model, sizes it to the oriented page and runs measure and arrange, since a visual
 * printed outside any window gets no layout otherwise. GetPage then hands out that same visual
 * with the page size and a content box taken from the padding.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekSchedulePrintDocumentPaginator : DocumentPaginator
    {
        #region Constructor/Destructor

        public WeekSchedulePrintDocumentPaginator(Dispatcher dispatcher, WeekSchedulePrintViewModel printViewModel, Size orientedPageMediaSize, Thickness orientedPageMediaPadding)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (printViewModel == null)
            {
                throw new ArgumentNullException("printViewModel");
            }

            this.orientedPageMediaSize = orientedPageMediaSize;
            this.orientedPageMediaPadding = orientedPageMediaPadding;
            // Derived once from the size and padding fixed at construction, so every request for
            // the page reuses it.
            orientedContentBox = ViewModels.PrintPreviewViewModel.GetContentBox(orientedPageMediaSize, orientedPageMediaPadding);

            printView = CreateWeekSchedulePrintView();
            printView.DataContext = printViewModel;
            printView.Width = orientedPageMediaSize.Width;
            printView.Height = orientedPageMediaSize.Height;
            printView.Padding = orientedPageMediaPadding;
            printView.Measure(new Size(orientedPageMediaSize.Width, orientedPageMediaSize.Height));
            printView.Arrange(new Rect(new Point(0.0, 0.0), printView.DesiredSize));
        }

        #endregion

        #region Methods

        public static Views.WeekSchedulePrintView CreateWeekSchedulePrintView()
        {
            return new Views.WeekSchedulePrintView() { Style = (Style)Application.Current.Resources["RootUIBaseStyle"] };
        }

        #endregion

        #region Properties & Indexers

        public override Size PageSize
        {
            get
            {
                return orientedPageMediaSize;
            }

            set
            {
            }
        }
        private Size orientedPageMediaSize;

        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }

        public override int PageCount
        {
            get
            {
                return 1;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return null;
            }
        }

        private Thickness orientedPageMediaPadding;

        private Rect orientedContentBox;

        private Views.WeekSchedulePrintView printView;

        #endregion

        #region Methods

        public override DocumentPage GetPage(int pageNumber)
        {
            // Only page 0 exists; any other number, negative ones included, gets the Missing page
            // instead of an exception.
            if (pageNumber != 0)
            {
                return DocumentPage.Missing;
            }

            // The bleed box spans the whole page from its origin, while the content box leaves out
            // the padding, as computed by GetContentBox.
            return new DocumentPage(printView, orientedPageMediaSize, new Rect(new Point(), orientedPageMediaSize), orientedContentBox);
        }

        #endregion
    }
}
