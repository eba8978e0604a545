/*
 * Lists the energy date ranges from their titles dictionary as spinner items and keeps the user's
 * default. Choosing a range writes it to the user settings, saves them and logs an analytics event
 * with the range's title.
 */
using MvvmCross.ViewModels;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Data.Schema;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class DefaultDateRangeModel : BaseModel
    {
        #region Private Fields

        private SpinnerModel _defaultDateRange;

        #endregion

        #region Public Properties

        public string ChooseDefaultDateRangeHint => Resources.HintChooseDefaultDateRange;

        public SpinnerModel SelectedDefaultDateRange
        {
            get
            {
                return _defaultDateRange;
            }

            set
            {
                // Re-selecting the current item skips the save and the log.
                if (_defaultDateRange == value)
                {
                    return;
                }

                _defaultDateRange = value;

                // Data holds the DateRange key, so the cast recovers the enum value.
                AppCore.ActiveUser.Settings.DefaultDateRange = (DateRange)SelectedDefaultDateRange.Data;
                AppCore.SaveUserSettings();

                // The logged title is looked up from the stored setting, so it matches what was
                // saved.
                AnalyticsService.LogEvent
                (
                    "set_default_date_range",
                    new System.Collections.Generic.KeyValuePair<string, string>("date_range", EnergyDictionaries.Titles[AppCore.ActiveUser.Settings.DefaultDateRange])
                );
            }
        }

        public MvxObservableCollection<SpinnerModel> DateRanges { get; } = new MvxObservableCollection<SpinnerModel>();

        #endregion

        #region Constructors

        public DefaultDateRangeModel()
        {
            // Every range in the dictionary is offered, in the dictionary's order.
            DateRanges.AddRange
            (
                from t in EnergyDictionaries.Titles
                select new SpinnerModel
                {
                    Data = t.Key, Text = t.Value
                }
            );

            // The backing field is set so that showing the stored range neither saves nor logs it.
            // If the saved range has no entry, nothing is selected.
            _defaultDateRange = DateRanges.FirstOrDefault(d => (DateRange)d.Data == AppCore.ActiveUser.Settings.DefaultDateRange);
        }

        #endregion
    }
}
