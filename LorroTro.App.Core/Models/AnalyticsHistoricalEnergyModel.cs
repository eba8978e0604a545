/*
 * Analytics tile that totals historical metered energy for a chosen date range across the active
 * user's devices, optionally limited to the services passed in. A device update, or a range picked
 * from the action sheet, calls GetHistoricalEnergyData. That method guards against overlapping
 * loads and sets the loading flags around the async fetch. The fetch queries the matching metering
 * services in parallel, merges their points by timestamp, converts them to local time and sums the
 * consumption. The title and decimal properties re-notify when the user's decimal places or tariff
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Schema;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using LorroTro.DeviceFramework;
using Math = System.Math;
using LorroTro.Api.Entities;
using MvvmCross.ViewModels;

namespace LorroTro.App.Core.Models
{
	public class AnalyticsHistoricalEnergyModel : AnalyticsItemModel
	{
		public AnalyticsHistoricalEnergyModel(params DeviceServiceEntity[] filterServices)
			: base()
		{
			Filter = filterServices;
			// Subscribes to the shared user settings so the title reflects later changes to
			// decimal places or tariff.
			AppCore.ActiveUser.Settings.PropertyChanged += Settings_PropertyChanged;
		}

		private double _consumption;
		public double Consumption
		{
			get
			{
				return _consumption;
			}
			set
			{
				_consumption = value;
				OnPropertyChanged(nameof(ConsumptionTitle));
			}
		}

		public string ConsumptionTitle
		{
			get
			{
				var energy = string.Format(Resources.MessageConsumption, Math.Round(Consumption, AppCore.ActiveUser.Settings.DecimalPlaces));
				// Cost is consumption times tariff, divided by 100 and rounded to two places. For
				// example, 12.5 kWh at tariff 20 gives 2.50, formatted with the current culture's
				// currency format.
				var cost = string.Format("{0:C}", Math.Round((Consumption * AppCore.ActiveUser.Settings.EnergyTariff) / 100, 2));
				return energy + ", " + cost;
			}
		}

		/// <summary>
		/// The starting range is read from the active user's settings when the instance is created.
		/// </summary>
		private DateRange _dateRange = AppCore.ActiveUser.Settings.DefaultDateRange;
		public DateRange DateRange
		{
			get
			{
				return _dateRange;
			}
			set
			{
				if (_dateRange == value)
					return;
				
				_dateRange = value;
				// The hint and the time format both derive from the range, so both are
				// re-notified; this setter does not reload data.
				OnPropertyChanged(nameof(DateRangeHint));
				OnPropertyChanged(nameof(DateTimeFormat));
			}
		}
		public string DateRangeHint
		{
			get
			{
                return EnergyDictionaries.Hints[DateRange];
			}
		}

		public string DateTimeFormat
		{
			get
			{
                // Single-day ranges show clock times following the 12- or 24-hour setting, while
                // longer ranges show month and day.
                if (DateRange == DateRange.Today || DateRange == DateRange.Yesterday)
				{
                    if (AppCore.ActiveUser.Settings.UseTwentyFourHourView)
                        return "HH:mm";
                    else
                        return "h:mm a";
				}
				else
					return "MMM-dd";
			}
		}

		public int DecimalPlaces
		{
			get
			{
				return AppCore.ActiveUser.Settings.DecimalPlaces;
			}
		}

        private MvxObservableCollection<HistoricalEnergyConsumptionEntity> _energyData = new MvxObservableCollection<HistoricalEnergyConsumptionEntity>();
		public MvxObservableCollection<HistoricalEnergyConsumptionEntity> EnergyData
		{
			get
			{
				return _energyData;
			}
			set
			{
				_energyData = value;
				OnPropertyChanged(nameof(EnergyData));
			}
		}

		/// <summary>
		/// Plain guard flag with no notification; ShowLoading is the bindable counterpart.
		/// </summary>
		public bool IsLoading { get; set; } = false;

		public DeviceServiceEntity[] Filter { get; }

		private bool _showLoading = false;
		public bool ShowLoading 
		{
			get
			{
				return _showLoading;
			}
			set
			{
				_showLoading = value;
				OnPropertyChanged(nameof(ShowLoading));
			}
		}

		public string TapToChangeHint
		{
			get
			{
				return Resources.ActionTapToChange;
			}
		}

		public override void OnDevicesUpdated()
		{
			base.OnDevicesUpdated();
			GetHistoricalEnergyData();
		}

		public override void OnItemClick()
		{
			base.OnItemClick();

			var actionSheetConfig = new ActionSheetConfig
			{
				Title = Resources.TitleChooseDateRange,
				CancelButtonText = Resources.ActionCancel,
				UseBottomSheet = true
			};
            actionSheetConfig.Items.AddRange(
                EnergyDictionaries.Titles.Select(
                    t => new ActionSheetItem
					{
						Text = t.Value,
						ClickAction = () =>
						{
                            // The range key is looked up again by its title text, so titles must
                            // be distinct for the right key to be found.
                            DateRange = EnergyDictionaries.Titles.FirstOrDefault(ti => ti.Value.Equals(t.Value)).Key;
							GetHistoricalEnergyData();
						}
					}
				));

			MessagingService.ActionSheet(actionSheetConfig);
		}

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(UserSettingsEntity.DecimalPlaces):
					OnPropertyChanged(nameof(ConsumptionTitle));
					OnPropertyChanged(nameof(DecimalPlaces));
					break;
                case nameof(UserSettingsEntity.EnergyTariff):
					OnPropertyChanged(nameof(ConsumptionTitle));
					break;
			}
		}

		public async void GetHistoricalEnergyData()
		{
            // A call made while a load is running returns at once and is not queued.
            if (IsLoading)
                return;
            
            IsLoading = true;
            ShowLoading = true;
            await AppCore.RunTaskAsync(GetHistoricalEnergyDataAsync);
            ShowLoading = false;
            IsLoading = false;
		}

        public async Task GetHistoricalEnergyDataAsync()
		{
            var dateTimes = EnergyDictionaries.GetDateTimesForDateRange(DateRange);
			var tasks = new List<Task<HistoricalEnergyConsumptionEntity[]>>();
			foreach (var device in AppCore.ActiveUser.Devices)
			{
				// Only metering services are queried. An empty Filter means every metering
				// service; otherwise only services whose UUID appears in Filter are included.
				foreach (var ds in device.Services.Where(s => s.TypeUUID == Service.Metering))
				{
					if (Filter.Length == 0 || Filter.Any(f => f.UUID == ds.UUID))
						tasks.Add(AppCore.ApiClient.Devices.GetDeviceServiceEnergyHistoricalConsumptionAsync(device.UUID, ds.UUID, dateTimes.Item1, dateTimes.Item2, dateTimes.Item3));
				}
			}
			// Requests run concurrently. If any request fails, WhenAll throws before EnergyData is
			// touched.
			await Task.WhenAll(tasks);

			var combined = new List<HistoricalEnergyConsumptionEntity>();
			tasks.ForEach(t =>
			{
				var result = t.Result;
				for (int i = 0; i < result.Length; i++)
				{
					var h = result[i];
					// Points with the same timestamp from different services are merged into the
					// first entity seen, which is changed in place. For example, 0.4 and 0.6 kWh
					// at the same hour become one 1.0 kWh point.
					var entry = combined.FirstOrDefault(n => n.Timestamp == h.Timestamp);
					if (entry == null)
						combined.Add(h);
					else
						entry.KilowattHours += h.KilowattHours;
				}
			});
            EnergyData.Clear();
            combined.ForEach(d =>
            {
                // Local-time conversion happens after merging, so matching compares timestamps
                // exactly as the API returned them.
                d.Timestamp = d.Timestamp.ToLocalTime();
                EnergyData.Add(d);
            });
			Consumption = EnergyData.Sum(e => e.KilowattHours);
		}
	}
}
