/*
 * Adds pull-to-refresh to a list view model. RefreshCommand, created in Prepare, runs OnRefresh.
 * OnRefresh shows the refreshing state while the inherited LoadInitialPageAsync runs through
 * RunTaskAsync. Each change of ShowRefreshing also re-announces the inherited MiddleMessage.
 */
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Base
{
    public class RefreshableListViewModel : ListViewModel
    {
        #region Data Members

        private bool _showRefreshing;

        #endregion

        #region Properties

        public bool ShowRefreshing
        {
            get
            {
                return _showRefreshing;
            }
            set
            {
                if (_showRefreshing == value)
                    return;

                _showRefreshing = value;
                RaisePropertyChanged(() => ShowRefreshing);
                RaisePropertyChanged(() => MiddleMessage);
            }
        }

        public IMvxCommand RefreshCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The indicator is cleared only after the awaited load. Because of ConfigureAwait(false),
        /// that reset may run off the calling thread.
        /// </summary>
        public virtual async void OnRefresh()
        {
            ShowRefreshing = true;
            await RunTaskAsync(LoadInitialPageAsync).ConfigureAwait(false);
            ShowRefreshing = false;
        }

        public override void Prepare()
        {
            base.Prepare();

            RefreshCommand = new MvxCommand(OnRefresh);
        }

        #endregion
    }
}
