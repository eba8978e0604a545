/*
 * Drives a firmware-update row. Its button asks for confirmation and starts the update through the
 * API. After that it follows the device's reported progress to decide between in progress,
 * complete and failed. A drop to 0 from 100 counts as completion, and a drop to 0 from any other
 * earlier value above 0 counts as failure. Once the update is complete or failed, the command
 * becomes null, and the button text and description follow the three flags.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.Api.Private.Entities;

namespace LorroTro.App.Core.Models
{
    public class FirmwareUpdateModel : BaseModel
    {
        private readonly IMvxCommand _applyUpdateCommand;

        private bool _hasUpdateFailed;

        private bool _isUpdateComplete;

        private bool _isUpdateInProgress;

        private int _latestProgress;

        /// <summary>
        /// Completion takes precedence over failure, and if neither applies the button offers to
        /// apply the update.
        /// </summary>
        public string ApplyUpdateButtonText
        {
            get
            {
                if (IsUpdateComplete)
                {
                    return Resources.TitleUpdateComplete;
                }

                if (HasUpdateFailed)
                {
                    return Resources.TitleUpdateFailed;
                }

                return Resources.ActionApplyUpdate;
            }
        }

        /// <summary>
        /// A null command leaves the button with nothing to run. This is computed, so
        /// Device_PropertyChanged announces its change explicitly.
        /// </summary>
        public IMvxCommand ApplyUpdateCommand => IsUpdateComplete || HasUpdateFailed ? null : _applyUpdateCommand;

        /// <summary>
        /// Shows the live percentage while the update runs, and otherwise the new-version text.
        /// </summary>
        public string Description => IsUpdateInProgress ? ProgressTitle : NewVersionTitle;

        public DeviceEntity Device { get; }

        public bool HasUpdateFailed
        {
            get => _hasUpdateFailed;
            set
            {
                if (_hasUpdateFailed == value)
                {
                    return;
                }

                _hasUpdateFailed = value;

                OnPropertyChanged(nameof(HasUpdateFailed));
                OnPropertyChanged(nameof(ApplyUpdateButtonText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsUpdateComplete
        {
            get => _isUpdateComplete;
            private set
            {
                if (_isUpdateComplete == value)
                {
                    return;
                }

                _isUpdateComplete = value;

                OnPropertyChanged(nameof(IsUpdateComplete));
                OnPropertyChanged(nameof(ApplyUpdateButtonText));
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsUpdateInProgress
        {
            get => _isUpdateInProgress;
            set
            {
                if (_isUpdateInProgress == value)
                {
                    return;
                }

                _isUpdateInProgress = value;

                OnPropertyChanged(nameof(IsUpdateInProgress));
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Empty when the model was built without an update entity.
        /// </summary>
        public string NewVersionTitle => Update != null ? Resources.HintNewVersion + ": " + Update.NewVersion : string.Empty;

        public string ProgressTitle => $"{Resources.HintCurrentProgress}: {Device.FirmwareUpdateProgress}%";

        public DeviceUpdateEntity Update { get; }

        /// <summary>
        /// The OK button runs ApplyUpdate, and cancelling does nothing.
        /// </summary>
        private void ApplyUpdate_Click()
        {
            var alertConfig = new AlertConfig
            {
                Title = Resources.TitleStartUpdate,
                Message = string.Format(Resources.MessageConfirmStartUpdate, Device.Name),
                OkButtonText = Resources.ActionStart,
                OkButtonClickAction = ApplyUpdate,
                CancelButtonText = Resources.ActionCancel
            };

            MessagingService.Alert(alertConfig);
        }

        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Device.FirmwareUpdateProgress):

                    // Trace: progress 40 then 100 then 0 marks the update complete, while 40 then
                    // 0 marks it failed. These two branches leave _latestProgress at its last
                    // value.
                    if (_latestProgress == 100 && Device.FirmwareUpdateProgress == 0)
                    {
                        IsUpdateComplete = true;
                        IsUpdateInProgress = false;

                        OnPropertyChanged(nameof(ApplyUpdateCommand));
                    }
                    else if (_latestProgress > 0 && Device.FirmwareUpdateProgress == 0)
                    {
                        HasUpdateFailed = true;
                        // IsUpdateComplete has a private setter, so only this handler changes it.
                        IsUpdateComplete = false;
                        IsUpdateInProgress = false;

                        OnPropertyChanged(nameof(ApplyUpdateCommand));
                    }
                    else
                    {
                        _latestProgress = Device.FirmwareUpdateProgress;

                        // A 0 with no earlier progress just records 0 and changes no flag.
                        if (Device.FirmwareUpdateProgress > 0)
                        {
                            IsUpdateInProgress = true;
                        }

                        OnPropertyChanged(nameof(Description));
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// async void, because it is called as the alert's OK action. A false result from
        /// RunTaskAsync only hides the loader. ConfigureAwait(false) means the code after the
        /// await, including the notifications and the second alert, may run on a thread-pool
        /// thread.
        /// </summary>
        public async void ApplyUpdate()
        {
            MessagingService.ShowLoading(Resources.MessagingStartingUpdate);

            var succeeded = await AppCore.RunTaskAsync(ApplyUpdateAsync).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (!succeeded)
            {
                return;
            }

            // Set at once, so the description switches to the progress text before the device
            // reports any progress.
            IsUpdateInProgress = true;

            var alertConfig = new AlertConfig
            {
                Title = Resources.TitleUpdateStarted,
                Message = string.Format(Resources.MessageUpdateStarted, Device.Name),
                OkButtonText = Resources.ActionOk
            };

            MessagingService.Alert(alertConfig);
        }

        public Task ApplyUpdateAsync()
        {
            return AppCore.ApiClient.Devices.DoLatestUpdateAsync(Device.UUID);
        }

        public FirmwareUpdateModel(DeviceEntity device, DeviceUpdateEntity updateEntity = null)
        {
            Device = device;

            Update = updateEntity;

            // Built once and returned by ApplyUpdateCommand until the update completes or fails.
            _applyUpdateCommand = new MvxCommand(ApplyUpdate_Click);

            Device.PropertyChanged += Device_PropertyChanged;
        }
    }
}
