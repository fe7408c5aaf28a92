/*
 * Turns a sequence of list-schedule print view models into printable pages, one page per view
 * model, in the order the sequence yields them. The constructor builds every page visual up front.
 * Each view gets the shared root style, is bound to its view model, is sized to the oriented page
 * and is laid out at once, because a visual that never sits in a window gets no layout pass of its
 * own. After that the paginator only hands back these prepared visuals, each paired with one
 * content box derived from the same size and padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    public class ListScheduleListPrintDocumentPaginator : DocumentPaginator
    {
        #region Constructor/Destructor

        public ListScheduleListPrintDocumentPaginator(Dispatcher dispatcher, IEnumerable<ListScheduleListPrintViewModel> printViewModels, Size orientedPageMediaSize, Thickness orientedPageMediaPadding)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (printViewModels == null)
            {
                throw new ArgumentNullException("printViewModels");
            }

            this.orientedPageMediaSize = orientedPageMediaSize;
            this.orientedPageMediaPadding = orientedPageMediaPadding;
            // Computed once, because the size and padding are fixed at construction; every page
            // returned by GetPage shares this box.
            orientedContentBox = ViewModels.PrintPreviewViewModel.GetContentBox(orientedPageMediaSize, orientedPageMediaPadding);

            // The sequence is enumerated twice: once here to size the array and once by the loop
            // below, so it must yield the same items both times. An empty sequence gives zero
            // pages.
            printViews = new Views.ListScheduleListPrintView[printViewModels.Count()];
            int i = 0;
            foreach (var printViewModel in printViewModels)
            {
                var printView = CreateListScheduleListPrintView();
                printView.DataContext = printViewModel;
                printView.Width = orientedPageMediaSize.Width;
                printView.Height = orientedPageMediaSize.Height;
                printView.Padding = orientedPageMediaPadding;
                // Measuring against the full page and then arranging at the desired size gives the
                // view its layout before printing; without these calls the visual would have no
                // arranged size.
                printView.Measure(new Size(orientedPageMediaSize.Width, orientedPageMediaSize.Height));
                printView.Arrange(new Rect(new Point(0.0, 0.0), printView.DesiredSize));
                printViews[i++] = printView;
            }
        }

        #endregion

        #region Methods

        public static Views.ListScheduleListPrintView CreateListScheduleListPrintView()
        {
            return new Views.ListScheduleListPrintView() { Style = (Style)Application.Current.Resources["RootUIBaseStyle"] };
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
                return printViews.Length;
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

        private Views.ListScheduleListPrintView[] printViews;

        #endregion

        #region Methods

        public override DocumentPage GetPage(int pageNumber)
        {
            // Any index outside 0 to PageCount - 1 returns the Missing page instead of throwing,
            // so an empty paginator answers every request this way.
            if (pageNumber < 0 || pageNumber >= PageCount)
            {
                return DocumentPage.Missing;
            }

            // The bleed box covers the whole page from its origin, while the content box leaves
            // out the padding.
            return new DocumentPage(printViews[pageNumber], orientedPageMediaSize, new Rect(new Point(), orientedPageMediaSize), orientedContentBox);
        }

        #endregion
    }
}
