/*
 * Keeps two observable collections of analytics tiles, full-screen and tiled, in step with the
 * active user's devices. Each time the view appears, and whenever the refresh command runs,
 * LoadDataAsync is run through RunTaskAsync. It fetches devices, rebuilds the tile set from the
 * service types those devices expose when ShowAllTiles is true, and tells every tile that devices
 * were updated. The two collections drive IsDataEmpty, and ShowLoading picks which text
 * MiddleMessage shows. Prepare creates the commands, AddEventHandlers attaches the collection
 * handlers and RemoveEventHandlers detaches them; the generic subclass can instead seed the
 * collections from navigation parameters.
 */
namespace LorroTro.App.Core.Base
{
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using LorroTro.App.Client;
    using LorroTro.App.Core.Models;
    using LorroTro.App.Data.Entities;
    using LorroTro.DeviceFramework;

    public class EnergyViewModel : BaseViewModel
    {
        /// <summary>
        /// Default text MiddleMessage shows when nothing is loading; it can be replaced through
        /// DataEmptyHint.
        /// </summary>
        private string _dataEmptyHint = Properties.Resources.HintNothingToDisplay;
        private string _loadingHint = Properties.Resources.MessagingLoading;

        private bool _showLoading;
        private bool _showRefreshing;

        public string DataEmptyHint
        {
            get => _dataEmptyHint;
            set
            {
                // Assigning null stores an empty string rather than null.
                value = value ?? string.Empty;

                if (_dataEmptyHint.Equals(value))
                {
                    return;
                }

                _dataEmptyHint = value;

                // Only MiddleMessage is raised here, so a binding on DataEmptyHint itself is not
                // told about the change.
                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        public MvxObservableCollection<AnalyticsItemModel> FullScreenData { get; } = new MvxObservableCollection<AnalyticsItemModel>();

        /// <summary>
        /// True only when both collections are empty; one tiled item with zero full-screen items
        /// gives false.
        /// </summary>
        public bool IsDataEmpty => FullScreenData.Count < 1 && TiledData.Count < 1;

        /// <summary>
        /// Guard flag that only LoadData sets and clears; it raises no change notification.
        /// </summary>
        public bool IsDataLoading { get; set; }

        public IMvxCommand ItemClickCommand { get; private set; }

        /// <summary>
        /// Bound refresh indicator, which OnRefresh turns on before loading and off after it.
        /// </summary>
        public bool ShowRefreshing
        {
            get => _showRefreshing;
            set
            {
                if (_showRefreshing == value)
                {
                    return;
                }

                _showRefreshing = value;

                RaisePropertyChanged(() => ShowRefreshing);
                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        public string LoadingHint
        {
            get => _loadingHint;
            set
            {
                value = value ?? string.Empty;

                if (_loadingHint.Equals(value))
                {
                    return;
                }

                _loadingHint = value;

                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        /// <summary>
        /// Shows the loading text while ShowLoading is true and the empty-data hint otherwise; the
        /// ShowLoading, LoadingHint and DataEmptyHint setters each raise it.
        /// </summary>
        public string MiddleMessage => ShowLoading ? LoadingHint : DataEmptyHint;

        public IMvxCommand RefreshCommand { get; private set; }

        /// <summary>
        /// When true, each LoadDataAsync call regenerates the tiles from the user's devices;
        /// Prepare sets it to true.
        /// </summary>
        public bool ShowAllTiles { get; set; }

        public bool ShowLoading
        {
            get => _showLoading;
            set
            {
                if (_showLoading == value)
                {
                    return;
                }

                _showLoading = value;

                RaisePropertyChanged(() => ShowLoading);
                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        public MvxObservableCollection<AnalyticsItemModel> TiledData { get; } = new MvxObservableCollection<AnalyticsItemModel>();

        /// <summary>
        /// Both collections share this handler, so adding or removing a tile in either one
        /// re-evaluates IsDataEmpty.
        /// </summary>
        private void Data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsDataEmpty);
        }

        /// <summary>
        /// Target of ItemClickCommand; subclasses can override it to handle a tile click
        /// themselves.
        /// </summary>
        public virtual void OnItemClick(AnalyticsItemModel item)
        {
            item.OnItemClick();
        }

        /// <summary>
        /// Target of RefreshCommand. As an async void method it returns control to the command at
        /// the first await, and the flag is cleared after the load finishes.
        /// </summary>
        public async void OnRefresh()
        {
            ShowRefreshing = true;

            await RunTaskAsync(LoadDataAsync).ConfigureAwait(false);

            ShowRefreshing = false;
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            FullScreenData.CollectionChanged += Data_CollectionChanged;
            TiledData.CollectionChanged += Data_CollectionChanged;
        }

        /// <summary>
        /// Adds or removes the energy, outlet and switch tiles so that each is present only while
        /// some device of the active user offers the matching service.
        /// </summary>
        public void GenerateUnfilteredTiles()
        {
            CheckEnergyTiles();
            CheckOutletTiles();
            CheckSwitchTiles();
        }

        /// <summary>
        /// Returns at once while a load is already running. The loading message appears only when
        /// nothing is shown yet, so a reload over existing tiles keeps them visible.
        /// </summary>
        public virtual async void LoadData()
        {
            if (IsDataLoading)
            {
                return;
            }

            IsDataLoading = true;

            if (IsDataEmpty)
            {
                ShowLoading = true;
            }

            await RunTaskAsync(LoadDataAsync).ConfigureAwait(false);

            if (ShowLoading)
            {
                ShowLoading = false;
            }

            IsDataLoading = false;
        }

        /// <summary>
        /// After the device fetch is awaited, all collection edits and tile updates run on the main
        /// thread, where bound views observe them.
        /// </summary>
        public virtual async Task LoadDataAsync()
        {
            await AppClient.Devices.GetDevicesAsync().ConfigureAwait(false);

            InvokeOnMainThread(() =>
            {
                if (ShowAllTiles)
                {
                    GenerateUnfilteredTiles();
                }

                foreach (AnalyticsItemModel item in FullScreenData)
                {
                    item.OnDevicesUpdated();
                }

                foreach (AnalyticsItemModel item in TiledData)
                {
                    item.OnDevicesUpdated();
                }

                // Raised explicitly because tiles that were only updated, not added or removed,
                // fire no CollectionChanged.
                RaisePropertyChanged(() => IsDataEmpty);
            });
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            FullScreenData.CollectionChanged -= Data_CollectionChanged;
            TiledData.CollectionChanged -= Data_CollectionChanged;
        }

        public override void Prepare()
        {
            base.Prepare();

            ItemClickCommand = new MvxCommand<AnalyticsItemModel>(OnItemClick);
            RefreshCommand = new MvxCommand(OnRefresh);

            // Default mode: tiles are derived from devices on each load.
            ShowAllTiles = true;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Runs on every appearance, so returning to the view fetches device data again.
            LoadData();
        }

        /// <summary>
        /// Tiles are matched by exact runtime type, so an instance of a subclass of a tile model
        /// does not count as present. If any device has a metering service, each missing tile is
        /// added as a new model built with no device services; otherwise each existing tile is
        /// removed. Because a tile is added only when absent, this method never produces a second
        /// tile of either type.
        /// </summary>
        private void CheckEnergyTiles()
        {
            AnalyticsItemModel fullScreenItem = FullScreenData.FirstOrDefault(f => f.GetType() == typeof(AnalyticsHistoricalEnergyModel));
            AnalyticsItemModel tiledItem = TiledData.FirstOrDefault(t => t.GetType() == typeof(AnalyticsLiveEnergyModel));

            if (ActiveUser.Devices.Any(d => d.Services.Any(s => s.TypeUUID == Service.Metering)))
            {
                if (fullScreenItem == null)
                {
                    FullScreenData.Add(new AnalyticsHistoricalEnergyModel(Array.Empty<DeviceServiceEntity>()));
                }

                if (tiledItem == null)
                {
                    TiledData.Add(new AnalyticsLiveEnergyModel(Array.Empty<DeviceServiceEntity>()));
                }
            }
            else
            {
                if (fullScreenItem != null)
                {
                    FullScreenData.Remove(fullScreenItem);
                }

                if (tiledItem != null)
                {
                    TiledData.Remove(tiledItem);
                }
            }
        }

        /// <summary>
        /// Follows the same add-if-missing, remove-if-unsupported rule as CheckEnergyTiles, but for
        /// the outlet tile, which lives only in TiledData.
        /// </summary>
        private void CheckOutletTiles()
        {
            AnalyticsItemModel outletItem = TiledData.FirstOrDefault(t => t.GetType() == typeof(AnalyticsOutletOnCountModel));

            if (ActiveUser.Devices.Any(d => d.Services.Any(s => s.TypeUUID == Service.Outlet)))
            {
                if (outletItem == null)
                {
                    TiledData.Add(new AnalyticsOutletOnCountModel(Array.Empty<DeviceServiceEntity>()));
                }
            }
            else if (outletItem != null)
            {
                TiledData.Remove(outletItem);
            }
        }

        /// <summary>
        /// Same rule again, for the switch tile in TiledData.
        /// </summary>
        private void CheckSwitchTiles()
        {
            AnalyticsItemModel switchItem = TiledData.FirstOrDefault(t => t.GetType() == typeof(AnalyticsSwitchOnCountModel));

            if (ActiveUser.Devices.Any(d => d.Services.Any(s => s.TypeUUID == Service.Switch)))
            {
                if (switchItem == null)
                {
                    TiledData.Add(new AnalyticsSwitchOnCountModel(Array.Empty<DeviceServiceEntity>()));
                }
            }
            else if (switchItem != null)
            {
                TiledData.Remove(switchItem);
            }
        }
    }

    /// <summary>
    /// Navigation-aware variant: the parameter type must derive from the nested NavigationParams,
    /// which carries a preselected set of tile models.
    /// </summary>
    public class EnergyViewModel<TNavigationParams> : EnergyViewModel, IMvxViewModel<TNavigationParams> where TNavigationParams : EnergyViewModel<TNavigationParams>.NavigationParams
    {
        public virtual void Prepare(TNavigationParams parameter)
        {
            // With no items the method returns and leaves ShowAllTiles unchanged.
            if (parameter.Items == null || parameter.Items.Length < 1)
            {
                return;
            }
            
            ShowAllTiles = parameter.Items.Length < 1;

            if (ShowAllTiles)
            {
                GenerateUnfilteredTiles();

                return;
            }

            // Each item is routed by runtime type: historical energy goes to FullScreenData, while
            // live energy, outlet and switch counts go to TiledData, and any other type is
            // ignored. Contains skips an item already in the target collection by Equals, so
            // passing the same instance twice adds it once.
            foreach (AnalyticsItemModel item in parameter.Items)
            {
                if (item is AnalyticsHistoricalEnergyModel)
                {
                    if (FullScreenData.Contains(item))
                    {
                        continue;
                    }

                    FullScreenData.Add(item);
                }
                else if (item is AnalyticsOutletOnCountModel || item is AnalyticsSwitchOnCountModel || item is AnalyticsLiveEnergyModel)
                {
                    if (TiledData.Contains(item))
                    {
                        continue;
                    }

                    TiledData.Add(item);
                }
            }
        }

        #region Subordinates

        public class NavigationParams
        {
            public AnalyticsItemModel[] Items { get; set; }
        }

        #endregion
    }
}
