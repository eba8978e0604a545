/*
 * Offers the dark mode styles that the styling service reports as supported, as spinner items, and
 * keeps the user's choice. Picking a style stores it in the user settings, saves them, applies it
 * to the styling service and logs an analytics event with the style's title.
 */
using MvvmCross.ViewModels;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Data.Schema;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class DarkModeModel : BaseModel
    {
        #region Private Fields

        private SpinnerModel _selectedStyle;

        #endregion

        #region Public Properties

        public string DarkModeStyleHint => Resources.HintDarkModeStyle;

        public SpinnerModel SelectedStyle
        {
            get
            {
                return _selectedStyle;
            }

            set
            {
                // Re-selecting the current item does nothing, so it is not saved or logged again.
                if (_selectedStyle == value)
                {
                    return;
                }

                _selectedStyle = value;
                OnPropertyChanged(nameof(SelectedStyle));

                // Data holds the DarkModeStyle key from the titles dictionary, so the cast
                // recovers the enum value.
                AppCore.ActiveUser.Settings.DarkModeStyle = (DarkModeStyle)SelectedStyle.Data;
                AppCore.SaveUserSettings();

                // The style is read back from the settings, so the service receives the value that
                // was just saved.
                StylingService.DarkModeStyle = AppCore.ActiveUser.Settings.DarkModeStyle;

                // The logged value is the style's title from the same dictionary that built the
                // list.
                AnalyticsService.LogEvent
                (
                    "set_dark_mode",
                    new System.Collections.Generic.KeyValuePair<string, string>("style", DarkModeStyleDictionaries.Titles[AppCore.ActiveUser.Settings.DarkModeStyle])
                );
            }
        }

        public MvxObservableCollection<SpinnerModel> Styles { get; } = new MvxObservableCollection<SpinnerModel>();

        #endregion

        #region Constructors

        public DarkModeModel()
        {
            var capabilities = StylingService.DarkModeCapabilities;

            // A style is offered only if its flag is set in the capabilities, and the titles'
            // order is kept.
            Styles.AddRange
            (
                from t in DarkModeStyleDictionaries.Titles
                where capabilities.HasFlag(t.Key)
                select new SpinnerModel
                {
                    Text = t.Value, Data = t.Key
                }
            );

            // The backing field is set so that showing the stored style neither saves nor logs it.
            // If the saved style is not offered, nothing is selected.
            _selectedStyle = Styles.FirstOrDefault(s => (DarkModeStyle)s.Data == AppCore.ActiveUser.Settings.DarkModeStyle);
        }

        #endregion
    }
}
