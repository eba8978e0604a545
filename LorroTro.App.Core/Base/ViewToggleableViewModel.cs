/*
 * Base view model for a screen that shows one toggleable entity with its feature list and
 * sub-toggleables, and lets the user delete, rename, refresh and change its picture. Prepare wires
 * each command to a virtual On… handler. ViewAppearing calls GetEntity, which awaits the
 * overridable GetEntityAsync and then runs UpdateFeatures and UpdateSubToggleables on the main
 * thread. Every picture action (camera, gallery, web link or reset) ends in OnImageChosen with a
 * byte array and logs an analytics event. The generic subclass keeps the entity passed in
 * navigation parameters, saves and restores it under a bundle key, and tags picture events with
 * the entity's kind and UUID.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Core.Services;
using LorroTro.Api;
using Mvx = MvvmCross.Mvx;
using MvvmCross.Commands;
using MvvmCross.Plugin.PictureChooser;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    /// Most members here are empty virtual hooks or tasks that complete at once, so a subclass
    /// supplies loading, deleting, renaming and image handling by overriding them.
    /// </summary>
    public class ViewToggleableViewModel : BaseViewModel
    {
        public const string BoostFeatureID = "boost";
        public const string EnergyFeatureID = "energy";
        public const string HistoryFeatureID = "history";
        /// <summary>
        /// Camera and gallery requests both pass 1080 as the largest pixel dimension and 90 as the
        /// quality percentage.
        /// </summary>
        public const int ImageMaxPixelDimension = 1080;
        public const int ImagePercentQuality = 90;
        /// <summary>
        /// LoadPictureFromUri accepts a link only if it ends in one of these, ignoring case: a link
        /// ending ".PNG" passes, while one ending ".png?w=2" fails because the query comes last.
        /// </summary>
        public static readonly string[] SupportedImageFormats = new[] { ".jpg", ".jpeg", ".png" };
        public const string SupportFeatureID = "support";
        public const string TimersFeatureID = "timers";

        private string _deleteButtonText = string.Empty;

        private bool _showRefreshing;

        private IMvxPictureChooserTask _pictureChooserTask;

        #region Properties

        public IMvxCommand DeleteButtonClickCommand { get; private set; }

        public virtual string DeleteButtonText
        {
            get => _deleteButtonText;
            set
            {
                // Null is stored as empty, so assigning null when the text is already empty raises
                // no change notification.
                value = value ?? string.Empty;
                if (_deleteButtonText.Equals(value))
                    return;
                _deleteButtonText = value;
                RaisePropertyChanged(() => DeleteButtonText);
            }
        }

        /// <summary>
        /// Null unless overridden; DeleteEntity shows it with the loading indicator.
        /// </summary>
        public virtual string DeletingMessage { get; }

        public MvxObservableCollection<FeatureModel> Features { get; } = new MvxObservableCollection<FeatureModel>();

        public IMvxCommand FeatureClickCommand { get; private set; }

        /// <summary>
        /// Null unless a subclass overrides it; the base OnImageChosen does not store chosen
        /// pictures here.
        /// </summary>
        public virtual byte[] Image { get; }

        public IMvxCommand ImageClickCommand { get; private set; }

        /// <summary>
        /// True only when both collections are empty; its change notification comes from
        /// Data_CollectionChanged, so it reaches the view only while AddEventHandlers'
        /// subscriptions are active.
        /// </summary>
        public bool IsDataEmpty => Features.Count < 1 && SubToggleables.Count < 1;

        public bool ShowRefreshing
        {
            get => _showRefreshing;
            set
            {
                if (_showRefreshing == value)
                    return;
                _showRefreshing = value;
                RaisePropertyChanged(() => ShowRefreshing);
            }
        }

        public string LoadingMessage => Resources.MessagingLoading;

        public IMvxCommand RefreshCommand { get; private set; }

        public IMvxCommand RenameClickCommand { get; private set; }

        public IMvxCommand SettingsClickCommand { get; private set; }

        public MvxObservableCollection<ToggleDeviceServiceModel> SubToggleables { get; } = new MvxObservableCollection<ToggleDeviceServiceModel>();

        public IMvxCommand SubToggleableClickCommand { get; private set; }

        #endregion

        /// <summary>
        /// Shared result callback for camera and gallery: copies the whole image stream into memory
        /// and hands the bytes to OnImageChosen.
        /// </summary>
        void Camera_ImageChosen(System.IO.Stream imageStream)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                imageStream.CopyTo(stream);
                OnImageChosen(stream.ToArray());
            }
        }

        /// <summary>
        /// Handles both collections, so any add, remove or reset on either one re-raises
        /// IsDataEmpty.
        /// </summary>
        void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsDataEmpty);
        }

        #region Methods

        /// <summary>
        /// Bound to DeleteButtonClickCommand and empty in the base; DeleteEntity is the method that
        /// performs deletion and closes the screen.
        /// </summary>
        public virtual void OnDeleteClick()
        {
        }

        public virtual void OnFeatureClick(FeatureModel item)
        {
        }

        /// <summary>
        /// Receives the bytes from every picture path: camera, gallery, web download, and the
        /// defaults from ResetPicture and ResetIcon, which are empty arrays unless overridden. Does
        /// nothing in the base.
        /// </summary>
        public virtual void OnImageChosen(byte[] image)
        {
        }

        /// <summary>
        /// Shows an action sheet with, in order, take picture, choose picture, load from web, reset
        /// picture and reset icon, each calling its matching method.
        /// </summary>
        public virtual void OnImageClick()
        {
            var config = new ActionSheetConfig
            {
                Title = Resources.TitleChooseAction,
                CancelButtonText = Resources.ActionCancel,
            };
            config.Items.Add(new ActionSheetItem
            { Text = Resources.ActionTakePicture, ClickAction = TakePicture });
            config.Items.Add(new ActionSheetItem
            { Text = Resources.ActionChoosePicture, ClickAction = ChoosePicture });
            config.Items.Add(new ActionSheetItem
            {
                Text = Resources.ActionLoadPictureFromWeb,
                ClickAction = RequestPictureUri
            });
            config.Items.Add(new ActionSheetItem
            {
                Text = Resources.ActionResetPicture,
                ClickAction = ResetPicture
            });
            config.Items.Add(new ActionSheetItem
            {
                Text = Resources.ActionResetIcon,
                ClickAction = ResetIcon
            });
            MessagingService.ActionSheet(config);
        }

        /// <summary>
        /// Only toggles the refresh indicator around GetEntityAsync; unlike GetEntity it does not
        /// call UpdateFeatures or UpdateSubToggleables afterwards.
        /// </summary>
        public async virtual void OnRefresh()
        {
            ShowRefreshing = true;
            await RunTaskAsync(GetEntityAsync).ConfigureAwait(false);
            // Because of ConfigureAwait(false), this may run on a thread-pool thread rather than
            // the UI thread.
            ShowRefreshing = false;
        }

        public virtual void OnRenameClick()
        {
            var config = new PromptConfig
            {
                Title = Resources.TitleRename,
                Message = string.Format(Resources.MessageEnterNewName, Title),
                Hint = Resources.HintNewName,
                InputType = InputType.Name,
                Icon = Icon.Edit,
                OkButtonText = Resources.ActionRename,
                CancelButtonText = Resources.ActionCancel,
            };
            config.OkButtonClickAction = () =>
            {
                // The answer is trimmed, so "  Lamp " becomes "Lamp"; blank answers and ones equal
                // to Title are ignored. The comparison is case-sensitive, so changing "lamp" to
                // "Lamp" still renames.
                var text = config.Result?.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (!text.Equals(Title))
                        RenameEntity(text);
                }
            };
            MessagingService.Prompt(config);
        }

        public virtual void OnSettingsClick()
        {
        }

        public virtual void OnSubToggleableClick(ToggleDeviceServiceModel item)
        {
        }

        /// <summary>
        /// Each call adds another subscription, so calls must be paired with RemoveEventHandlers or
        /// IsDataEmpty is raised once per extra subscription.
        /// </summary>
        public override void AddEventHandlers()
        {
            base.AddEventHandlers();
            Features.CollectionChanged += Data_CollectionChanged;
            SubToggleables.CollectionChanged += Data_CollectionChanged;
        }

        public void ChoosePicture()
        {
            _pictureChooserTask = Mvx.IoCProvider.Resolve<IMvxPictureChooserTask>();
            // The gallery opens on the main thread with an empty cancel callback, so cancelling
            // does nothing here; the event is logged once the chooser call returns, not inside
            // Camera_ImageChosen.
            InvokeOnMainThread(() =>
            {
                _pictureChooserTask.ChoosePictureFromLibrary(ImageMaxPixelDimension, ImagePercentQuality, Camera_ImageChosen, () => { });
                LogPictureEvent("Picture chosen from gallery");
            });
        }

        public async void DeleteEntity()
        {
            // Shows DeletingMessage while DeleteEntityAsync runs through RunTaskAsync, hides the
            // indicator once that completes, and asks NavigationService to close this view model
            // only when the result is true.
            MessagingService.ShowLoading(DeletingMessage);
            var deleted = await RunTaskAsync(DeleteEntityAsync).ConfigureAwait(false);
            MessagingService.HideLoading();
            if (deleted)
            {
                await NavigationService.Close(this).ConfigureAwait(false);
            }
        }

        public virtual Task DeleteEntityAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both defaults are empty arrays unless overridden; ResetIcon and ResetPicture pass them
        /// straight to OnImageChosen.
        /// </summary>
        public virtual byte[] GetDefaultIcon()
        {
            return Array.Empty<byte>();
        }

        public virtual byte[] GetDefaultPicture()
        {
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Awaits GetEntityAsync, then refreshes both lists on the main thread; this matters
        /// because ConfigureAwait(false) may resume elsewhere and the collections raise change
        /// notifications bound to the view.
        /// </summary>
        public async void GetEntity()
        {
            await RunTaskAsync(GetEntityAsync).ConfigureAwait(false);
            InvokeOnMainThread(() =>
            {
                UpdateFeatures();
                UpdateSubToggleables();
            });
        }

        public virtual Task GetEntityAsync()
        {
            return Task.FromResult(true);
        }

        public async void LoadPictureFromUri(string uri)
        {
            uri = uri?.Trim();
            // Rejects the link with a snackbar unless, after trimming, it is non-blank, ends in a
            // supported extension, parses as an absolute URI and uses http or https; an ftp link
            // ending ".jpg" fails only the scheme test.
            if (string.IsNullOrWhiteSpace(uri) || !SupportedImageFormats.Any(s => uri.EndsWith(s, StringComparison.CurrentCultureIgnoreCase)) ||
                !System.Uri.TryCreate(uri, UriKind.Absolute, out Uri parsedUri) || (!(parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps)))
            {
                MessagingService.Snackbar(Resources.ErrorInvalidUri);
                return;
            }

            MessagingService.ShowLoading(Resources.MessagingLoadingImage);
            await AppCore.RunTaskAsync(() => LoadPictureFromUriAsync(parsedUri)).ConfigureAwait(false);
            MessagingService.HideLoading();
        }

        /// <summary>
        /// Does no validation of its own: downloads the bytes through the personalization service,
        /// passes them to OnImageChosen, then logs.
        /// </summary>
        public async Task LoadPictureFromUriAsync(Uri uri)
        {
            var image = await AppClient.PersonalizationService.LoadPictureFromWebAsync(uri).ConfigureAwait(false);
            OnImageChosen(image);
            LogPictureEvent("Picture loaded from web");
        }

        /// <summary>
        /// Logs only the action; the generic subclass overrides this to add the entity's kind and
        /// UUID.
        /// </summary>
        public virtual void LogPictureEvent(string action)
        {
            AnalyticsService.LogEvent("photo_id", new KeyValuePair<string, string>("action", action));
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();
            Features.CollectionChanged -= Data_CollectionChanged;
            SubToggleables.CollectionChanged -= Data_CollectionChanged;
        }

        public async void RenameEntity(string newName)
        {
            // Shows a renaming indicator while RenameEntityAsync runs through RunTaskAsync; the
            // base RenameEntityAsync completes at once without changing anything.
            MessagingService.ShowLoading(Resources.MessagingRenaming);
            await RunTaskAsync(() => RenameEntityAsync(newName)).ConfigureAwait(false);
            MessagingService.HideLoading();
        }

        public virtual Task RenameEntityAsync(string newName)
        {
            return Task.FromResult(true);
        }

        public virtual void RequestPictureUri()
        {
            var config = new PromptConfig
            {
                Title = Resources.TitleLoadPicture,
                Message = Resources.MessageLoadPictureDescription,
                Hint = Resources.HintImageLink,
                InputType = InputType.Uri,
                Icon = Icon.Photo,
                OkButtonText = Resources.ActionLoadImage,
                CancelButtonText = Resources.ActionCancel,
            };
            // Passes the raw answer; trimming and validation happen in LoadPictureFromUri.
            config.OkButtonClickAction = () => LoadPictureFromUri(config.Result);
            MessagingService.Prompt(config);
        }

        public void ResetIcon()
        {
            OnImageChosen(GetDefaultIcon());
            LogPictureEvent("Picture reset to default icon");
        }

        public void ResetPicture()
        {
            OnImageChosen(GetDefaultPicture());
            LogPictureEvent("Picture reset to default picture");
        }

        public void TakePicture()
        {
            // Same flow as ChoosePicture but with the camera; an exception thrown while starting
            // it shows an alert, and then no event is logged.
            _pictureChooserTask = Mvx.IoCProvider.Resolve<IMvxPictureChooserTask>();
            InvokeOnMainThread(() =>
            {
                try
                {
                    _pictureChooserTask.TakePicture(ImageMaxPixelDimension, ImagePercentQuality, Camera_ImageChosen, () => { });
                    LogPictureEvent("Picture taken");
                }
                catch (Exception)
                {
                    MessagingService.Alert(new AlertConfig
                    {
                        Title = Resources.TitleOops,
                        Message = Resources.ErrorOpeningCameraService,
                        OkButtonText = Resources.ActionOk
                    });
                }
            });
        }

        public virtual void UpdateFeatures()
        {
        }

        public virtual void UpdateSubToggleables()
        {
        }

        #endregion

        #region Lifecycle

        public override void Prepare()
        {
            base.Prepare();
            // Commands stay null until Prepare runs; each delegates to a virtual handler.
            DeleteButtonClickCommand = new MvxCommand(OnDeleteClick);
            FeatureClickCommand = new MvxCommand<FeatureModel>(OnFeatureClick);
            ImageClickCommand = new MvxCommand(OnImageClick);
            RefreshCommand = new MvxCommand(OnRefresh);
            RenameClickCommand = new MvxCommand(OnRenameClick);
            SettingsClickCommand = new MvxCommand(OnSettingsClick);
            SubToggleableClickCommand = new MvxCommand<ToggleDeviceServiceModel>(OnSubToggleableClick);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Runs on every appearance, so returning to the screen reloads the entity and calls
            // the update hooks again.
            GetEntity();
        }

        #endregion
    }

    /// <summary>
    /// Adds the shown entity, set from NavigationParams in Prepare(NavigationParams) and carried
    /// across saved state under EntityBundleKey; TToggleable must be a reference type, so Entity
    /// can be null.
    /// </summary>
    public class ViewToggleableViewModel<TToggleable> : ViewToggleableViewModel, IMvxViewModel<ViewToggleableViewModel<TToggleable>.NavigationParams>
        where TToggleable : class
    {
        public const string EntityBundleKey = "entity";

        #region Properties

        public TToggleable Entity { get; private set; }

        #endregion

        public override void LogPictureEvent(string action)
        {
            string target;
            string targetUUID;
            // Only DeviceEntity and GroupEntity produce an event, tagged with target "Device" or
            // "Group" and the UUID as text; any other type, or a null Entity, logs nothing.
            if (Entity is LorroTro.App.Data.Entities.DeviceEntity device)
            {
                target = "Device";
                targetUUID = device.UUID.ToString();
            }
            else if (Entity is LorroTro.App.Data.Entities.GroupEntity group)
            {
                target = "Group";
                targetUUID = group.UUID.ToString();
            }
            else
                return;
            AnalyticsService.LogEvent("photo_id", new KeyValuePair<string, string>("action", action), new KeyValuePair<string, string>("target", target), new KeyValuePair<string, string>("target_uuid", targetUUID));
        }

        #region Lifecycle

        public virtual void Prepare(NavigationParams parameter)
        {
            // A null parameter throws NullReferenceException; a parameter with no entity leaves
            // Entity null.
            Entity = parameter.Entity;
        }

        public override void OnSaveInstanceState(IDictionary<string, object> outState)
        {
            base.OnSaveInstanceState(outState);
            // Unlike the indexer, Add throws if outState already holds the "entity" key.
            outState.Add(EntityBundleKey, Entity);
        }

        public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
        {
            base.OnRestoreSavedInstanceState(inState);
            // Throws if the key is absent or the stored value is not a TToggleable; a stored null
            // is restored as null.
            Entity = (TToggleable)inState[EntityBundleKey];
        }

        #endregion

        #region NavigationParams

        /// <summary>
        /// Carries the entity into Prepare(NavigationParams) when navigating to this view model.
        /// </summary>
        public class NavigationParams
        {
            #region Properties

            public TToggleable Entity { get; set; }

            #endregion
        }

        #endregion
    }
}
