/*
 * Tracks which slice of a paged list is shown and turns previous/next commands into MoveRequested
 * events that carry the 0-based first index and the count to fetch. The page owner calls
 * SetPageInfo after each load to set the 1-based item numbers and whether more items exist. Both
 * commands read these values, so they stay disabled until FirstItemNo and LastItemNo are set. They
 * also need a live connection and no engine action under way.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    public class PageRunnerViewModel : ViewModel
    {
        public PageRunnerViewModel(int pageSize = 10)
        {
            PageSize = pageSize;
        }

        private int? firstItemNo;

        public int? FirstItemNo
        {
            get { return firstItemNo; }
            set { SetProperty(ref firstItemNo, value, () => FirstItemNo); }
        }

        private int? lastItemNo;

        public int? LastItemNo
        {
            get { return lastItemNo; }
            set { SetProperty(ref lastItemNo, value, () => LastItemNo); }
        }

        private int pageSize;

        public int PageSize
        {
            get { return pageSize; }
            set { SetProperty(ref pageSize, value, () => PageSize); }
        }

        private bool hasMoreItem;

        public bool HasMoreItem
        {
            get { return hasMoreItem; }
            set { SetProperty(ref hasMoreItem, value, () => HasMoreItem); }
        }

        /// <summary>
        /// Turns a 0-based start and the number of items loaded into display numbers. For example,
        /// firstItemIndex 10, knownCount 11 and pageSize 10 give items 11 to 20 with HasMoreItem
        /// true, because a count above pageSize means another page exists. A knownCount of 0 leaves
        /// LastItemNo one below FirstItemNo.
        /// </summary>
        public void SetPageInfo(int firstItemIndex, int knownCount, int pageSize)
        {
            FirstItemNo = firstItemIndex + 1;
            LastItemNo = firstItemIndex + Math.Min(knownCount, pageSize);
            PageSize = pageSize;
            HasMoreItem = knownCount > pageSize;
        }

        #region MovePreviousCommand

        private DelegateCommand movePreviousCommand;

        public ICommand MovePreviousCommand
        {
            get
            {
                if (movePreviousCommand == null)
                {
                    movePreviousCommand = new DelegateCommand(MovePrevious, CanMovePrevious);
                }
                return movePreviousCommand;
            }
        }

        public bool CanMovePrevious()
        {
            return App.Engine.ConnectionInfo.IsConnected
                && App.Engine.ActionState == ActionState.None
                && FirstItemNo != null
                && LastItemNo != null
                && FirstItemNo > 1;
        }

        public void MovePrevious()
        {
            if (!CanMovePrevious()) return;

            // Steps back one page from the 0-based index of the current first item. FirstItemNo 21
            // with PageSize 10 gives index 10, which is items 11 to 20. A short first step such as
            // FirstItemNo 6 would give -5, so it is clamped to index 0.
            int firstItemIndex = FirstItemNo.Value - PageSize - 1;
            if (firstItemIndex < 0)
            {
                firstItemIndex = 0;
            }
            OnMoveRequested(new MoveRequestedEventArgs(firstItemIndex, PageSize));
        }

        #endregion

        #region MoveNextCommand

        private DelegateCommand moveNextCommand;

        public ICommand MoveNextCommand
        {
            get
            {
                if (moveNextCommand == null)
                {
                    moveNextCommand = new DelegateCommand(MoveNext, CanMoveNext);
                }
                return moveNextCommand;
            }
        }

        /// <summary>
        /// Moving forward is allowed only when the last SetPageInfo saw more items than one page
        /// holds.
        /// </summary>
        public bool CanMoveNext()
        {
            return App.Engine.ConnectionInfo.IsConnected
                && App.Engine.ActionState == ActionState.None
                && FirstItemNo != null
                && LastItemNo != null
                && HasMoreItem;
        }

        public void MoveNext()
        {
            if (!CanMoveNext()) return;

            // FirstItemNo is 1-based, so adding PageSize and subtracting 1 gives the 0-based index
            // just past this page; FirstItemNo 11 with PageSize 10 requests from index 20.
            OnMoveRequested(new MoveRequestedEventArgs(FirstItemNo.Value + PageSize - 1, PageSize));
        }

        #endregion

        #region MoveRequested Event

        public event EventHandler<MoveRequestedEventArgs> MoveRequested;

        protected virtual void OnMoveRequested(MoveRequestedEventArgs e)
        {
            if (MoveRequested != null)
            {
                MoveRequested(this, e);
            }
        }

        /// <summary>
        /// FirstItemIndex is 0-based and Count is the number of items to fetch, which both moves
        /// set to PageSize.
        /// </summary>
        public class MoveRequestedEventArgs : EventArgs
        {
            public MoveRequestedEventArgs(int firstItemIndex, int count)
            {
                FirstItemIndex = firstItemIndex;
                Count = count;
            }

            public int FirstItemIndex { get; private set; }

            public int Count { get; private set; }
        }

        #endregion
    }
}
