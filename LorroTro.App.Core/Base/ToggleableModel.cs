using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.App.Data.Schema;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    /// Card for a switchable entity: picture, name and an on/off toggle. Subclasses supply the
    /// state and the call that switches the entity.
    /// </summary>
    public class ToggleableModel<TEntity> : BaseModel
    {
        #region Private Fields

        private bool _isToggling;

        #endregion

        #region Public Properties

        public TEntity Entity { get; }

        public virtual byte[] Image => null;

        public virtual bool IsFirmwareUpdateInProgress => false;

        public virtual bool IsOnline => true;

        public bool IsToggling
        {
            get => _isToggling;
            set
            {
                if (_isToggling == value)
                {
                    return;
                }

                _isToggling = value;
                OnPropertyChanged(nameof(IsToggling));
            }
        }

        public virtual string Name => string.Empty;

        public IMvxCommand ToggleCommand { get; }

        public virtual bool ToggleState => false;

        /// <summary>
        /// Grey while offline, warning while updating, green when on, orange when off.
        /// </summary>
        public virtual Color ToggleStateColor
        {
            get
            {
                if (!IsOnline)
                {
                    return Color.Grey;
                }

                if (IsFirmwareUpdateInProgress)
                {
                    return Color.Warning;
                }

                return ToggleState ? Color.Green : Color.Orange;
            }
        }

        #endregion

        #region Methods

        public virtual Tuple<bool, string> CanToggle()
        {
            return Tuple.Create<bool, string>(true, null);
        }

        /// <summary>
        /// Shows why the entity cannot be switched, or switches it to the opposite state and tells
        /// the user once the call succeeded.
        /// </summary>
        public virtual async void ToggleEntity()
        {
            var canToggle = CanToggle();

            if (!canToggle.Item1)
            {
                MessagingService.Snackbar(canToggle.Item2);
                return;
            }

            var state = !ToggleState;

            IsToggling = true;
            var result = await AppCore.RunTaskAsync(() => ToggleEntityAsync(state)).ConfigureAwait(false);
            IsToggling = false;

            if (!result)
            {
                return;
            }

            OnPropertyChanged(nameof(ToggleState));
            OnPropertyChanged(nameof(ToggleStateColor));

            MessagingService.Snackbar(string.Format(state ? Resources.MessageTurnedOn : Resources.MessageTurnedOff, Name));
        }

        public virtual Task ToggleEntityAsync(bool state)
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Constructors

        public ToggleableModel(TEntity entity)
        {
            Entity = entity;
            ToggleCommand = new MvxCommand(ToggleEntity);
        }

        #endregion
    }
}
