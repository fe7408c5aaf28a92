using System;
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Data;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The view model of a user or a group (CommunityItem): key, name and description, and the
    /// conversion back to its data contract.
    /// </summary>
    public abstract class CommunityItemViewModel : ContentViewModel
    {
        /// <summary>
        /// Groups before users, then by name, with the key breaking ties.
        /// </summary>
        public static readonly SortDescription[] DefaultSortDescriptions = new SortDescription[]
        {
            new SortDescription("IsGroup", ListSortDirection.Descending),
            new SortDescription("Name", ListSortDirection.Ascending),
            new SortDescription("Key", ListSortDirection.Ascending),
        };

        protected CommunityItemViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// A view of the items in the DefaultSortDescriptions order.
        /// </summary>
        public static ListCollectionView CreateSortedView(IList viewModels)
        {
            var view = new ListCollectionView(viewModels);
            foreach (var sortDescription in DefaultSortDescriptions)
                view.SortDescriptions.Add(sortDescription);
            return view;
        }

        public static CommunityItemViewModel Create(Dispatcher dispatcher, CommunityItem communityItem)
        {
            var group = communityItem as Group;
            if (group != null)
                return new GroupViewModel(dispatcher, group);
            return new UserViewModel(dispatcher, (User)communityItem);
        }

        /// <summary>
        /// <c>true</c> when this is the view model of the user or group.
        /// </summary>
        public bool Represents(CommunityItem communityItem)
        {
            return this.Key == communityItem.Key && this.IsGroup == (communityItem is Group);
        }

        /// <summary>
        /// Converts the view model back to its data contract (a User or a Group).
        /// </summary>
        public abstract CommunityItem ToDataContract();

        /// <summary>
        /// <c>true</c> for a group, <c>false</c> for a user.
        /// </summary>
        public abstract bool IsGroup { get; }

        private int key = -1;

        public virtual int Key
        {
            get { return this.key; }
            set { this.SetProperty(ref this.key, value, () => this.Key); }
        }

        private string name;

        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value, () => this.Name); }
        }

        private string description;

        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value, () => this.Description); }
        }

        /// <summary>
        /// Raises PropertyChanged for the property an expression such as () => this.Name names.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", "propertyExpression");
            this.OnPropertyChanged(member.Member.Name);
        }
    }
}
