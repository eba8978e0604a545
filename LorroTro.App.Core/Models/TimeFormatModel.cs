using System.Collections.Generic;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Dictionaries;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Lets the user choose 12- or 24-hour time; the choice is saved at once.
    /// </summary>
    public class TimeFormatModel : BaseModel
    {
        public Dictionary<bool, string> Formats => TimeFormatDictionaries.Titles;

        public bool UseTwentyFourHourView
        {
            get => AppCore.ActiveUser.Settings.UseTwentyFourHourView;
            set
            {
                AppCore.ActiveUser.Settings.UseTwentyFourHourView = value;
                OnPropertyChanged(nameof(UseTwentyFourHourView));
                AppCore.SaveUserSettings();
            }
        }
    }
}
