/*
 * Sorts week-schedule items into row groups. Callers add one GroupName per row with AddGroupName,
 * in row order. Each entry gets Row equal to its position, and only the first one has IsFirst set.
 * GroupNameFromItem returns the entry whose Row matches the item's Row. GroupName also holds the
 * per-row OverflowCounts and raises OverflowCountsChanged when their contents change.
 */
namespace Weldefen.Coolendar2.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;

	public class WeekScheduleGroupDescription : GroupDescription
	{
		public WeekScheduleGroupDescription()
		{
		}

		public void AddGroupName(System.DateTime startDate)
		{
			// The initializer reads the collection before Add runs. The first call sees it empty
			// and gets Row 0 with IsFirst true; the third call gets Row 2 with IsFirst false.
			base.GroupNames.Add(new WeekScheduleGroupDescription.GroupName
			{
				IsFirst = !this.GroupNames.Any<object>(), 
				Row = this.GroupNames.Count<object>(), 
				StartDate = startDate
			});
		}

		public override object GroupNameFromItem(object item, int level, CultureInfo culture)
		{
			// The item must implement IWeekScheduleSchedulableItemViewModel and every group name
			// must be a GroupName, or the casts throw. If no row matches, the result is null.
			return this.GroupNames.FirstOrDefault((object p) => ((Weldefen.Coolendar2.ViewModels.WeekScheduleGroupDescription.GroupName)p).Row == ((IWeekScheduleSchedulableItemViewModel)item).Row);
		}

		public class GroupName
		{
			private System.EventHandler overflowCountsChanged;

			/// <summary>
			/// Starts as a shared empty array rather than null, so readers can enumerate it before
			/// anything is assigned.
			/// </summary>
			private System.Collections.Generic.IList<int> overflowCounts = Weldefen.CoolendarCommonApi.Collections.EmptyArray<int>.Value;

			public bool IsFirst
			{
				get;
				set;
			}

			public int Row
			{
				get;
				set;
			}

			public System.DateTime StartDate
			{
				get;
				set;
			}

			public System.Collections.Generic.IList<int> OverflowCounts
			{
				get
				{
					return this.overflowCounts;
				}
				set
				{
					// A new value is stored only if it differs from the old one in being null or
					// in its elements. Assigning a different list with the same numbers keeps the
					// old reference and raises no event.
					if ((this.overflowCounts == null && value != null) || (this.overflowCounts != null && value == null) || (this.overflowCounts != null && value != null && !System.Linq.Enumerable.SequenceEqual<int>(this.overflowCounts, value)))
					{
						this.overflowCounts = value;
						this.OnOverflowCountsChanged();
					}
				}
			}

			public event System.EventHandler OverflowCountsChanged
			{
				// Adding and removing a handler retry CompareExchange until no other thread has
				// replaced the delegate between the read and the write, so concurrent
				// subscriptions are not lost.
				add
				{
					System.EventHandler eventHandler = this.overflowCountsChanged;
					System.EventHandler eventHandler2;
					do
					{
						eventHandler2 = eventHandler;
						System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
						eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.overflowCountsChanged, value2, eventHandler2);
					}
					while (eventHandler != eventHandler2);
				}
				remove
				{
					System.EventHandler eventHandler = this.overflowCountsChanged;
					System.EventHandler eventHandler2;
					do
					{
						eventHandler2 = eventHandler;
						System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
						eventHandler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.overflowCountsChanged, value2, eventHandler2);
					}
					while (eventHandler != eventHandler2);
				}
			}

			protected virtual void OnOverflowCountsChanged()
			{
				// Copying the handler first means a subscriber removed after the null check cannot
				// cause a null invocation.
				System.EventHandler overflowCountsChanged = this.overflowCountsChanged;
				if (overflowCountsChanged != null)
				{
					overflowCountsChanged(this, System.EventArgs.Empty);
				}
			}
		}
	}
}
