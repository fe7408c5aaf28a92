/*
 * Holds a group's fields for the UI and converts them to and from the Group data contract. A view
 * model is filled either from a Group, which copies the key, parent key, name, description and
 * priority, or from a bare key with no matching group, which yields a placeholder. ToDataContract
 * builds a new Group from the current values. Key is overridden so that changing it also reports
 * IsAllGroup, which is computed from the key rather than stored.
 */
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2Api.DataContracts;
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// グループのビューモデルを表わすクラスです。
    /// </summary>
    public class GroupViewModel : CommunityItemViewModel
    {
        /// <summary>
        /// グループのビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// グループのビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupViewModel(Dispatcher dispatcher, Group group)
            : base(dispatcher)
        {
            this.Apply(group);
        }

        /// <summary>
        /// グループのビューモデルのインスタンスを初期化します。
        /// </summary>
        public GroupViewModel(Dispatcher dispatcher, int unknownGroupKey)
            : base(dispatcher)
        {
            this.Apply(unknownGroupKey);
        }

        /// <summary>
        /// グループのデータコントラクトインスタンスを適用します。
        /// </summary>
        public void Apply(Group group)
        {
            // A null contract is rejected before any property is touched, so the view model is
            // never left half filled.
            if (group == null)
                throw new ArgumentNullException("group");

            this.Key = group.Key;
            this.ParentKey = group.ParentKey;
            this.Name = group.Name;
            this.Description = group.Description;
            this.Priority = group.Priority;
        }

        /// <summary>
        /// 不明グループのデータコントラクトインスタンスを適用します。
        /// </summary>
        public void Apply(int unknownGroupKey)
        {
            // Placeholder for a key with no known group: it has no parent, its name is the key as
            // text (key 42 gives "42"), its description is the unknown-group resource string and
            // its priority is 0.
            this.Key = unknownGroupKey;
            this.ParentKey = null;
            this.Name = unknownGroupKey.ToString();
            this.Description = Resources.S_UnknownGroup;
            this.Priority = 0;
        }

        /// <summary>
        /// グループのデータコントラクトインスタンスに変換します。
        /// </summary>
        public override Weldefen.Coolendar2Api.DataContracts.CommunityItem ToDataContract()
        {
            // Carries back the same five fields that Apply(Group) copies.
            return new Group(true)
            {
                Key = this.Key,
                ParentKey = this.ParentKey,
                Name = this.Name,
                Description = this.Description,
                Priority = this.Priority,
            };
        }

        /// <summary>
        /// 全ユーザを表わすグループ識別子を表わす場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public static bool IsAllGroupKey(int key)
        {
            // Compares against Authorizer.AllGroupKey; IsAllGroup applies the same test to the
            // instance's own key.
            return key == Authorizer.AllGroupKey;
        }

        /// <summary>
        /// コミュニティ項目が、ユーザである場合は<c>false</c>、それ以外の場合は<c>true</c>を返します。
        /// </summary>
        public override bool IsGroup
        {
            get { return true; }
        }

        /// <summary>
        /// キーを取得または設定します。
        /// </summary>
        public override int Key
        {
            get { return base.Key; }
            set
            {
                // IsAllGroup has no setter that could report its own change, so the key setter
                // reports it, and only when the key actually differs.
                if (this.Key != value)
                    this.OnPropertyChanged(() => this.IsAllGroup);

                base.Key = value;
            }
        }

        /// <summary>
        /// 全ユーザを表わす場合は<c>true</c>、それ以外の場合は<c>false</c>を取得します。
        /// </summary>
        public bool IsAllGroup
        {
            get { return GroupViewModel.IsAllGroupKey(this.Key); }
        }

        private int? parentKey = default(int?);

        /// <summary>
        /// 親グループの識別子を取得または設定します。
        /// </summary>
        public int? ParentKey
        {
            get { return this.parentKey; }
            set { this.SetProperty(ref this.parentKey, value, () => this.ParentKey); }
        }

        private int priority = default(int);

        /// <summary>
        /// 優先度を取得または設定します。
        /// </summary>
        public int Priority
        {
            get { return this.priority; }
            set { this.SetProperty(ref this.priority, value, () => this.Priority); }
        }
    }
}
