/*
 * Adds a selection flag to the group view model so that group list entries can be handled through
 * ISelectableViewModel. The three constructors pass straight through to GroupViewModel, so an
 * entry starts empty, from a Group contract, or from a bare key that is treated as an unknown
 * group.
 */
using Weldefen.Coolendar2Api.DataContracts;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// グループ一覧の項目のビューモデルを表わすクラスです。
    /// </summary>
    public class GroupListItemViewModel : GroupViewModel, ISelectableViewModel
    {
        /// <summary>
        /// グループ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupListItemViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// グループ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupListItemViewModel(Dispatcher dispatcher, Group group)
            : base(dispatcher, group)
        { }

        /// <summary>
        /// グループ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupListItemViewModel(Dispatcher dispatcher, int unknownGroupKey)
            : base(dispatcher, unknownGroupKey)
        { }

        private bool isSelected = default(bool);

        /// <summary>
        /// 選択中に該当する場合は<c>true</c>、それ以外の場合は<c>false</c>を取得または設定します。
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            // Starts false and is stored through SetProperty, like the other properties.
            set { this.SetProperty(ref this.isSelected, value, () => this.IsSelected); }
        }
    }
}
