/*
 * Holds a user's fields for the UI and converts them to and from the User data contract. Apply
 * either copies the key, name, description, ID, administrator, availability and gender values from
 * a User, or fills a placeholder from a bare key with no known user. ToDataContract builds a new
 * User from the current values. IsGroup is fixed to false, the opposite of GroupViewModel.
 */
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2Api.DataContracts;
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// ユーザのビューモデルを表わすクラスです。
    /// </summary>
    public class UserViewModel : CommunityItemViewModel
    {
        /// <summary>
        /// ユーザのビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// ユーザのビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserViewModel(Dispatcher dispatcher, User user)
            : base(dispatcher)
        {
            this.Apply(user);
        }

        /// <summary>
        /// ユーザのビューモデルのインスタンスを初期化します。
        /// </summary>
        public UserViewModel(Dispatcher dispatcher, int unknownUserKey)
            : base(dispatcher)
        {
            this.Apply(unknownUserKey);
        }

        /// <summary>
        /// ユーザのデータコントラクトインスタンスを適用します。
        /// </summary>
        public void Apply(User user)
        {
            // A null contract is rejected before any field changes, so no partial copy is left
            // behind.
            if (user == null)
                throw new ArgumentNullException("user");

            this.Key = user.Key;
            this.Name = user.Name;
            this.Description = user.Description;
            this.Id = user.Id;
            this.IsAdmin = user.IsAdmin;
            this.IsAvailable = user.IsAvailable;
            this.IsMan = user.IsMan;
        }

        /// <summary>
        /// 不明ユーザのデータコントラクトインスタンスを適用します。
        /// </summary>
        public void Apply(int unknownUserKey)
        {
            // Placeholder for an unknown user: key 42 gives Name and Id both "42", the
            // unknown-user resource text as the description, both flags false, and gender unset
            // (null).
            this.Key = unknownUserKey;
            this.Name = unknownUserKey.ToString();
            this.Description = Resources.S_UnknownUser;
            this.Id = unknownUserKey.ToString();
            this.IsAdmin = false;
            this.IsAvailable = false;
            this.IsMan = null;
        }

        /// <summary>
        /// ユーザのデータコントラクトインスタンスに変換します。
        /// </summary>
        public override Weldefen.Coolendar2Api.DataContracts.CommunityItem ToDataContract()
        {
            // Carries back the same seven fields that Apply(User) copies.
            return new User(true)
            {
                Key = this.Key,
                Id = this.Id,
                Name = this.Name,
                Description = this.Description,
                IsAdmin = this.IsAdmin,
                IsAvailable = this.IsAvailable,
                IsMan = this.IsMan,
            };
        }

        /// <summary>
        /// コミュニティ項目が、ユーザである場合は<c>false</c>、それ以外の場合は<c>true</c>を返します。
        /// </summary>
        public override bool IsGroup
        {
            get { return false; }
        }

        private string id = default(string);

        /// <summary>
        /// 識別子を取得または設定します。
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set { this.SetProperty(ref this.id, value, () => this.Id); }
        }

        private bool isAdmin = default(bool);

        /// <summary>
        /// 管理者に該当する場合は<c>true</c>、それ以外の場合は<c>false</c>を取得または設定します。
        /// </summary>
        public bool IsAdmin
        {
            get { return this.isAdmin; }
            set { this.SetProperty(ref this.isAdmin, value, () => this.IsAdmin); }
        }

        private bool isAvailable = default(bool);

        /// <summary>
        /// 利用中に該当する場合は<c>true</c>、それ以外の場合は<c>false</c>を取得または設定します。
        /// </summary>
        public bool IsAvailable
        {
            get { return this.isAvailable; }
            set { this.SetProperty(ref this.isAvailable, value, () => this.IsAvailable); }
        }

        /// <summary>
        /// Starts null, the same unset value that the unknown-user placeholder assigns.
        /// </summary>
        private bool? isMan = null;

        /// <summary>
        /// 男性に該当する場合は<c>true</c>、女性に該当する場合は<c>false</c>、未設定の場合は<c>null</c>を取得または設定します。
        /// </summary>
        public bool? IsMan
        {
            get { return this.isMan; }
            set { this.SetProperty(ref this.isMan, value, () => this.IsMan); }
        }
    }
}
