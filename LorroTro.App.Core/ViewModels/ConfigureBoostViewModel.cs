/*
 * Runs a boost-setup screen where the user picks a number of minutes and confirms. A confirm tap
 * goes through OnAddBoostClick to AddBoost, which shows a loading indicator, awaits AddBoostAsync
 * through RunTaskAsync and, when that reports success, shows a confirmation naming EntityName and
 * the duration; dismissing it closes the screen. Subclasses supply the work by overriding
 * AddBoostAsync and EntityName, and the generic subclass carries the target entity from
 * navigation. The commands exist only after Prepare has run.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels
{
    public class ConfigureBoostViewModel : BaseViewModel
    {
        public IMvxCommand AddBoostButtonClickCommand { get; private set; }

        public string AddBoostButtonText { get { return Resources.ActionAddBoost; } }

        private string _boostHelpMessage = string.Empty;

        public string BoostHelpMessage
        {
            get
            {
                return _boostHelpMessage;
            }
            set
            {
                // Null becomes an empty string so the backing field is never null and Equals is
                // never called on null; the comparison is ordinal, so a change of case alone still
                // raises PropertyChanged.
                value = value ?? string.Empty;
                if (_boostHelpMessage.Equals(value))
                {
                    return;
                }
                _boostHelpMessage = value;
                RaisePropertyChanged(() => BoostHelpMessage);
            }
        }

        public virtual string EntityName { get; }

        public IMvxCommand HelpButtonClickCommand { get; private set; }

        public string SetDurationHint { get { return Resources.HintSetDuration; } }

        public string MinuteHint
        {
            get
            {
                // Singular only for exactly 1; 0, 2 or a negative count take the plural hint.
                return Minutes == 1 ? Resources.HintMinute : Resources.HintMinutes;
            }
        }

        private int _minutes = 1;

        public int Minutes
        {
            get
            {
                return _minutes;
            }
            set
            {
                if (_minutes == value)
                {
                    return;
                }
                _minutes = value;
                RaisePropertyChanged(() => Minutes);
                // MinuteHint is derived from Minutes, so bindings to it must be told as well.
                RaisePropertyChanged(() => MinuteHint);
            }
        }

        public virtual void OnAddBoostClick()
        {
            AddBoost();
        }

        public virtual void OnHelpClick()
        {
            MessagingService.Alert(new AlertConfig
            {
                Title = Resources.TitleHelp,
                Message = BoostHelpMessage,
                OkButtonText = Resources.ActionOk
            });
        }

        public async void AddBoost()
        {
            MessagingService.ShowLoading(Resources.MessagingAddingBoost);
            // The loading indicator is hidden on both branches; on failure no alert is shown here.
            if (await RunTaskAsync(AddBoostAsync).ConfigureAwait(false))
            {
                MessagingService.HideLoading();
                // With Minutes at 5 the duration part is the number 5, a space and the plural hint
                // in lower case.
                MessagingService.Alert(new AlertConfig
                {
                    Title = Resources.TitleBoostActivated,
                    Message = string.Format(Resources.MessageBoostSuccessful, EntityName, $"{Minutes} {MinuteHint.ToLower()}"),
                    OkButtonText = Resources.ActionOk,
                    DismissedAction = () =>
                    {
                        NavigationService.Close(this);
                    }
                });
            }
            else
            {
                MessagingService.HideLoading();
            }
        }

        public virtual Task AddBoostAsync()
        {
            // Does no work and completes at once; subclasses override it to perform the boost.
            return Task.FromResult(true);
        }

        public override void Prepare()
        {
            base.Prepare();
            AddBoostButtonClickCommand = new MvxCommand(OnAddBoostClick);
            HelpButtonClickCommand = new MvxCommand(OnHelpClick);
            Title = Resources.TitleAddBoost;
        }
    }

    public class ConfigureBoostViewModel<TEntity> : ConfigureBoostViewModel, IMvxViewModel<ConfigureBoostViewModel<TEntity>.NavigationParams> where TEntity : class
    {
        public TEntity Entity { get; private set; }

        public class NavigationParams
        {
            public TEntity Entity { get; set; }
        }

        /// <summary>
        /// Stores only the entity; the commands and title come from the parameterless Prepare.
        /// </summary>
        public virtual void Prepare(NavigationParams parameter)
        {
            Entity = parameter.Entity;
        }
    }
}
