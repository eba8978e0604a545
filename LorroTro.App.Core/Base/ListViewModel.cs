/*
 * Base view models for lists: an untyped list of objects, plus typed variants that hide its
 * collection and click members. Appearing on screen runs LoadInitialPage, which is guarded by
 * IsDataLoading, shows the loading message only while the list is empty and awaits
 * LoadInitialPageAsync through RunTaskAsync. LoadNextPage awaits LoadNextPageAsync the same way,
 * and both hooks complete immediately unless overridden. Clicks reach ItemClicked through
 * ItemClickCommand, which Prepare creates. AddEventHandlers and RemoveEventHandlers attach and
 * detach the collection handlers, and the navigation variant seeds Data from its parameters.
 */
namespace LorroTro.App.Core.Base
{
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using System;
    using System.Threading.Tasks;
    using LorroTro.App.Core.Events;

    public class ListViewModel : BaseViewModel
    {
        private string _dataEmptyHint = Properties.Resources.HintNothingToDisplay;
        private string _loadingHint = Properties.Resources.MessagingLoading;

        private bool _isLoading;

        /// <summary>
        /// OnItemClicked raises it with the clicked object; the typed subclass raises its own
        /// hiding event instead.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs<object>> ItemClicked;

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

                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        /// <summary>
        /// Virtual, yet the typed subclass hides it with new rather than overriding it, so code
        /// holding a ListViewModel reference reads this untyped collection.
        /// </summary>
        public virtual MvxObservableCollection<object> Data { get; } = new MvxObservableCollection<object>();

        /// <summary>
        /// Derived from Data; Data_CollectionChanged raises it whenever items are added or removed.
        /// Typed lists override it to read their own Data.
        /// </summary>
        public virtual bool IsDataEmpty => Data.Count < 1;

        /// <summary>
        /// Only LoadInitialPage sets it; LoadNextPage reads it to skip while the initial page
        /// loads.
        /// </summary>
        public bool IsDataLoading { get; set; }

        public bool ShowLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;

                RaisePropertyChanged(() => ShowLoading);
                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        public IMvxCommand ItemClickCommand { get; private set; }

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

        public string MiddleMessage => ShowLoading ? LoadingHint : DataEmptyHint;

        /// <summary>
        /// IsDataEmpty is virtual, so this notification makes bindings re-evaluate whichever
        /// emptiness check the subclass supplies.
        /// </summary>
        private void Data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsDataEmpty);
        }

        public virtual void OnItemClicked(object item)
        {
            ItemClicked?.Invoke(this, new ItemClickedEventArgs<object>
            {
                Item = item
            });
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            Data.CollectionChanged += Data_CollectionChanged;
        }

        /// <summary>
        /// Shows the loading message only when the list is empty, so reloading over existing items
        /// keeps them visible.
        /// </summary>
        public virtual async void LoadInitialPage()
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

            await RunTaskAsync(LoadInitialPageAsync).ConfigureAwait(false);

            if (ShowLoading)
            {
                ShowLoading = false;
            }

            IsDataLoading = false;
        }

        /// <summary>
        /// The default does nothing and returns an already-completed Task.
        /// </summary>
        public virtual Task LoadInitialPageAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns without work while an initial page is loading; unlike LoadInitialPage, it
        /// neither sets IsDataLoading nor shows the loading message.
        /// </summary>
        public virtual async void LoadNextPage()
        {
            if (IsDataLoading)
            {
                return;
            }

            await RunTaskAsync(LoadNextPageAsync).ConfigureAwait(false);
        }
        
        public virtual Task LoadNextPageAsync()
        {
            return Task.FromResult(true);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            Data.CollectionChanged -= Data_CollectionChanged;
        }

        public override void Prepare()
        {
            base.Prepare();

            ItemClickCommand = new MvxCommand<object>(OnItemClicked);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Every appearance requests the initial page again.
            LoadInitialPage();
        }
    }

    /// <summary>
    /// Typed variant. Its Data, ItemClicked and ItemClickCommand hide the untyped base members with
    /// TModel-typed ones, and the base instances remain separate objects. IsDataEmpty overrides the
    /// base one so the base loading logic reads the typed Data.
    /// </summary>
    public class ListViewModel<TModel> : ListViewModel where TModel : BaseModel
    {
        public new event EventHandler<ItemClickedEventArgs<TModel>> ItemClicked;

        public new MvxObservableCollection<TModel> Data { get; } = new MvxObservableCollection<TModel>();

        public override bool IsDataEmpty => Data.Count < 1;

        public new IMvxCommand ItemClickCommand { get; private set; }

        /// <summary>
        /// Watches the typed Data; the base handler stays attached to the base collection, and the
        /// chained AddEventHandlers wires both.
        /// </summary>
        private void Data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsDataEmpty);
        }

        /// <summary>
        /// This overloads the base OnItemClicked rather than overriding it; only the typed
        /// ItemClickCommand created in Prepare reaches it.
        /// </summary>
        public virtual void OnItemClicked(TModel item)
        {
            ItemClicked?.Invoke(this, new ItemClickedEventArgs<TModel>
            {
                Item = item
            });
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            Data.CollectionChanged += Data_CollectionChanged;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            Data.CollectionChanged -= Data_CollectionChanged;
        }

        public override void Prepare()
        {
            // The base Prepare first builds the untyped command, then this assigns the hiding
            // typed one, so bindings that resolve ItemClickCommand on this class get the TModel
            // version.
            base.Prepare();

            ItemClickCommand = new MvxCommand<TModel>(OnItemClicked);
        }
    }

    /// <summary>
    /// Adds navigation: items passed in NavigationParams are appended to the typed Data.
    /// </summary>
    public class ListViewModel<TModel, TNavigationParams> : ListViewModel<TModel>, IMvxViewModel<TNavigationParams> where TModel : BaseModel where TNavigationParams : ListViewModel<TModel, TNavigationParams>.NavigationParams
    {

        public virtual void Prepare(TNavigationParams parameter)
        {
            // A null or empty array adds nothing; otherwise AddRange appends after any items
            // already present.
            if(parameter.Items != null && parameter.Items.Length > 0)
            {
                Data.AddRange(parameter.Items);
            }
        }

        #region Subordinates

        public class NavigationParams
        {
            public TModel[] Items { get; set; }
        }

        #endregion
    }
}
