/*
 * Selects and deselects view models that implement ISelectableViewModel, both through static
 * checks and actions and through cached commands for binding. The generic class keeps the sequence
 * it was given and reads it again at each call, so items added later to a live collection are
 * covered. Every element must implement ISelectableViewModel, or the cast throws
 * InvalidCastException. Each action calls its Can check first and does nothing when the check
 * fails. The static extension class narrows a sequence to the selected items, or to the items an
 * action on one item should affect.
 */
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 選択可能なビューモデルの補助機能を提供するクラスです。
    /// </summary>
    public class SelectableViewModelHelper<T>
        where T : class
    {
        /// <summary>
        /// 出力コレクションを指定して、選択可能なビューモデルの補助機能クラスのインスタンスを初期化します。
        /// </summary>
        public SelectableViewModelHelper(IEnumerable<T> viewModels)
        {
            if (viewModels == null)
                throw new ArgumentNullException("viewModels");

            // Only the reference is kept; each CanSelectAll and SelectAll call enumerates the
            // sequence anew.
            this.viewModels = viewModels;
        }

        /// <summary>
        /// 未選択のビューモデルがあり、選択処理が可能であった場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public static bool CanSelectAll(IEnumerable<T> viewModels)
        {
            // Null gives false, and so does an empty sequence, because Any finds no unselected
            // item.
            if (viewModels == null)
                return false;

            return viewModels.Any(p => !((ISelectableViewModel)p).IsSelected);
        }

        /// <summary>
        /// 出力コレクションに対して、選択処理を実行します。
        /// </summary>
        public static void SelectAll(IEnumerable<T> viewModels)
        {
            if (!SelectableViewModelHelper<T>.CanSelectAll(viewModels))
                return;

            // Every item is set to true, including those already selected; the Can check only
            // ensures that at least one was not.
            foreach (var viewModel in viewModels)
            {
                ((ISelectableViewModel)viewModel).IsSelected = true;
            }
        }

        /// <summary>
        /// 保持するビューモデルに未選択のものがあり、選択処理が可能であった場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanSelectAll()
        {
            return SelectableViewModelHelper<T>.CanSelectAll(this.viewModels);
        }

        /// <summary>
        /// 保持するビューモデルに対して、選択処理を実行します。
        /// </summary>
        public void SelectAll()
        {
            SelectableViewModelHelper<T>.SelectAll(this.viewModels);
        }

        /// <summary>
        /// ビューモデルが<c>true</c>の場合、選択を行い、<c>false</c>の場合、選択解除を行なえる状態なら<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public static bool CanSelectOrDeselect(T viewModel, bool selection)
        {
            if (viewModel == null)
                return false;

            // True only when the state would change: an unselected item with selection true gives
            // true, and a selected one gives false.
            return ((ISelectableViewModel)viewModel).IsSelected != selection;
        }

        /// <summary>
        /// ビューモデルが<c>true</c>の場合、選択を行い、<c>false</c>の場合、選択解除を行います。
        /// </summary>
        public static void SelectOrDeselect(T viewModel, bool selection)
        {
            if (!SelectableViewModelHelper<T>.CanSelectOrDeselect(viewModel, selection))
                return;

            ((ISelectableViewModel)viewModel).IsSelected = selection;
        }

        /// <summary>
        /// 全選択を行なうコマンドを取得します。
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                    this.selectAllCommand = new DelegateCommand(this.SelectAll, this.CanSelectAll);

                return this.selectAllCommand;
            }
        }

        /// <summary>
        /// 選択を行なうコマンドを取得します。
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                if (this.selectCommand == null)
                {
                    // The item to select arrives as the command parameter, so one command serves
                    // every item in the list.
                    this.selectCommand = new DelegateCommand<T>(
                        p => SelectableViewModelHelper<T>.SelectOrDeselect(p, true),
                        p => SelectableViewModelHelper<T>.CanSelectOrDeselect(p, true));
                }

                return this.selectCommand;
            }
        }

        /// <summary>
        /// 選択解除を行なうコマンドを取得します。
        /// </summary>
        public ICommand DeselectCommand
        {
            get
            {
                if (this.deselectCommand == null)
                {
                    this.deselectCommand = new DelegateCommand<T>(
                        p => SelectableViewModelHelper<T>.SelectOrDeselect(p, false),
                        p => SelectableViewModelHelper<T>.CanSelectOrDeselect(p, false));
                }

                return this.deselectCommand;
            }
        }

        private IEnumerable<T> viewModels;

        private DelegateCommand selectAllCommand;

        private DelegateCommand<T> selectCommand;

        private DelegateCommand<T> deselectCommand;
    }

    /// <summary>
    /// 選択可能なビューモデルの補助機能を提供するクラスです。
    /// </summary>
    public static class SelectableViewModelHelper
    {
        /// <summary>
        /// 選択したビューモデルの部分集合を取得します。
        /// </summary>
        public static IEnumerable<T> GetSelectedItems<T>(this IEnumerable<T> collection)
            where T : ISelectableViewModel
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // Where is deferred, so the result reflects IsSelected when it is enumerated, not when
            // this method is called.
            return collection.Where(p => p.IsSelected);
        }

        /// <summary>
        /// 当該項目が選択されていた場合は選択された項目の部分集合を、それ以外の場合は当該項目の部分集合を取得します。
        /// </summary>
        public static IEnumerable<T> GetRelatedItems<T>(this IEnumerable<T> collection, T item)
            where T : ISelectableViewModel
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // A null item yields a shared empty array rather than an exception.
            if (item == null)
                return CoolendarCommonApi.Collections.EmptyArray<T>.Value;

            // With A and C selected among A, B and C, item A gives A and C, while item B gives
            // only B.
            if (item.IsSelected)
                return collection.GetSelectedItems();

            return new T[] { item };
        }
    }
}
