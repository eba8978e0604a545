using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.RegularExpressions;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Data.Entities
{
	/// <summary>
	/// Database Entity for the user's app settings
	/// </summary>
	[Table("wp_user_settings")]
	public class UserSettingsEntity : NotifyingEntity
	{
		#region Fields
		private DarkModeStyle _darkModeStyle;
		private int _decimalPlaces;
		private DateRange _defaultDateRange;
		private bool _developerOptionsEnabled;
		private float _energyTariff;
		private bool _useTwentyFourHourView;
		private string _variantBlacklist = string.Empty;
		private string _wifiPassword = string.Empty;
		#endregion

		#region Column
		[Column("dark_mode_style")]
		public DarkModeStyle DarkModeStyle { get => _darkModeStyle; set => Set(ref _darkModeStyle, value); }

		[Column("decimal_places")]
		public int DecimalPlaces { get => _decimalPlaces; set => Set(ref _decimalPlaces, value); }

		[Column("default_date_range")]
		public DateRange DefaultDateRange { get => _defaultDateRange; set => Set(ref _defaultDateRange, value); }

		[Column("developer_options_enabled")]
		public bool DeveloperOptionsEnabled { get => _developerOptionsEnabled; set => Set(ref _developerOptionsEnabled, value); }

		[Column("energy_tariff")]
		public float EnergyTariff { get => _energyTariff; set => Set(ref _energyTariff, value); }

		[Column("use_twenty_four_hour_view")]
		public bool UseTwentyFourHourView { get => _useTwentyFourHourView; set => Set(ref _useTwentyFourHourView, value); }

		/// <summary>
		/// Free text of device variant codes (8 hex digits each), with or without separators.
		/// </summary>
		[Column("variant_blacklist")]
		public string VariantBlacklist { get => _variantBlacklist; set => Set(ref _variantBlacklist, value ?? string.Empty); }

		[Column("wifi_password")]
		public string WifiPassword { get => _wifiPassword; set => Set(ref _wifiPassword, value ?? string.Empty); }
		#endregion

		#region Navigation
		public UserEntity User { get; set; }
		#endregion

		#region Key
		/// <summary>
		/// Both primary key and foreign key: the settings row shares its user's UUID.
		/// </summary>
		[Key]
		[Column("uuid")]
		[ForeignKey(nameof(User))]
		public Guid UUID { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// The lowercase variant codes listed in VariantBlacklist; empty when none are listed.
		/// </summary>
		public IEnumerable<string> ConstructVariantBlacklist()
		{
			return Regex.Matches(VariantBlacklist.ToLowerInvariant(), "[0-9a-f]{8}")
				.Select(m => m.Value)
				.ToArray();
		}
		#endregion
	}
}
