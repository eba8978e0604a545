/*
 * Exposes the user's decimal-places setting with a hint that agrees with the count, plus Minimum
 * and Maximum bounds that start at 0 and 10. Each change updates the settings at once, but saving
 * and logging wait for a 2-second timer. The timer is started by the first change and is not
 * restarted by later ones, so a burst of changes is saved once, two seconds after it began.
 */
using System.Timers;
using LorroTro.App.Core.Base;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Models
{
    public class DecimalPlacesModel : BaseModel
    {
        #region Private Fields

        private int _maximum = 10;
        private int _minimum;
        /// <summary>
        /// The interval is given in milliseconds.
        /// </summary>
        private readonly Timer _saveUserTimer = new Timer(2000);

        #endregion

        #region Public Properties

        public string ChooseDecimalPlacesHint => Resources.HintDecimalPlacesDisplay;

        public int DecimalPlaces
        {
            get
            {
                return AppCore.ActiveUser.Settings.DecimalPlaces;
            }

            set
            {
                if (AppCore.ActiveUser.Settings.DecimalPlaces == value)
                {
                    return;
                }

                AppCore.ActiveUser.Settings.DecimalPlaces = value;

                OnPropertyChanged(nameof(DecimalPlaces));
                // The hint depends on the value, so it is notified too.
                OnPropertyChanged(nameof(DecimalPlacesHint));

                // Only the first change starts the timer; while it runs, further changes are
                // picked up by the pending save.
                if (!_saveUserTimer.Enabled)
                {
                    _saveUserTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Exactly 1 uses the singular format, e.g. "1 decimal place"; 0 and 3 use the plural
        /// format.
        /// </summary>
        public string DecimalPlacesHint => DecimalPlaces == 1 ? string.Format(Resources.HintDecimalPlace, DecimalPlaces) : string.Format(Resources.HintDecimalPlaces, DecimalPlaces);

        /// <summary>
        /// These bounds are only exposed for binding; the DecimalPlaces setter does not clamp to
        /// them.
        /// </summary>
        public int Maximum
        {
            get
            {
                return _maximum;
            }

            set
            {
                if (_maximum == value)
                {
                    return;
                }

                _maximum = value;
                OnPropertyChanged(nameof(Maximum));
            }
        }

        public int Minimum
        {
            get
            {
                return _minimum;
            }

            set
            {
                if (_minimum == value)
                {
                    return;
                }

                _minimum = value;
                OnPropertyChanged(nameof(Minimum));
            }
        }

        #endregion

        #region Event Handlers

        private void SaveUserTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping after one run makes the timer one-shot per burst of changes; it is stopped
            // before the save, so a change made during the save starts the timer again.
            _saveUserTimer.Enabled = false;

            // The save runs on the timer's thread, not on the thread that made the change.
            AppCore.SaveUserSettings();

            AnalyticsService.LogEvent
            (
                "set_decimal_places",
                new System.Collections.Generic.KeyValuePair<string, string>("decimal_places", AppCore.ActiveUser.Settings.DecimalPlaces.ToString())
            );
        }

        #endregion

        #region Constructors

        public DecimalPlacesModel()
        {
            // Without this handler the timer would run but never save.
            _saveUserTimer.Elapsed += SaveUserTimer_Elapsed;
        }

        #endregion
    }
}
