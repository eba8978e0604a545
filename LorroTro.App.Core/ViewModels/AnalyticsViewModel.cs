/*
 * An energy screen titled for analytics, whose synchronous LoadData does nothing until
 * LoadDataAsync has been called at least once.
 */
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels
{
    public class AnalyticsViewModel : EnergyViewModel
    {
        /// <summary>
        /// Counts LoadDataAsync calls; only whether it is still below 1 matters.
        /// </summary>
        private int _loadCount;

        public override void LoadData()
        {
            // Prevent Data from loading twice when app starts
            if (_loadCount < 1)
                return;

            base.LoadData();
        }

        public override Task LoadDataAsync()
        {
            _loadCount += 1;

            return base.LoadDataAsync();
        }

        public override void Prepare()
        {
            base.Prepare();

            Title = Resources.TitleAnalytics;
        }
    }
}
