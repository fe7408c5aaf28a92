/*
 * Orders items in a collection view. If both items implement IListScheduleItemViewModel they are
 * first ordered by Date. On a date tie, or when the interface is missing, both items are cast to
 * SchedulableItemViewModel and ranked by the holiday, anniversary and all-day flags, then by item
 * type, then by keys that depend on the type: start and end dates, names, type or key. Most
 * branches return 1 or -1. A direct 0 is returned only for two topics that match on every compared
 * field.
 */
namespace Weldefen.Coolendar2.ViewModels
{
	using System;
	using System.Collections;

	public class SchedulableItemCollectionViewSorter : System.Collections.IComparer
	{
		public int Compare(object x, object y)
		{
			// The date step needs both items to implement the interface. If only one does, the
			// step is skipped. A tie on Date falls through to the comparison below.
			if (x is IListScheduleItemViewModel && y is IListScheduleItemViewModel)
			{
				Weldefen.Coolendar2.ViewModels.IListScheduleItemViewModel listScheduleItemViewModel = (Weldefen.Coolendar2.ViewModels.IListScheduleItemViewModel)x;
				Weldefen.Coolendar2.ViewModels.IListScheduleItemViewModel listScheduleItemViewModel2 = (Weldefen.Coolendar2.ViewModels.IListScheduleItemViewModel)y;
				if (listScheduleItemViewModel.Date != listScheduleItemViewModel2.Date)
				{
					if (listScheduleItemViewModel.Date >= listScheduleItemViewModel2.Date)
					{
						return 1;
					}
					return -1;
				}
			}
			// Both arguments must be SchedulableItemViewModel instances, or these casts throw
			// InvalidCastException.
			Weldefen.Coolendar2.ViewModels.SchedulableItemViewModel schedulableItemViewModel = (Weldefen.Coolendar2.ViewModels.SchedulableItemViewModel)x;
			Weldefen.Coolendar2.ViewModels.SchedulableItemViewModel schedulableItemViewModel2 = (Weldefen.Coolendar2.ViewModels.SchedulableItemViewModel)y;
			// Each flag check puts the item that has the flag first. For example, if x is a
			// holiday and y is not, the result is -1 and x sorts before y. Holiday outranks
			// anniversary, and anniversary outranks all-day.
			if (schedulableItemViewModel.DisplayedIsHoliday != schedulableItemViewModel2.DisplayedIsHoliday)
			{
				if (!schedulableItemViewModel.DisplayedIsHoliday)
				{
					return 1;
				}
				return -1;
			}
			else if (schedulableItemViewModel.DisplayedIsAnniversary != schedulableItemViewModel2.DisplayedIsAnniversary)
			{
				if (!schedulableItemViewModel.DisplayedIsAnniversary)
				{
					return 1;
				}
				return -1;
			}
			else if (schedulableItemViewModel.DisplayedIsAllDay != schedulableItemViewModel2.DisplayedIsAllDay)
			{
				if (!schedulableItemViewModel.DisplayedIsAllDay)
				{
					return 1;
				}
				return -1;
			}
			else if (schedulableItemViewModel.SchedulableItemType != schedulableItemViewModel2.SchedulableItemType)
			{
				if (schedulableItemViewModel.IsTask || schedulableItemViewModel2.IsTask)
				{
					if (!schedulableItemViewModel.IsTask)
					{
						return -1;
					}
					return 1;
				}
				else
				{
					// Neither item is a task. The earlier displayed start comes first, then the
					// end date decides, then a public schedule goes before anything else, then a
					// schedule goes before the remaining types.
					if (schedulableItemViewModel.DisplayedStartDate != schedulableItemViewModel2.DisplayedStartDate)
					{
						if (schedulableItemViewModel.DisplayedStartDate >= schedulableItemViewModel2.DisplayedStartDate)
						{
							return 1;
						}
						return -1;
					}
					else if (schedulableItemViewModel.DisplayedEndDate != schedulableItemViewModel2.DisplayedEndDate)
					{
						// Both items have the same DisplayedIsAllDay here, because a difference
						// returned earlier. For all-day items the later end sorts first: two
						// all-day items starting the same day and ending on the 3rd and the 5th
						// give -1 for the one ending on the 5th. Timed items put the earlier end
						// first.
						if (schedulableItemViewModel.DisplayedIsAllDay)
						{
							if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
							{
								return -1;
							}
							return 1;
						}
						else if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
						{
							return 1;
						}
						else
						{
							return -1;
						}
					}
					else if (schedulableItemViewModel.IsPublicSchedule)
					{
						return -1;
					}
					else if (schedulableItemViewModel2.IsPublicSchedule)
					{
						return 1;
					}
					else
					{
						if (!schedulableItemViewModel.IsSchedule)
						{
							return 1;
						}
						return -1;
					}
				}
			}
			else
			{
				// Items of the same type. Schedules, public schedules and topics all compare
				// start, then end, using the same all-day rule, and then apply their own
				// tie-breaker.
				if (schedulableItemViewModel.IsSchedule)
				{
					Weldefen.Coolendar2.ViewModels.ScheduleViewModel scheduleViewModel = (Weldefen.Coolendar2.ViewModels.ScheduleViewModel)schedulableItemViewModel;
					Weldefen.Coolendar2.ViewModels.ScheduleViewModel scheduleViewModel2 = (Weldefen.Coolendar2.ViewModels.ScheduleViewModel)schedulableItemViewModel2;
					if (schedulableItemViewModel.DisplayedStartDate != schedulableItemViewModel2.DisplayedStartDate)
					{
						if (schedulableItemViewModel.DisplayedStartDate >= schedulableItemViewModel2.DisplayedStartDate)
						{
							return 1;
						}
						return -1;
					}
					else
					{
						if (schedulableItemViewModel.DisplayedEndDate != schedulableItemViewModel2.DisplayedEndDate)
						{
							if (schedulableItemViewModel.DisplayedIsAllDay)
							{
								if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
								{
									return -1;
								}
								return 1;
							}
							else if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
							{
								return 1;
							}
							else
							{
								return -1;
							}
						}
						else if (scheduleViewModel.Key >= scheduleViewModel2.Key)
						{
							return 1;
						}
						else
						{
							return -1;
						}
					}
				}
				else if (schedulableItemViewModel.IsPublicSchedule)
				{
					Weldefen.Coolendar2.ViewModels.PublicScheduleViewModel publicScheduleViewModel = (Weldefen.Coolendar2.ViewModels.PublicScheduleViewModel)schedulableItemViewModel;
					Weldefen.Coolendar2.ViewModels.PublicScheduleViewModel publicScheduleViewModel2 = (Weldefen.Coolendar2.ViewModels.PublicScheduleViewModel)schedulableItemViewModel2;
					if (schedulableItemViewModel.DisplayedStartDate != schedulableItemViewModel2.DisplayedStartDate)
					{
						if (schedulableItemViewModel.DisplayedStartDate >= schedulableItemViewModel2.DisplayedStartDate)
						{
							return 1;
						}
						return -1;
					}
					else
					{
						if (schedulableItemViewModel.DisplayedEndDate != schedulableItemViewModel2.DisplayedEndDate)
						{
							if (schedulableItemViewModel.DisplayedIsAllDay)
							{
								if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
								{
									return -1;
								}
								return 1;
							}
							else if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
							{
								return 1;
							}
							else
							{
								return -1;
							}
						}
						else if (publicScheduleViewModel.Name != publicScheduleViewModel2.Name)
						{
							return string.Compare(publicScheduleViewModel.Name, publicScheduleViewModel2.Name);
						}
						else if (publicScheduleViewModel.Description != publicScheduleViewModel2.Description)
						{
							return string.Compare(publicScheduleViewModel.Description, publicScheduleViewModel2.Description);
						}
						else if (publicScheduleViewModel.Key >= publicScheduleViewModel2.Key)
						{
							return 1;
						}
						else
						{
							return -1;
						}
					}
				}
				else if (schedulableItemViewModel.IsTopic)
				{
					Weldefen.Coolendar2.ViewModels.TopicViewModel topicViewModel = (Weldefen.Coolendar2.ViewModels.TopicViewModel)schedulableItemViewModel;
					Weldefen.Coolendar2.ViewModels.TopicViewModel topicViewModel2 = (Weldefen.Coolendar2.ViewModels.TopicViewModel)schedulableItemViewModel2;
					if (schedulableItemViewModel.DisplayedStartDate != schedulableItemViewModel2.DisplayedStartDate)
					{
						if (schedulableItemViewModel.DisplayedStartDate >= schedulableItemViewModel2.DisplayedStartDate)
						{
							return 1;
						}
						return -1;
					}
					else
					{
						if (schedulableItemViewModel.DisplayedEndDate != schedulableItemViewModel2.DisplayedEndDate)
						{
							if (schedulableItemViewModel.DisplayedIsAllDay)
							{
								if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
								{
									return -1;
								}
								return 1;
							}
							else if (schedulableItemViewModel.DisplayedEndDate >= schedulableItemViewModel2.DisplayedEndDate)
							{
								return 1;
							}
							else
							{
								return -1;
							}
						}
						else if (topicViewModel.Type != topicViewModel2.Type)
						{
							if (topicViewModel.Type >= topicViewModel2.Type)
							{
								return 1;
							}
							return -1;
						}
						else
						{
							if (topicViewModel.Name != topicViewModel2.Name)
							{
								return string.Compare(topicViewModel.Name, topicViewModel2.Name);
							}
							if (topicViewModel.Description != topicViewModel2.Description)
							{
								return string.Compare(topicViewModel.Description, topicViewModel2.Description);
							}
							return 0;
						}
					}
				}
				else
				{
					// Any other pair of the same type must be tasks, which are ordered by Key
					// alone with no date step. Any other type throws a plain Exception that names
					// its runtime type.
					if (!schedulableItemViewModel.IsTask)
					{
						throw new System.Exception(string.Format("The type '{0}' is not known. Comparing failed...", schedulableItemViewModel.GetType()));
					}
					if (((Weldefen.Coolendar2.ViewModels.TaskViewModel)schedulableItemViewModel).Key >= ((Weldefen.Coolendar2.ViewModels.TaskViewModel)schedulableItemViewModel2).Key)
					{
						return 1;
					}
					return -1;
				}
			}
		}
	}
}
