/*
 * Keeps the page geometry shared by print previews. It holds the physical page size and padding,
 * taken from a print queue or from built-in defaults, and the same values turned to match the
 * orientation a derived class reports. Apply writes the page size first and the padding second.
 * Each of those setters recomputes its oriented counterpart only when the stored value actually
 * changes. Paginators use the oriented size and padding, through GetContentBox, to place content.
 * The constructor calls Apply with no queue, so every instance starts with the default size and
 * the minimum padding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using System.Printing;

namespace Weldefen.Coolendar2.ViewModels
{
    public abstract class PrintPreviewViewModel : ContentViewModel
    {
        #region Constants

        /// <summary>
        /// Used whenever there is no print ticket or the ticket leaves the width unspecified; the
        /// height constant below plays the same role for the height.
        /// </summary>
        private const double DefaultPageMediaWidth = 793.700787401575;

        private const double DefaultPageMediaHeight = 1122.51968503937;

        #endregion

        #region Constructor/Destructor

        public PrintPreviewViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            Apply();
        }

        #endregion

        #region Methods

        public void Apply(PrintQueue printQueue = null)
        {
            // With no queue, the ticket, capabilities and imageable area all stay null, so both
            // fallbacks below apply.
            var printTicket = printQueue == null ? null : printQueue.DefaultPrintTicket;
            var printCapabilities = printQueue == null ? null : printQueue.GetPrintCapabilities();
            var pageImageableArea = printCapabilities == null ? null : printCapabilities.PageImageableArea;

            // Each dimension falls back on its own: a ticket that gives a width but no height
            // yields the ticket width with the default height.
            PageMediaSize = new Size(
                printTicket == null ? DefaultPageMediaWidth : printTicket.PageMediaSize.Width ?? DefaultPageMediaWidth,
                printTicket == null ? DefaultPageMediaHeight : printTicket.PageMediaSize.Height ?? DefaultPageMediaHeight
                );

            // This must run after the page size is set, because the right and bottom padding are
            // measured from PageMediaWidth and PageMediaHeight. For example, a width of 816 with
            // an imageable origin of 12 and an extent of 792 gives 12 on the left and 816 - 12 -
            // 792 = 12 on the right.
            PageMediaPadding = pageImageableArea == null ? MinimumPageMediaPadding :
                new Thickness(
                    pageImageableArea.OriginWidth, pageImageableArea.OriginHeight,
                    PageMediaWidth - pageImageableArea.OriginWidth - pageImageableArea.ExtentWidth,
                    PageMediaHeight - pageImageableArea.OriginHeight - pageImageableArea.ExtentHeight
                    );
        }

        public static Rect GetContentBox(Size pageMediaSize, Thickness pageMediaPadding)
        {
            // The box starts at the top-left padding and spans what remains, so an 800 by 1100
            // page with 10 on each side gives (10, 10, 780, 1080). Padding wider or taller than
            // the page gives a negative size, which the Rect constructor rejects with an
            // ArgumentException.
            return new Rect(
                pageMediaPadding.Left,
                pageMediaPadding.Top,
                pageMediaSize.Width - pageMediaPadding.Left - pageMediaPadding.Right,
                pageMediaSize.Height - pageMediaPadding.Top - pageMediaPadding.Bottom);
        }

        private void AdjustOrientedPageMediaSize()
        {
            if (PrintOrientation == PrintOrientation.Portrait)
            {
                OrientedPageMediaSize = PageMediaSize;
            }
            else
            {
                // Landscape swaps width and height, so an 800 by 1100 page becomes 1100 by 800.
                OrientedPageMediaSize = new Size(PageMediaHeight, PageMediaWidth);
            }
        }

        private void AdjustOrientedPageMediaPadding()
        {
            if (PrintOrientation == PrintOrientation.Portrait)
            {
                OrientedPageMediaPadding = PageMediaPadding;
            }
            else
            {
                // Thickness takes left, top, right, bottom, so each side moves one place round the
                // page: padding of 10, 20, 30, 40 becomes 40, 10, 20, 30.
                OrientedPageMediaPadding = new Thickness(
                    PageMediaPadding.Bottom,
                    PageMediaPadding.Left,
                    PageMediaPadding.Top,
                    PageMediaPadding.Right);
            }
        }

        #endregion

        #region Properties

        public abstract PrintOrientation PrintOrientation{get;}

        public bool IsColor
        {
            get
            {
                return isColor;
            }
            set
            {
                SetProperty<bool>(ref isColor, value, "IsColor");
            }
        }
        private bool isColor = true;

        public Size PageMediaSize
        {
            get
            {
                return pageMediaSize;
            }
            set
            {
                // SetProperty reports whether the value changed, so the oriented size is
                // recomputed only then. It also raises notifications for the width and height
                // views.
                if (SetProperty<Size>(ref pageMediaSize, value, "PageMediaSize", "PageMediaWidth", "PageMediaHeight"))
                {
                    AdjustOrientedPageMediaSize();
                }
            }
        }
        private Size pageMediaSize;

        public double PageMediaWidth
        {
            get
            {
                return PageMediaSize.Width;
            }
            set
            {
                PageMediaSize = new Size(value, PageMediaSize.Height);
            }
        }

        public double PageMediaHeight
        {
            get
            {
                return PageMediaSize.Height;
            }
            set
            {
                PageMediaSize = new Size(PageMediaSize.Width, value);
            }
        }

        public Thickness PageMediaPadding
        {
            get
            {
                return pageMediaPadding;
            }
            set
            {
                // Each side is raised to at least the minimum, so a printer margin of 5 is stored
                // as 10. This also turns any negative margin computed in Apply into the minimum.
                value.Left = Math.Max(value.Left, MinimumPageMediaPadding.Left);
                value.Top = Math.Max(value.Top, MinimumPageMediaPadding.Top);
                value.Right = Math.Max(value.Right, MinimumPageMediaPadding.Right);
                value.Bottom = Math.Max(value.Bottom, MinimumPageMediaPadding.Bottom);

                if (SetProperty<Thickness>(ref pageMediaPadding, value, "PageMediaPadding"))
                {
                    AdjustOrientedPageMediaPadding();
                }
            }
        }
        private Thickness pageMediaPadding;

        public Size OrientedPageMediaSize
        {
            get
            {
                return orientedPageMediaSize;
            }
            private set
            {
                SetProperty<Size>(ref orientedPageMediaSize, value, "OrientedPageMediaSize", "OrientedPageMediaWidth", "OrientedPageMediaHeight");
            }
        }
        private Size orientedPageMediaSize;

        public double OrientedPageMediaWidth
        {
            get
            {
                return OrientedPageMediaSize.Width;
            }
            private set
            {
                OrientedPageMediaSize = new Size(value, OrientedPageMediaSize.Height);
            }
        }

        public double OrientedPageMediaHeight
        {
            get
            {
                return OrientedPageMediaSize.Height;
            }
            private set
            {
                OrientedPageMediaSize = new Size(OrientedPageMediaSize.Width, value);
            }
        }

        public Thickness OrientedPageMediaPadding
        {
            get
            {
                return orientedPageMediaPadding;
            }
            private set
            {
                SetProperty<Thickness>(ref orientedPageMediaPadding, value, "OrientedPageMediaPadding");
            }
        }
        private Thickness orientedPageMediaPadding;

        /// <summary>
        /// Ten units on every side. It is both the padding used without printer data and the lower
        /// bound that the PageMediaPadding setter enforces.
        /// </summary>
        private static readonly Thickness MinimumPageMediaPadding = new Thickness(10.0);

        public string PrintedDateText
        {
            get
            {
                // The text is built from the current time on every read, in the culture's general
                // date and long time format. No change notification is raised, so a binding shows
                // the time at which it last read the value.
                return string.Format(Resources.PrintedDateText_N_PrintedAtTheDateTime, DateTime.Now.ToString("G"));
            }
        }

        #endregion
    }
}
