/*
 * Wraps a RemindTiming data contract as an editable, selectable view-model. The constructor copies
 * the contract's fields in through Apply, each setter raises change notification, and
 * ToRemindTiming builds a new contract from the current values. Time and TimeType together feed
 * the read-only TimeInMinute and TimingString, which static helpers on RemindTiming work out again
 * on every read.
 */
namespace Weldefen.Coolendar2.ViewModels
{
	public class RemindTimingViewModel : ViewModel, ISelectableViewModel
	{
		private bool isInUse;

		private int time;

		private Weldefen.Coolendar2Api.DataContracts.RemindTimingTimeType timeType;

		private bool isSelected;

		public RemindTimingViewModel(Weldefen.Coolendar2Api.DataContracts.RemindTiming remindTiming)
		{
			this.Apply(remindTiming);
		}

		/// <summary>
		/// A null argument throws ArgumentNullException. The values are assigned through the
		/// property setters, so bindings get notified. Because the constructor calls this virtual
		/// method, an override runs before the derived constructor body.
		/// </summary>
		public virtual void Apply(Weldefen.Coolendar2Api.DataContracts.RemindTiming remindTiming)
		{
			if ((object)remindTiming == null)
			{
				throw new System.ArgumentNullException("remindTiming");
			}
			this.IsInUse = remindTiming.IsInUse;
			this.Time = remindTiming.Time;
			this.TimeType = remindTiming.TimeType;
		}

		/// <summary>
		/// Each call returns a new contract rather than the object given to Apply, and IsSelected
		/// is not part of it.
		/// </summary>
		public Weldefen.Coolendar2Api.DataContracts.RemindTiming ToRemindTiming()
		{
			return new Weldefen.Coolendar2Api.DataContracts.RemindTiming(true)
			{
				IsInUse = this.IsInUse, 
				Time = this.Time, 
				TimeType = this.TimeType
			};
		}

		public bool IsInUse
		{
			get
			{
				return this.isInUse;
			}
			set
			{
				this.SetProperty<bool>(ref this.isInUse, value, new string[]
				{
					"IsInUse"
				});
			}
		}

		public int Time
		{
			get
			{
				return this.time;
			}
			set
			{
				// Changing Time also notifies TimeInMinute and TimingString, because both getters
				// read Time and have no setters that could raise their own notices.
				this.SetProperty<int>(ref this.time, value, new string[]
				{
					"Time", 
					"TimeInMinute", 
					"TimingString"
				});
			}
		}

		public Weldefen.Coolendar2Api.DataContracts.RemindTimingTimeType TimeType
		{
			get
			{
				return this.timeType;
			}
			set
			{
				this.SetProperty<Weldefen.Coolendar2Api.DataContracts.RemindTimingTimeType>(ref this.timeType, value, new string[]
				{
					"TimeType", 
					"TimeInMinute", 
					"TimingString"
				});
			}
		}

		public int TimeInMinute
		{
			get
			{
				return Weldefen.Coolendar2Api.DataContracts.RemindTiming.GetTimeInMinute(this.TimeType, this.Time);
			}
		}

		public string TimingString
		{
			get
			{
				return Weldefen.Coolendar2Api.DataContracts.RemindTiming.ToString(this.TimeType, this.Time);
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.isSelected;
			}
			set
			{
				this.SetProperty<bool>(ref this.isSelected, value, new string[]
				{
					"IsSelected"
				});
			}
		}
	}
}
