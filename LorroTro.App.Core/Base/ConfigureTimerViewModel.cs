using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.Api.Entities;
using LorroTro.Api.Schema;

namespace LorroTro.App.Core.Base
{
	/// <summary>
	///   Provides an MVVM based class view model for configuring timers.
	/// </summary>
	public class ConfigureTimerViewModel : BaseViewModel
	{
		/// <summary>
		///   Represents the currently selected value for the action spinner.
		/// </summary>
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		private SpinnerModel _selectedAction;

		/// <summary>
		///   Represents the submit button text.
		/// </summary>
		private string _submitButtonText = string.Empty;

		/// <summary>
		///   Represents the selected time of the day.
		/// </summary>
		[SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
		private TimeSpan _time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, 0);

		/// <summary>
		///   Represents the timer to use if not new.
		/// </summary>
		private TimerEntity _timer;

		/// <summary>
		///   Initializes the command triggered per button tap.
		/// </summary>
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[NotNull]
		public IMvxCommand SubmitButtonClickCommand { get; private set; }

		/// <summary>
		///   Represents the hint to display if choosing an action.
		/// </summary>
		[NotNull]
		public string ActionHint => Resources.HintChooseAction;

		/// <summary>
		///   Gets or sets the dialogue message displayed to the user when the view is sending to the server.
		/// </summary>
		[NotNull]
		public string LoadingMessage { get; set; }

		/// <summary>
		///   Represents the hint to display if choosing reoccurring days.
		/// </summary>
		[NotNull]
		public string RepeatHint => Resources.HintSelectRepeatDays;

		/// <summary>
		///   Initializes the Friday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatFriday { get; private set; }

		/// <summary>
		///   Initializes the Monday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatMonday { get; private set; }

		/// <summary>
		///   Initializes the Saturday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatSaturday { get; private set; }

		/// <summary>
		///   Initializes the Sunday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatSunday { get; private set; }

		/// <summary>
		///   Initializes the Tuesday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatTuesday { get; private set; }

		/// <summary>
		///   Initializes the Thursday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatThursday { get; private set; }

		/// <summary>
		///   Initializes the Wednesday toggle button model.
		/// </summary>
		[NotNull]
		public ToggleButtonModel RepeatWednesday { get; private set; }

		/// <summary>
		///   Gets or sets the currently selected data type of the action spinner.
		/// </summary>
		[NotNull]
		public SpinnerModel SelectedAction
		{
			get { return _selectedAction; }

			set
			{
				_selectedAction = value;

				// update ui
				RaisePropertyChanged(() => SelectedAction);
			}
		}

		/// <summary>
		///   Represents the hint to display if choosing and actionable target.
		/// </summary>
		[NotNull]
		public string ServicesHint => Resources.HintChooseTarget;

		/// <summary>
		///   Gets or sets the submit button caption.
		/// </summary>
		[NotNull]
		public string SubmitButtonText
		{
			get { return _submitButtonText; }

			set
			{
				// Null is stored as an empty string, so the Equals check and the bound caption
				// never see null.
				value = value ?? string.Empty;

				// already set ?
				if (_submitButtonText.Equals(value))
				{
					return;
				}

				_submitButtonText = value;

				// update ui
				RaisePropertyChanged(() => SubmitButtonText);
			}
		}

		/// <summary>
		///   Gets or sets the selected time of the day.
		/// </summary>
		public TimeSpan Time
		{
			get { return _time; }

			set
			{
				// already set?
				if (_time == value)
				{
					return;
				}

				_time = value;

				// update ui
				RaisePropertyChanged(() => Time);
			}
		}

		/// <summary>
		///   Gets or sets the timer to use if not new.
		/// </summary>
		[CanBeNull]
		public TimerEntity Timer
		{
			get { return _timer; }

			set
			{
				// A null value is ignored and the previous timer and view state stay, so a missing
				// navigation timer leaves the defaults in place.
				if (value == null) return;

				_timer = value;

				// update view to given values
				AdjustViewForTimer();
			}
		}

		/// <summary>
		///   Gets the action of the currently selected timer action.
		/// </summary>
		public bool TimerAction
		{
			// The cast expects Data to be a bool. Prepare only ever fills Actions with true and
			// false entries.
			get { return (bool) SelectedAction.Data; }
		}

		/// <summary>
		///   Represents the hint to display if choosing an action trigger time.
		/// </summary>
		[NotNull]
		public string TriggerTimeHint => Resources.HintTriggerTime;

		/// <summary>
		///   Initializes if the 12-hour or the 24-hour view should be used at the time view.
		/// </summary>
		public bool UseTwentyFourHourView
		{
			get { return ActiveUser.Settings.UseTwentyFourHourView; }
		}

		/// <summary>
		/// Only the 24-hour setting is relayed, so the time picker can switch format while the
		/// screen is open.
		/// </summary>
		private void Settings_PropertyChanged([CanBeNull] object sender, [NotNull] PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(UseTwentyFourHourView):
					RaisePropertyChanged(() => UseTwentyFourHourView);
					break;
			}
		}

		/// <summary>
		///   Forwards the current input, calls the submit callback and updates view according to the result.
		/// </summary>
		[SuppressMessage("ReSharper", "CatchAllClause")]
		[SuppressMessage("ReSharper", "AsyncVoidMethod"), NotNull]
		private async void SubmitButton_Click()
		{
			// show modal loading dialogue
			MessagingService.ShowLoading(LoadingMessage);

			// submit and record result
			bool result = await RunTaskAsync(SubmitRequestAsync).ConfigureAwait(false);

			// hide modal loading dialogue
			MessagingService.HideLoading();

			// close window indicating a successful operation
			if (result)
			{
				// The screen closes only when the submit task reported success. Otherwise it stays
				// open with the user's input.
				await NavigationService.Close(this).ConfigureAwait(false);
			}
		}

		/// <summary>
		///   Adds the required event handlers.
		/// </summary>
		public override void AddEventHandlers()
		{
			base.AddEventHandlers();

			// This subscription on the shared user settings is paired with the removal in
			// RemoveEventHandlers, and both must be kept together.
			ActiveUser.Settings.PropertyChanged += Settings_PropertyChanged;
		}

		/// <summary>
		///   Applies the given timer data to the view and coordinates the UI.
		/// </summary>
		public virtual void AdjustViewForTimer()
		{
			// Only the local hour and minute of the stored (UTC) timer are used, and seconds are
			// reset to zero.
			var local = Timer.DateTime.ToLocalTime();
			Time = new TimeSpan(local.Hour, local.Minute, 0);

			// set action and repetitions
			SelectedAction = Actions.FirstOrDefault(a => a.Data is bool b && b == Timer.Action);
			// Each toggle mirrors one flag of Repeats, so a combined value like Monday|Friday
			// switches on exactly those two buttons.
			RepeatMonday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Monday);
			RepeatTuesday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Tuesday);
			RepeatWednesday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Wednesday);
			RepeatThursday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Thursday);
			RepeatFriday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Friday);
			RepeatSaturday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Saturday);
			RepeatSunday.ToggleState = Timer.Repeats.HasFlag(TimerRepetition.Sunday);
		}

		/// <summary>
		///   Returns a new <see cref="DateTime" /> instance representing the next timer occurrence depending on given timer
		///   repetitions.
		/// </summary>
		/// <returns></returns>
		public DateTime GetTimerDateTime(TimerRepetition timerRepetition)
		{
			// get time of day local
			var timeOfDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Time.Hours, Time.Minutes, 0);

			// no explicit repetition?
			if (timerRepetition == TimerRepetition.None)
			{
				// time already over?
				if (timeOfDay <= DateTime.Now)
				{
					// A one-shot timer whose time is now or already past moves to tomorrow. For
					// example, at 14:30 a choice of 09:00 gives tomorrow 09:00, while 15:00 stays
					// today.
					timeOfDay = timeOfDay.AddDays(1);
				}

				// The time is built as local wall-clock time and sent as UTC.
				return timeOfDay.ToUniversalTime();
			}

			// time already over? aggregate it to next week at most
			if (timeOfDay > DateTime.Now && timerRepetition.HasFlag(TimerRepetitionForDayOfWeek(DateTime.Now.DayOfWeek)))
			{
				// When today is one of the repeat days and the chosen time is still to come, today's
				// date is returned at the chosen time.
				return timeOfDay.ToUniversalTime();
			}

			// Checks the next seven days in order and takes the first one whose weekday is set. For
			// example, on a Wednesday with only Friday set, i is 2, giving Friday at the chosen
			// time; with only Wednesday set and the time past, i is 7, giving next Wednesday.
			for (int i = 1; i <= 7; i++)
			{
				// select first upcoming day of week, and add the missing timespan until given week day occurs
				if (timerRepetition.HasFlag(TimerRepetitionForDayOfWeek(DateTime.Now.AddDays(i).DayOfWeek)))
				{
					timeOfDay = timeOfDay.AddDays(i);
					break;
				}
			}

			// If no weekday matched, the date stays today.
			return timeOfDay.ToUniversalTime();
		}

		/// <summary>
		///   Returns a new <see cref="TimerRepetition" /> instance representing actual user repeat preferences.
		/// </summary>
		/// <returns></returns>
		[SuppressMessage("ReSharper", "ArrangeMethodOrOperatorBody"), NotNull]
		public TimerRepetition GetTimerRepetition()
		{
			var repetitions = TimerRepetition.None;
			bool selected = false;

			foreach (var model in RepeatDays)
			{
				// Only buttons that are switched on add a weekday flag. With none on, the result
				// stays None, which GetTimerDateTime treats as a one-shot timer.
				if (!model.ToggleState) continue;
				{
					selected = true;

					// append toggled models
					if (ReferenceEquals(model, RepeatMonday))
					{
						repetitions |= TimerRepetition.Monday;
					}

					if (ReferenceEquals(model, RepeatTuesday))
					{
						repetitions |= TimerRepetition.Tuesday;
					}

					if (ReferenceEquals(model, RepeatWednesday))
					{
						repetitions |= TimerRepetition.Wednesday;
					}

					if (ReferenceEquals(model, RepeatThursday))
					{
						repetitions |= TimerRepetition.Thursday;
					}

					if (ReferenceEquals(model, RepeatFriday))
					{
						repetitions |= TimerRepetition.Friday;
					}

					if (ReferenceEquals(model, RepeatSaturday))
					{
						repetitions |= TimerRepetition.Saturday;
					}

					if (ReferenceEquals(model, RepeatSunday))
					{
						repetitions |= TimerRepetition.Sunday;
					}
				}
			}

			// use only explicit repetition if user not selected any
			if (!selected)
			{
				repetitions |= TimerRepetition.None;
			}

			return repetitions;
		}

		/// <summary>
		///   Removes the event handlers again.
		/// </summary>
		public override void RemoveEventHandlers()
		{
			base.RemoveEventHandlers();

			// This undoes the subscription made in AddEventHandlers.
			ActiveUser.Settings.PropertyChanged -= Settings_PropertyChanged;
		}

		/// <summary>
		///   Defines an asynchronous callback being called as soon as the user finished and submits.
		/// </summary>
		[SuppressMessage("ReSharper", "ConvertToAsyncMethod"), NotNull, ItemNotNull]
		public virtual Task<TimerEntity> SubmitRequestAsync()
		{
			// The base version sends nothing, and derived view models override it to send the
			// timer.
			return Task.FromResult<TimerEntity>(null);
		}

		/// <summary>
		///   Invoked after the constructor.
		/// </summary>
		public override void Prepare()
		{
			base.Prepare();

			// init command
			SubmitButtonClickCommand = new MvxCommand(SubmitButton_Click);

			// init action spinner
			_selectedAction = new SpinnerModel {Data = true, Text = Resources.ActionSwitchOn};
			// Switch on is added first and preselected, so a new timer defaults to switching on.
			Actions.Add(_selectedAction);
			Actions.Add(new SpinnerModel {Data = false, Text = Resources.ActionSwitchOff});

			// init repeats
			string monday = Resources.TitleMondayAbbreviated.Remove(1, 2);
			// Remove(1, 2) drops characters 1 and 2, so a three-letter title like "Mon" becomes
			// "M". Any title shorter than three characters throws.
			string tuesday = Resources.TitleTuesdayAbbreviated.Remove(1, 2);
			string wednesday = Resources.TitleWednesdayAbbreviated.Remove(1, 2);
			string thursday = Resources.TitleThursdayAbbreviated.Remove(1, 2);
			string friday = Resources.TitleFridayAbbreviated.Remove(1, 2);
			string saturday = Resources.TitleSaturdayAbbreviated.Remove(1, 2);
			string sunday = Resources.TitleSundayAbbreviated.Remove(1, 2);

			RepeatMonday = new ToggleButtonModel {TextOff = monday, TextOn = monday, TextNormal = monday};
			RepeatTuesday = new ToggleButtonModel {TextOff = tuesday, TextOn = tuesday, TextNormal = tuesday};
			RepeatWednesday = new ToggleButtonModel {TextOff = wednesday, TextOn = wednesday, TextNormal = wednesday};
			RepeatThursday = new ToggleButtonModel {TextOff = thursday, TextOn = thursday, TextNormal = thursday};
			RepeatFriday = new ToggleButtonModel {TextOff = friday, TextOn = friday, TextNormal = friday};
			RepeatSaturday = new ToggleButtonModel {TextOff = saturday, TextOn = saturday, TextNormal = saturday};
			RepeatSunday = new ToggleButtonModel {TextOff = sunday, TextOn = sunday, TextNormal = sunday};

			// The insertion order, Monday to Sunday, sets the display order. The flags in
			// GetTimerRepetition are matched by reference, not by position.
			RepeatDays.Add(RepeatMonday);
			RepeatDays.Add(RepeatTuesday);
			RepeatDays.Add(RepeatWednesday);
			RepeatDays.Add(RepeatThursday);
			RepeatDays.Add(RepeatFriday);
			RepeatDays.Add(RepeatSaturday);
			RepeatDays.Add(RepeatSunday);
		}

		/// <summary>
		///   Returns the repetition value for a given .NET day of week.
		/// </summary>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		private TimerRepetition TimerRepetitionForDayOfWeek(DayOfWeek dayOfWeek)
		{
			// Any value outside the seven weekdays maps to None.
			switch (dayOfWeek)
			{
				case DayOfWeek.Monday:
					return TimerRepetition.Monday;
				case DayOfWeek.Tuesday:
					return TimerRepetition.Tuesday;
				case DayOfWeek.Wednesday:
					return TimerRepetition.Wednesday;
				case DayOfWeek.Thursday:
					return TimerRepetition.Thursday;
				case DayOfWeek.Friday:
					return TimerRepetition.Friday;
				case DayOfWeek.Saturday:
					return TimerRepetition.Saturday;
				case DayOfWeek.Sunday:
					return TimerRepetition.Sunday;
				default:
					return TimerRepetition.None;
			}
		}

		#region Properties

		/// <summary>
		///   Represents the model binding for the actions to use if this timer becomes triggered.
		/// </summary>
		[NotNull, ItemNotNull]
		public MvxObservableCollection<SpinnerModel> Actions { get; } = new MvxObservableCollection<SpinnerModel>();

		/// <summary>
		///   Initializes a new collection containing all possible repeat models.
		/// </summary>
		[NotNull, ItemNotNull]
		public MvxObservableCollection<ToggleButtonModel> RepeatDays { get; } = new MvxObservableCollection<ToggleButtonModel>();
		#endregion
	}

	/// <summary>
	///   Provides an MVVM view model class for configuring timers.
	/// </summary>
	/// <typeparam name="TEntity"> Defines the entity to set. </typeparam>
	[SuppressMessage("ReSharper", "PossibleInterfaceMemberAmbiguity")]
	public class ConfigureTimerViewModel<TEntity> : ConfigureTimerViewModel, IMvxViewModel<ConfigureTimerViewModel<TEntity>.NavigationParams> where TEntity : class
	{
		/// <summary>
		///   Gets the entity associated with this view model.
		/// </summary>
		public TEntity Entity { get; private set; }

		#region Navigation

		/// <summary>
		///   Defines a class providing information being passed throughout to the associated view.
		///   To be passed by <see cref="IMvxNavigationService" />.
		/// </summary>
		public class NavigationParams
		{
			/// <summary>
			///   Gets or sets the entity associated with this view model.
			/// </summary>
			public TEntity Entity { get; set; }

			/// <summary>
			///   Gets or sets the timer to use if not new.
			/// </summary>
			[CanBeNull]
			public TimerEntity Timer { get; set; }
		}

		/// <summary>
		///   Displays the user interface with given view model.
		/// </summary>
		/// <param name="parameter"> Holds the required navigation params used to navigate to this page. </param>
		public virtual void Prepare([NotNull] NavigationParams parameter)
		{
			// Entity is set before Timer so that AdjustViewForTimer, running from the Timer
			// setter, already sees the entity.
			Entity = parameter.Entity;

			// apply timer view logic to presentation (null value won't be recognized)
			Timer = parameter.Timer;
		}

		#endregion
	}
}
