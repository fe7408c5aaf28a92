/*
 * Holds the state behind a settings window with five pages: basic, remind, display, color and
 * public schedule. The constructor creates one child view model per page, keeps them in a list and
 * listens to their property changes, so this view model's IsSaving and IsDirty always reflect all
 * five pages together. ViewMode picks the visible page, and a change of page starts that page's
 * initial load unless a BeginInit/EndInit block is open. Loading is sent to the child of the
 * current page only, but saving runs through all five children in a fixed chain. OK, Apply and
 * Cancel commands build on that chain and on a close request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using System.Windows.Input;
using System.ComponentModel;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
	public class ConfigWindowViewModel : VersatileWindowViewModel, IDirtyableViewModel, ILoadInitializableViewModel, ISupportInitialize
	{
		/// <summary>
		/// Depth of open BeginInit calls. Nested calls stack: two BeginInit calls need two EndInit
		/// calls before initialization counts as over.
		/// </summary>
		private Int32 initializationCount;

		public ConfigWindowViewModel(Dispatcher dispatcher)
			: base(dispatcher)
		{
			// Reads each lazy page property, so all five children exist and are subscribed before
			// the constructor returns. Code that uses the list, such as CanApply, relies on that.
			this.InitializeConfigViewModels();
		}

		public void BeginInit()
		{
			this.initializationCount++;
		}

		public void EndInit()
		{
			this.initializationCount--;
		}

		public Boolean IsInInitialization
		{
			get
			{
				return (this.initializationCount > 0);
			}
		}

		/// <summary>
		/// For example, while any page is dirty the title becomes the resource title followed by "
		/// *".
		/// </summary>
		public override String WindowTitle
		{
			get
			{
				if (IsDirty)
				{
					return Resources.ConfigWindow_Title + " *";
				}
				else
				{
					return Resources.ConfigWindow_Title;
				}
			}
		}

		private ConfigWindowViewMode viewMode;

		public ConfigWindowViewMode ViewMode
		{
			get
			{
				return this.viewMode;
			}
			set
			{
				// Also raises change events for the five Is*ViewMode flags, so controls bound to
				// any of them update when the page changes. The load below runs only when
				// SetProperty reports a change, and is skipped inside a BeginInit/EndInit block.
				if (this.SetProperty(ref this.viewMode, (value), "ViewMode", "IsBasicConfigViewMode", "IsRemindViewMode", "IsDisplayViewMode", "IsColorViewMode", "IsPublicScheduleViewMode"))
				{
					if (!IsInInitialization)
					{
						this.InitializeLoadAsync();
					}
				}
			}
		}

		public Boolean IsBasicConfigViewMode
		{
			get
			{
				return (this.ViewMode == ConfigWindowViewMode.BasicConfig);
			}
			set
			{
				// True selects this page. False writes the current mode back, so clearing one flag
				// never leaves the window with no page selected. The other four flag setters below
				// work the same way.
				this.ViewMode = (value) ? ConfigWindowViewMode.BasicConfig : this.ViewMode;
			}
		}

		public Boolean IsRemindViewMode
		{
			get
			{
				return (this.ViewMode == ConfigWindowViewMode.Remind);
			}
			set
			{
				this.ViewMode = (value) ? ConfigWindowViewMode.Remind : this.ViewMode;
			}
		}

		public Boolean IsDisplayViewMode
		{
			get
			{
				return (this.ViewMode == ConfigWindowViewMode.Display);
			}
			set
			{
				this.ViewMode = (value) ? ConfigWindowViewMode.Display : this.ViewMode;
			}
		}

		public Boolean IsColorViewMode
		{
			get
			{
				return (this.ViewMode == ConfigWindowViewMode.Color);
			}
			set
			{
				this.ViewMode = (value) ? ConfigWindowViewMode.Color : this.ViewMode;
			}
		}

		public Boolean IsPublicScheduleViewMode
		{
			get
			{
				return (this.ViewMode == ConfigWindowViewMode.PublicSchedule);
			}
			set
			{
				this.ViewMode = (value) ? ConfigWindowViewMode.PublicSchedule : this.ViewMode;
			}
		}

		private Boolean isSaving;

		public Boolean IsSaving
		{
			get
			{
				return this.isSaving;
			}
			set
			{
				this.SetProperty(ref this.isSaving, value, "IsSaving");
			}
		}

		private Boolean isDirty;

		public Boolean IsDirty
		{
			get
			{
				return this.isDirty;
			}
			set
			{
				// Also raises a WindowTitle change, because the title shows an asterisk that
				// depends on this flag.
				this.SetProperty(ref this.isDirty, value, "IsDirty", "WindowTitle");
			}
		}

		private BasicConfigViewModel basicConfigViewModel;

		public BasicConfigViewModel BasicConfigViewModel
		{
			get
			{
				if (this.basicConfigViewModel == null)
				{
					// Children share this view model's dispatcher. Each is created once and
					// subscribed once, on first read.
					this.basicConfigViewModel = new BasicConfigViewModel(this.Dispatcher);
					this.basicConfigViewModel.PropertyChanged += ConfigViewModel_PropertyChanged;
				}
				return this.basicConfigViewModel;
			}
		}

		private RemindConfigViewModel remindConfigViewModel;

		public RemindConfigViewModel RemindConfigViewModel
		{
			get
			{
				if (this.remindConfigViewModel == null)
				{
					this.remindConfigViewModel = new RemindConfigViewModel(this.Dispatcher);
					this.remindConfigViewModel.PropertyChanged += ConfigViewModel_PropertyChanged;
				}
				return this.remindConfigViewModel;
			}
		}

		private DisplayConfigViewModel displayConfigViewModel;

		public DisplayConfigViewModel DisplayConfigViewModel
		{
			get
			{
				if (this.displayConfigViewModel == null)
				{
					this.displayConfigViewModel = new DisplayConfigViewModel(this.Dispatcher);
					this.displayConfigViewModel.PropertyChanged += ConfigViewModel_PropertyChanged;
				}
				return this.displayConfigViewModel;
			}
		}

		private ColorConfigViewModel colorConfigViewModel;

		public ColorConfigViewModel ColorConfigViewModel
		{
			get
			{
				if (this.colorConfigViewModel == null)
				{
					this.colorConfigViewModel = new ColorConfigViewModel(this.Dispatcher);
					this.colorConfigViewModel.PropertyChanged += ConfigViewModel_PropertyChanged;
				}
				return this.colorConfigViewModel;
			}
		}

		private PublicScheduleConfigViewModel publicScheduleConfigViewModel;

		public PublicScheduleConfigViewModel PublicScheduleConfigViewModel
		{
			get
			{
				if (this.publicScheduleConfigViewModel == null)
				{
					this.publicScheduleConfigViewModel = new PublicScheduleConfigViewModel(this.Dispatcher);
					this.publicScheduleConfigViewModel.PropertyChanged += ConfigViewModel_PropertyChanged;
				}
				return this.publicScheduleConfigViewModel;
			}
		}

		private IList<IConfigViewModel> configViewModels;

		private void InitializeConfigViewModels()
		{
			this.configViewModels = new List<IConfigViewModel>();
				this.configViewModels.Add(this.BasicConfigViewModel);
				this.configViewModels.Add(this.RemindConfigViewModel);
				this.configViewModels.Add(this.DisplayConfigViewModel);
				this.configViewModels.Add(this.ColorConfigViewModel);
				this.configViewModels.Add(this.PublicScheduleConfigViewModel);
		}

		/// <summary>
		/// Rebuilds a flag from all five children rather than copying the sender's value. For
		/// example, if one page finishes saving while another is still saving, IsSaving stays true.
		/// </summary>
		private void ConfigViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSaving")
			{
				this.IsSaving = this.configViewModels.Any(p => p.IsSaving);
			}
			if (e.PropertyName == "IsDirty")
			{
				this.IsDirty = this.configViewModels.Any(p => p.IsDirty);
			}
		}

		private DelegateCommand viewBasicConfigCommand;

		public ICommand ViewBasicConfigCommand
		{
			get
			{
				if (this.viewBasicConfigCommand == null)
				{
					// Each page command runs ChangeViewMode, and its can-execute check goes
					// through CanChangeViewMode for its target page.
					this.viewBasicConfigCommand = new DelegateCommand(
						() => ChangeViewMode(ConfigWindowViewMode.BasicConfig),
						() => CanChangeViewMode(ConfigWindowViewMode.BasicConfig));
				}
				return this.viewBasicConfigCommand;
			}
		}

		private DelegateCommand viewRemindCommand;

		public ICommand ViewRemindCommand
		{
			get
			{
				if (this.viewRemindCommand == null)
				{
					this.viewRemindCommand = new DelegateCommand(
						() => ChangeViewMode(ConfigWindowViewMode.Remind),
						() => CanChangeViewMode(ConfigWindowViewMode.Remind));
				}
				return this.viewRemindCommand;
			}
		}

		private DelegateCommand viewDisplayCommand;

		public ICommand ViewDisplayCommand
		{
			get
			{
				if (this.viewDisplayCommand == null)
				{
					this.viewDisplayCommand = new DelegateCommand(
						() => ChangeViewMode(ConfigWindowViewMode.Display),
						() => CanChangeViewMode(ConfigWindowViewMode.Display));
				}
				return this.viewDisplayCommand;
			}
		}

		private DelegateCommand viewColorCommand;

		public ICommand ViewColorCommand
		{
			get
			{
				if (this.viewColorCommand == null)
				{
					this.viewColorCommand = new DelegateCommand(
						() => ChangeViewMode(ConfigWindowViewMode.Color),
						() => CanChangeViewMode(ConfigWindowViewMode.Color));
				}
				return this.viewColorCommand;
			}
		}

		private DelegateCommand viewPublicScheduleCommand;

		public ICommand ViewPublicScheduleCommand
		{
			get
			{
				if (this.viewPublicScheduleCommand == null)
				{
					this.viewPublicScheduleCommand = new DelegateCommand(
						() => ChangeViewMode(ConfigWindowViewMode.PublicSchedule),
						() => CanChangeViewMode(ConfigWindowViewMode.PublicSchedule));
				}
				return this.viewPublicScheduleCommand;
			}
		}

		private DelegateCommand okCommand;

		public ICommand OkCommand
		{
			get
			{
				if (this.okCommand == null)
				{
					this.okCommand = new DelegateCommand(OkAsync, CanOk);
				}
				return this.okCommand;
			}
		}
		
		private DelegateCommand cancelCommand;

		public ICommand CancelCommand
		{
			get
			{
				if (this.cancelCommand == null)
				{
					this.cancelCommand = new DelegateCommand(Cancel, CanCancel);
				}
				return this.cancelCommand;
			}
		}

		private DelegateCommand applyCommand;

		public ICommand ApplyCommand
		{
			get
			{
				if (this.applyCommand == null)
				{
					this.applyCommand = new DelegateCommand(ApplyAsync, CanApply);
				}
				return this.applyCommand;
			}
		}

		public Boolean CanLoadAsync(Boolean forceRefresh = false)
		{
			// Loading is refused when there is no identity, when the engine is not connected, or
			// while this view model is busy.
			if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected || this.IsInProgress)
			{
				return false;
			}
			// The rest of the decision is left to the child of the current page, and forceRefresh
			// is passed through to it. A mode that is not one of the five throws here, so
			// LoadAsync and InitializeLoadAsync never reach their switch with an unknown mode.
			switch (this.ViewMode)
			{
				case ConfigWindowViewMode.BasicConfig:
					return this.BasicConfigViewModel.CanLoadAsync(forceRefresh);
				case ConfigWindowViewMode.Remind:
					return this.RemindConfigViewModel.CanLoadAsync(forceRefresh);
				case ConfigWindowViewMode.Display:
					return this.DisplayConfigViewModel.CanLoadAsync(forceRefresh);
				case ConfigWindowViewMode.Color:
					return this.ColorConfigViewModel.CanLoadAsync(forceRefresh);
				case ConfigWindowViewMode.PublicSchedule:
					return this.PublicScheduleConfigViewModel.CanLoadAsync(forceRefresh);
				default:
					throw new InvalidOperationException(String.Format("The ViewModel '{0}' is not known.", this.ViewMode));
			}
		}

		public void LoadAsync(Boolean forceRefresh = false)
		{
			if (!CanLoadAsync(forceRefresh))
			{
				return;
			}
			// Shows the progress state only for as long as the child's LoadAsync call takes, and
			// then sets it back to Normal.
			this.ContentViewState = ContentViewState.Progress;
			switch (this.ViewMode)
			{
				case ConfigWindowViewMode.BasicConfig:
					this.BasicConfigViewModel.LoadAsync(forceRefresh: forceRefresh);
					break;
				case ConfigWindowViewMode.Remind:
					this.RemindConfigViewModel.LoadAsync(forceRefresh: forceRefresh);
					break;
				case ConfigWindowViewMode.Display:
					this.DisplayConfigViewModel.LoadAsync(forceRefresh: forceRefresh);
					break;
				case ConfigWindowViewMode.Color:
					this.ColorConfigViewModel.LoadAsync(forceRefresh: forceRefresh);
					break;
				case ConfigWindowViewMode.PublicSchedule:
					this.PublicScheduleConfigViewModel.LoadAsync(forceRefresh: forceRefresh);
					break;
			}
			this.ContentViewState = ContentViewState.Normal;
		}

		/// <summary>
		/// Same pattern as LoadAsync, but calls the child's InitializeLoadAsync with a default
		/// refresh setting. The ViewMode setter calls this.
		/// </summary>
		public void InitializeLoadAsync()
		{
			if (!CanLoadAsync())
			{
				return;
			}
			this.ContentViewState = ContentViewState.Progress;
			switch (this.ViewMode)
			{
				case ConfigWindowViewMode.BasicConfig:
					this.BasicConfigViewModel.InitializeLoadAsync();
					break;
				case ConfigWindowViewMode.Remind:
					this.RemindConfigViewModel.InitializeLoadAsync();
					break;
				case ConfigWindowViewMode.Display:
					this.DisplayConfigViewModel.InitializeLoadAsync();
					break;
				case ConfigWindowViewMode.Color:
					this.ColorConfigViewModel.InitializeLoadAsync();
					break;
				case ConfigWindowViewMode.PublicSchedule:
					this.PublicScheduleConfigViewModel.InitializeLoadAsync();
					break;
			}
			this.ContentViewState = ContentViewState.Normal;
		}

		public Boolean CanOk()
		{
			// True when nothing is being saved or when any page can save. OkAsync handles both
			// cases.
			return CanCancel() || CanApply();
		}

		/// <summary>
		/// Saves the pages in order: basic, remind, display, color, then public schedule. Each save
		/// starts only after the previous callback reports success, and it is queued on the
		/// dispatcher at Loaded priority. If a save fails, the chain stops there. For example, if
		/// the display save fails, color and public schedule are not saved and successCallback is
		/// not called.
		/// </summary>
		private void SaveAll(Action successCallback = null)
		{
			this.BasicConfigViewModel.SaveAsync(e1 =>
			{
				if (!e1.IsSuccess)
				{
					return;
				}
				BeginInvoke(new Action(() =>
				{
					this.RemindConfigViewModel.SaveAsync(e2 =>
					{
						if (!e2.IsSuccess)
						{
							return;
						}
						BeginInvoke(new Action(() =>
						{
							this.DisplayConfigViewModel.SaveAsync(e3 =>
							{
								if (!e3.IsSuccess)
								{
									return;
								}
								BeginInvoke(new Action(() =>
								{
									this.ColorConfigViewModel.SaveAsync(e4 =>
									{
										if (!e4.IsSuccess)
										{
											return;
										}
										BeginInvoke(new Action(() =>
										{
											this.PublicScheduleConfigViewModel.SaveAsync(e5 =>
											{
												if (!e5.IsSuccess)
												{
													return;
												}
												// This point is reached only after all five saves
												// have succeeded.
												if (successCallback != null)
												{
													successCallback();
												}
											});
										}), DispatcherPriority.Loaded);
									});
								}), DispatcherPriority.Loaded);
							});
						}), DispatcherPriority.Loaded);
					});
				}), DispatcherPriority.Loaded);
			});
		}

		/// <summary>
		/// A clean window closes at once. A dirty one closes only after the whole save chain
		/// succeeds, through a close queued on the dispatcher. If any save fails, the window stays
		/// open.
		/// </summary>
		public void OkAsync()
		{
			if (!IsDirty)
			{
				OnCloseRequested();
			}
			else
			{
				SaveAll(() =>
				{
					BeginInvoke(new Action(() =>
					{
						OnCloseRequested();
					}), DispatcherPriority.Loaded);
				});
			}
		}

		public Boolean CanApply()
		{
			// Enabled when at least one page reports that it can save.
			return this.configViewModels.Any(p => p.CanSave());
		}

		public void ApplyAsync()
		{
			if (!CanApply())
			{
				return;
			}
			// Saves without a callback, so the window stays open afterwards.
			SaveAll();
		}
		
		public Boolean CanCancel()
		{
			// Cancel is blocked while any page is saving, so the window cannot close in the middle
			// of the save chain.
			return (this.IsSaving == false);
		}

		public void Cancel()
		{
			if (!CanCancel())
			{
				return;
			}
			// Closes without saving, so unsaved edits on every page are dropped.
			OnCloseRequested();
		}

		public Boolean CanChangeViewMode(ConfigWindowViewMode viewMode)
		{
			// The requested page is not checked. The result is true only when every one of the
			// five children reports that it can load.
			return this.configViewModels.All(p => p.CanLoadAsync());
		}

		public void ChangeViewMode(ConfigWindowViewMode viewMode)
		{
			if (!CanChangeViewMode(viewMode))
			{
				return;
			}
			// Goes through the ViewMode setter, so the new page's initial load starts unless
			// initialization is open.
			this.ViewMode = viewMode;
		}
	}
}
