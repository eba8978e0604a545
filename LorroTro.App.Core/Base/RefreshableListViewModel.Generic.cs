/*
 * Rows live in the observable Data collection, and a tap on a row runs ItemClickCommand, which
 * raises ItemClicked carrying the tapped model. IsDataEmpty only refreshes its bindings while the
 * collection-changed handler is wired, so AddEventHandlers has to run before rows change for an
 * empty-state view to update. The second class also appends the rows passed in its navigation
 * parameters to Data during Prepare.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Specialized;
using LorroTro.App.Core.Events;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Base
{
    public class RefreshableListViewModel<TModel> : RefreshableListViewModel where TModel : BaseModel
    {
        #region Events

        /// <summary>
        /// Raised by OnItemClicked, with the tapped row in the event args.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs<TModel>> ItemClicked;

        #endregion

        #region Properties

        public override bool IsDataEmpty
        {
            get
            {
                // Recomputed on every collection change through Data_CollectionChanged.
                return Data.Count < 1;
            }
        }

        /// <summary>
        /// Data is created once with the view model and never replaced, so the CollectionChanged
        /// subscription made in AddEventHandlers keeps pointing at the live collection.
        /// </summary>
        public MvvmCross.ViewModels.MvxObservableCollection<TModel> Data { get; } = new MvvmCross.ViewModels.MvxObservableCollection<TModel>();

        /// <summary>
        /// This stays null until Prepare runs, so a binding made before then finds no command.
        /// </summary>
        public IMvxCommand ItemClickCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps IsDataEmpty bindings current; only wired between AddEventHandlers and
        /// RemoveEventHandlers.
        /// </summary>
        private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => IsDataEmpty);
        }

        /// <summary>
        /// Subclasses can override this to handle a tap themselves, but an override that skips the
        /// base call raises no ItemClicked.
        /// </summary>
        public virtual void OnItemClicked(TModel item)
        {
            ItemClicked?.Invoke(this, new ItemClickedEventArgs<TModel>()
            {
                Item = item
            });
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Subscribed here and removed in RemoveEventHandlers so the handler is never attached
            // twice.
            Data.CollectionChanged += Data_CollectionChanged;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            Data.CollectionChanged -= Data_CollectionChanged;
        }

        public override void Prepare()
        {
            base.Prepare();

            ItemClickCommand = new MvxCommand<TModel>(OnItemClicked);
        }

        #endregion
    }

    /// <summary>
    /// The constraint on TNavigationParams guarantees an Items array that Prepare can read.
    /// </summary>
    public class RefreshableListViewModel<TModel, TNavigationParams> : RefreshableListViewModel<TModel>, MvvmCross.ViewModels.IMvxViewModel<TNavigationParams> where TModel : BaseModel where TNavigationParams : ListViewModel<TModel, TNavigationParams>.NavigationParams
    {
        #region Methods

        public virtual void Prepare(TNavigationParams parameter)
        {
            // Null or empty Items leave Data untouched; otherwise the items are appended to
            // whatever Data already holds.
            if (parameter.Items != null && parameter.Items.Length > 0)
                Data.AddRange(parameter.Items);
        }

        #endregion
    }
}
