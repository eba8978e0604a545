using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.Api;
using LorroTro.Api.Entities;
using LorroTro.Api.Schema;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    /// Paged timer list of a device or group. Subclasses scan the pages; each timer becomes a row
    /// whose Data is the TimerEntity.
    /// </summary>
    public abstract class TimersViewModel<TEntity> : RefreshableListViewModel<GenericListModel, TimersViewModel<TEntity>.NavigationParams>
        where TEntity : class
    {
        #region Properties

        public IMvxCommand AddTimerClickCommand { get; private set; }

        public Cursor Cursor { get; set; }

        public TEntity Entity { get; private set; }

        #endregion

        #region Methods

        public abstract string GetDisplayName(TimerEntity timer);

        /// <summary>
        /// A fresh first page replaces the rows.
        /// </summary>
        public override async Task LoadInitialPageAsync()
        {
            var timers = await ScanInitialPageAsync().ConfigureAwait(false);

            Cursor = timers.Cursor;

            InvokeOnMainThread(() =>
            {
                Data.Clear();
                Data.AddRange(timers.Entities.Select(ToModel));
            });
        }

        /// <summary>
        /// Timers already listed are skipped, so a page read twice adds no rows.
        /// </summary>
        public override async Task LoadNextPageAsync()
        {
            var timers = await ScanNextPageAsync().ConfigureAwait(false);

            Cursor = timers.Cursor;

            InvokeOnMainThread(() =>
            {
                Data.AddRange(timers.Entities.Where(t => !Data.Any(d => ((TimerEntity)d.Data).UUID == t.UUID)).Select(ToModel));
            });
        }

        public abstract void OnAddTimerClicked();

        public override void Prepare()
        {
            base.Prepare();

            AddTimerClickCommand = new MvxCommand(OnAddTimerClicked);
            Title = Resources.TitleTimers;
        }

        public override void Prepare(NavigationParams parameter)
        {
            base.Prepare(parameter);

            Entity = parameter.Entity;
        }

        public abstract Task<ScanResult<TimerEntity>> ScanInitialPageAsync();

        public abstract Task<ScanResult<TimerEntity>> ScanNextPageAsync();

        /// <summary>
        /// Description: the time in the user's format, the action, then the repeat days if any.
        /// </summary>
        private GenericListModel ToModel(TimerEntity timer)
        {
            var description = timer.DateTime.ToLocalTime().ToString(AppCore.ActiveUser.Settings.UseTwentyFourHourView ? "HH:mm" : "h:mm tt") + ", " +
                (timer.Action ? Resources.ActionSwitchOn : Resources.ActionSwitchOff);

            if (timer.Repeats != TimerRepetition.None)
            {
                description += ", " + timer.Repeats;
            }

            return new GenericListModel
            {
                Data = timer,
                Description = description,
                Icon = Icon.Alarm,
                Title = GetDisplayName(timer)
            };
        }

        #endregion

        #region Classes

        public class NavigationParams : ListViewModel<GenericListModel, NavigationParams>.NavigationParams
        {
            public TEntity Entity { get; set; }
        }

        #endregion
    }
}
