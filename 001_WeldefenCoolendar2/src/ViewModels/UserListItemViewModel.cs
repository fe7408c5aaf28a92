/*
 * Adds a selection flag to the user view model so that user list entries can be handled through
 * ISelectableViewModel. The three constructors pass straight through to UserViewModel, so an entry
 * starts empty, from a User contract, or from a bare key that is treated as an unknown user.
 */
using Weldefen.Coolendar2Api.DataContracts;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// ユーザ一覧の項目のビューモデルを表わすクラスです。
    /// </summary>
    public class UserListItemViewModel : UserViewModel, ISelectableViewModel
    {
        /// <summary>
        /// ユーザ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserListItemViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// ユーザ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserListItemViewModel(Dispatcher dispatcher, User user)
            : base(dispatcher, user)
        { }

        /// <summary>
        /// ユーザ一覧の項目のビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserListItemViewModel(Dispatcher dispatcher, int unknownUserKey)
            : base(dispatcher, unknownUserKey)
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
