/*
 * Edits the active user's energy tariff through a text input. Each parsed value is written to the
 * settings at once, but saving is debounced. The first edit enables a 2-second timer, and later
 * edits while it runs don't restart it. When the timer fires, it saves the settings and logs the
 * tariff as an analytics event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Models
{
    public class EnergyTariffModel : TextInputModel
    {
        private readonly Timer _saveUserTimer = new Timer(2000);

        private void EnergyTariffModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Result):

                    // Blank or whitespace input stores a fixed fallback tariff and still schedules
                    // a save.
                    if (string.IsNullOrWhiteSpace(Result))
                    {
                        AppCore.ActiveUser.Settings.EnergyTariff = 15.5f;

                        if (!_saveUserTimer.Enabled)
                        {
                            _saveUserTimer.Enabled = true;
                        }

                        break;
                    }

                    // Text that doesn't parse (float.TryParse uses the current culture) leaves
                    // both the setting and the timer untouched.
                    if (!float.TryParse(Result, out var parsedTariff))
                    {
                        break;
                    }

                    // Rounded to two places, then capped: "12.3456" stores 12.35, and "1234.5"
                    // stores 1000.
                    var tariff = Math.Round(parsedTariff, 2);

                    AppCore.ActiveUser.Settings.EnergyTariff = tariff > 1000 ? 1000 : (float)tariff;

                    if (!_saveUserTimer.Enabled)
                    {
                        _saveUserTimer.Enabled = true;
                    }

                    break;
                    default:
                    break;
            }
        }

        private void SaveUserTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabled before saving, so the next edit, even one made during the save, starts a new
            // 2-second window.
            _saveUserTimer.Enabled = false;

            AppCore.SaveUserSettings();

            // The value logged is read from the settings when the timer fires, so it reflects the
            // latest edit in the window.
            AnalyticsService.LogEvent("set_energy_tariff", new KeyValuePair<string, string>("tariff", AppCore.ActiveUser.Settings.EnergyTariff.ToString()));
        }

        public EnergyTariffModel()
        {
            EnterTextHint = Resources.HintEnterEnergyTariff;
            Hint = Resources.HintEnergyTariff;
            // Assigned before the handler is attached below, so loading the stored value doesn't
            // trigger a save.
            Result = AppCore.ActiveUser.Settings.EnergyTariff.ToString();
            InputType = InputType.NumberDecimal;
            Icon = Icon.EnergyBolt;
            PropertyChanged += EnergyTariffModel_PropertyChanged;
            _saveUserTimer.Elapsed += SaveUserTimer_Elapsed;
        }
    }
}
